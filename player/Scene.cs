/*
 * Builds the game's scene in code. Build creates each object through Make, which registers it by
 * name. Each root stays inactive while its components and fields are set, and Make queues it for
 * activation if it should start active. Helper methods produce the block types read from
 * blocks.txt (which share six cube faces), the animal prefabs, the audio categories and the NGUI
 * menu panels, and Build wires their results into Game's fields. Find looks in the registry first
 * and then falls back to active objects. Roots are activated in the order they were made.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using InControl;
using BlockEngine;
using Discovery;
using Discovery.Objects;

/// <summary>
/// The game's scene, built in code: the objects that Game's fields and the game's lookups name, with their
/// components set as the scene's inspector sets them. Everything is built inactive and activated at the end,
/// so each Awake sees its fields set, as when Unity loads a scene.
/// </summary>
public static class Scene
{
	/// <summary>
	/// Every object Make creates, keyed by name. A later object with the same name replaces the
	/// earlier entry, and Build clears the dictionary so a rebuild starts empty.
	/// </summary>
	static Dictionary<string, GameObject> sObjects = new Dictionary<string, GameObject>();
	/// <summary>
	/// The roots Make was asked to start active, in creation order. Build activates them in this
	/// order at its end.
	/// </summary>
	static List<GameObject> sActiveRoots = new List<GameObject>();

	/// <summary>
	/// Indexed by face number in BuildFaces. BuildBlocks relies on this order when it gives
	/// faces[2] (back) to the front list and faces[3] (forward) to the back list.
	/// </summary>
	static readonly Vector3[] sFaceNormals = { Vector3.left, Vector3.right, Vector3.back, Vector3.forward, Vector3.down, Vector3.up };

	#region lookup

	/// <summary>A scene object by name: those the scene built (active or not), then any active one.</summary>
	public static GameObject Find(string name)
	{
		GameObject go;
		// The != null test uses Unity's null check, so an entry whose object was destroyed falls
		// through to GameObject.Find, which only sees active objects.
		if (sObjects.TryGetValue(name, out go) && go != null)
			return go;
		return GameObject.Find(name);
	}

	public static void Register(GameObject go)
	{
		// Keyed by the name at registration time, so renaming the object later leaves it under its
		// old key.
		sObjects[go.name] = go;
	}

	#endregion

	#region build

	/// <summary>Builds the scene (after StandIn.Reset when called again) and returns its Game.</summary>
	public static Game Build()
	{
		// Clearing both collections means Find no longer returns objects from an earlier build and
		// they are not activated again.
		sObjects.Clear();
		sActiveRoots.Clear();

		// Input first, so its Update commits the device's values before the game reads them.
		InControlManager control = Make("InControl").AddComponent<InControlManager>();
		Make("InControlMaster").AddComponent<InControlMaster>().ActiveInput = InControlMaster.InputMethod.Desktop;
		Make("ApplicationSettings").AddComponent<ApplicationSettings>().currentConfig = ApplicationSettings.ConfigState.WinDebug;

		// Placeholder art: one blank atlas shared by every block material.
		Texture2D atlas = new Texture2D(256, 256);
		atlas.name = "materials_hd";
		Material solid = NewMaterial("BlockSolid", atlas);
		Material clear = NewMaterial("BlockTransparent", atlas);
		Material preview = NewMaterial("BlockPreview", atlas);

		// Built before BuildBlocks because the explode flag adds this prefab to a block's
		// chunkLocalPrefabs.
		GameObject explosion = StandIn.NewPrefab("Explosion");
		explosion.transform.position = new Vector3(0.5f, 0.5f, 0.5f);
		GameEvents.Explosion blast = explosion.AddComponent<GameEvents.Explosion>();
		blast.mParticleSystem = StandIn.NewPrefab("ExplosionParticles");
		blast.explosionSound = "explosion";

		Materials materials = Make("Materials").AddComponent<Materials>();
		materials.iconCam = Make("IconCamera", null, false).AddComponent<Camera>();
		materials.iconLight = Make("IconLight", null, false).AddComponent<Light>();
		materials.mainPreviewMaterial = preview;
		materials.materialIconTexture = atlas;
		// BuildBlocks adds every walk= sound to this set before the Sounds category is made from
		// it below.
		HashSet<string> sounds = new HashSet<string> { "dig", "glass2", "stone1", "empty", "clipin", "explosion" };
		List<int> selectable = BuildBlocks(materials.transform, solid, clear, preview, explosion, sounds);

		AudioController audio = Make("AudioController").AddComponent<AudioController>();
		// The categories are built after BuildBlocks, so the Sounds category also holds the walk
		// sounds from blocks.txt.
		audio.AudioCategories = new AudioCategory[] {
			Category("Music", 180, new[] { "maintheme1", "maintheme2", "jenniestheme", "nighttheme" }),
			Category("Sounds", 1, sounds) };

		GameObject chunk = StandIn.NewPrefab("Chunk");
		chunk.AddComponent<MeshFilter>();
		chunk.AddComponent<MeshRenderer>();
		chunk.AddComponent<MeshCollider>();
		chunk.AddComponent<Chunk>();
		BlockTerrain terrain = Make("Terrain").AddComponent<BlockTerrain>();
		terrain.chunkPrefab = chunk;
		terrain.materials = materials;
		terrain.terrainSolid = solid;
		terrain.visibilityRange = 3;
		// Chunks are built on the main thread, one step a frame, so a run gives the same frames every time.
		terrain.useMultiThreading = false;

		Sky sky = Make("Sky").AddComponent<Sky>();

		GameObject camera = Make("MainCamera");
		camera.tag = "MainCamera";
		camera.transform.position = new Vector3(8, 45, -12);
		camera.transform.rotation = Quaternion.Euler(35, 20, 0);
		Camera mainCam = camera.AddComponent<Camera>();
		camera.AddComponent<Animator>();
		camera.AddComponent<BloomComponent>();
		// Set here because the camera is made after the terrain. Both stay inactive until the end
		// of Build, so no Awake sees the field unset.
		terrain.activeTarget = camera.transform;
		Camera captureCam = Make("CaptureCamera").AddComponent<Camera>();

		BlockPlayerModelMotor player = BuildPlayer(terrain);

		// Made inactive and not queued, so Build leaves MusicManager inactive.
		MusicManager music = Make("MusicManager", null, false).AddComponent<MusicManager>();
		music.mUsePlaylist = true;

		EntityManager entities = Make("EntityManager").AddComponent<EntityManager>();
		entities.terrain = terrain;
		entities.sheepPrefab = Animal<Sheep>("Sheep", "walk", "idle");
		entities.goatPrefab = Animal<Goat>("Goat", "walk", "idle");
		entities.foxPrefab = Animal<Fox>("Fox", "Walk", "Idle");
		entities.rabbitPrefab = Animal<Rabbit>("Rabbit", "walk", "idle");

		GameObject fragment = StandIn.NewPrefab("CubeFragment");
		fragment.AddComponent<MeshFilter>();
		fragment.AddComponent<MeshRenderer>().sharedMaterial = solid;
		fragment.AddComponent<CubeFragment>();

		GameObject selectionCube = Make("SelectionCube");
		selectionCube.AddComponent<MeshFilter>().sharedMesh = new Mesh();
		selectionCube.AddComponent<MeshRenderer>().sharedMaterial = NewMaterial("SelectionMaterial", null);
		GameObject editorObject = Make("InGameEditor", null, false);
		InGameEditor editor = editorObject.AddComponent<InGameEditor>();
		editor.terrain = terrain;
		editor.selectionCubePrefab = selectionCube;
		editorObject.AddComponent<ColorPicker>();

		// Must run before the SettingsSerializer lines. Those look up GraphicsMenu, AudioMenu and
		// ControlsMenu through Find, and because the panels are inactive only the registry can
		// return them.
		MenuLogic menu = BuildMenus(selectable);

		SettingsSerializer settings = Make("SettingsSerializer").AddComponent<SettingsSerializer>();
		settings.graphicsMenu = Find("GraphicsMenu").GetComponent<GraphicsMenu>();
		settings.audioMenu = Find("AudioMenu").GetComponent<AudioMenu>();
		settings.controlsMenu = Find("ControlsMenu").GetComponent<ControlsMenu>();

		// Game is the last root made, so it is activated after every root it references.
		Game game = Make("Game").AddComponent<Game>();
		game.startState = Game.GameState.MainMenu;
		game.terrain = terrain;
		game.captureCam = captureCam;
		game.activeEntityManager = entities;
		game.sky = sky;
		game.mainCam = mainCam;
		game.player = player;
		game.menu = menu;
		game.musicManager = music;
		game.settingsSerializer = settings;
		game.cubeFragmentPrefab = fragment;
		game.controlManager = control;
		game.ingameEditor = editor;

		// Activation happens here in creation order, so every Awake runs with the fields above
		// already set. Roots made with active false stay inactive.
		foreach (GameObject root in sActiveRoots)
			root.SetActive(true);
		return game;
	}

	/// <summary>The player: mainTransform is the root (yaw); the armature turns the body so that the head's
	/// local y is the pitch axis and its local -x points up, as the camera attach offset expects.</summary>
	static BlockPlayerModelMotor BuildPlayer(BlockTerrain terrain)
	{
		// The player root is not queued, so Build leaves it inactive. Its children follow it once
		// something activates it.
		GameObject go = Make("Player", null, false);
		go.transform.position = new Vector3(0, 40, 0);
		Transform armature = Make("Armature", go.transform).transform;
		armature.localRotation = Quaternion.Euler(0, 0, -90);
		Transform body = Make("Body", armature).transform;
		Transform head = Make("Head", body).transform;
		// The armature's -90 degree z turn maps local +x to world down, so this offset puts the
		// head 0.2 units above the body.
		head.localPosition = new Vector3(-0.2f, 0, 0);

		BlockCharacterController controller = go.AddComponent<BlockCharacterController>();
		controller.terrain = terrain;
		// At the 1/60 s step a jump's first rise (4/60) must outweigh the push that keeps the player on the ground.
		controller.skinWidth = 0.05f;
		BlockPlayerModelMotor motor = go.AddComponent<BlockPlayerModelMotor>();
		motor.mainTransform = go.transform;
		motor.bodyTransform = body;
		motor.headTransform = head;
		InputActionHandler input = go.AddComponent<InputActionHandler>();
		PlayerLogic logic = go.AddComponent<PlayerLogic>();
		logic.terrain = terrain;
		logic.inputHandler = input;
		go.AddComponent<Animator>();
		return motor;
	}

	static GameObject Animal<T>(string name, string walkClip, string idleClip) where T : BaseEntity
	{
		GameObject go = StandIn.NewPrefab(name);
		go.AddComponent<Rigidbody>();
		T entity = go.AddComponent<T>();
		// The model is the prefab root itself. Both clips are empty AnimationClips registered
		// under the names given, which differ in case for the fox.
		entity.mModel = go;
		entity.mAnimation = go.AddComponent<Animation>();
		entity.mAnimation.AddClip(new AnimationClip(), walkClip);
		entity.mAnimation.AddClip(new AnimationClip(), idleClip);
		return go;
	}

	static AudioCategory Category(string name, int seconds, IEnumerable<string> ids)
	{
		AudioCategory category = new AudioCategory();
		category.Name = name;
		// Each id becomes one item with one mono clip named after the id. A 180 s Music clip has
		// 180 * 44100 = 7,938,000 samples, and a Sounds clip has 44100.
		category.AudioItems = ids.Select(id => new AudioItem {
			Name = id,
			subItems = new[] { new AudioSubItem { Clip = AudioClip.Create(id, seconds * 44100, 1, 44100, false) } } }).ToArray();
		return category;
	}

	static Material NewMaterial(string name, Texture2D texture)
	{
		Material material = new Material();
		material.name = name;
		material.mainTexture = texture;
		return material;
	}

	#endregion

	#region blocks

	/// <summary>
	/// The block types under Materials, one child per block and variant, read from blocks.txt. Every side list
	/// holds the one face of the shared unit cube; returns the selectable block values.
	/// </summary>
	static List<int> BuildBlocks(Transform parent, Material solid, Material clear, Material preview, GameObject explosion, HashSet<string> sounds)
	{
		Transform[] faces = BuildFaces(parent);
		List<int> selectable = new List<int>();
		foreach (string text in File.ReadAllLines(Path.Combine(AppContext.BaseDirectory, "blocks.txt")))
		{
			// Splitting with null separators and RemoveEmptyEntries breaks the line at any
			// whitespace run. So "12 0-3 SomeBlock stone select" gives the id, the variant ranges,
			// the block type, the material name and then the flags.
			string[] f = text.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
			// Blank lines, lines whose first field starts with # and lines with fewer than four
			// fields are skipped without error.
			if (f.Length < 4 || f[0].StartsWith("#"))
				continue;
			List<int> variants = ParseVariants(f[1]);
			// The block type is looked up by full name in the assembly that defines MeshBlock, and
			// the cast below requires it to derive from MeshBlock.
			Type type = typeof(MeshBlock).Assembly.GetType(f[2]);
			foreach (int variant in variants)
			{
				// With more than one variant each child gets a suffix, so stone with 0-3 gives
				// stone_0 to stone_3. These are the names Register and Find use.
				GameObject go = Make(variants.Count > 1 ? f[3] + "_" + variant : f[3], parent);
				MeshBlock block = (MeshBlock)go.AddComponent(type);
				block.materialName = f[3];
				block.mBlockID = int.Parse(f[0]);
				block.mVariant = variant;
				block.blockMaterial = solid;
				block.meshPreviewMaterial = preview;
				block.useOffsets = true;
				// Every block and variant shares the same six face transforms, so each face mesh
				// exists once.
				block.leftSourceMesh = new List<Transform> { faces[0] };
				block.rightSourceMesh = new List<Transform> { faces[1] };
				block.frontSourceMesh = new List<Transform> { faces[2] };
				block.backSourceMesh = new List<Transform> { faces[3] };
				block.bottomSourceMesh = new List<Transform> { faces[4] };
				block.topSourceMesh = new List<Transform> { faces[5] };
				block.centerSourceMesh = new List<Transform>();
				block.chunkLocalPrefabs = new List<GameObject>();
				block.globalPrefabs = new List<GameObject>();
				for (int i = 4; i < f.Length; i++)
				{
					string[] kv = f[i].Split('=');
					switch (kv[0])
					{
						// Only the first listed variant becomes selectable: for 0-3 with select,
						// only variant 0 is.
						case "select": block.selectableMaterial = variant == variants[0]; break;
						case "gen": block.generatorMaterial = true; break;
						case "exact": block.pipetteExact = true; break;
						// Replaces the solid material assigned above; no other flag sets
						// blockMaterial, so the flag's position on the line does not matter.
						case "see": block.Solid = false; block.SolidSameMaterial = true; block.blockMaterial = clear; break;
						case "open": block.IsCollider = false; break;
						case "noray": block.IgnoreRayCast = true; break;
						case "unlit": block.unLit = true; break;
						case "redux": block.mLightRedux = int.Parse(kv[1]); break;
						// Adds the sound to the shared set, so the Sounds category built later
						// gets a clip for it.
						case "walk": block.walkSound = kv[1]; sounds.Add(kv[1]); break;
						case "explode": block.chunkLocalPrefabs.Add(explosion); break;
						case "light":
							// Goes through Commands.Parse, so light=1,0.5,0 gives alpha 1 and a
							// fourth number sets alpha.
							block.mLightColor = (Color)Commands.Parse(kv[1], typeof(Color));
							break;
						case "tile":
							block.leftUVOffsets = block.rightUVOffsets = block.frontUVOffsets = block.backUVOffsets =
								block.topUVOffsets = block.bottomUVOffsets = block.centerUVOffsets = (Vector2)Commands.Parse(kv[1], typeof(Vector2));
							break;
						// Any unknown flag aborts the whole build.
						default: throw new FormatException("blocks.txt: unknown flag " + f[i]);
					}
				}
				// Packs the variant above bit 10. For example, block 5 variant 2 gives 5 + 2 *
				// 1024 = 2053, which BuildMenus uses as a MaterialButton's blockID.
				if (block.selectableMaterial)
					selectable.Add(block.mBlockID + (variant << 10));
			}
		}
		return selectable;
	}

	/// <summary>"0-7,16-23" gives 0..7 and 16..23.</summary>
	static List<int> ParseVariants(string text)
	{
		List<int> list = new List<int>();
		foreach (string part in text.Split(','))
		{
			string[] range = part.Split('-');
			// A part without '-' gives one value, because range[0] is then also the last element.
			// A reversed part such as 7-3 adds nothing.
			for (int v = int.Parse(range[0]); v <= int.Parse(range[range.Length - 1]); v++)
				list.Add(v);
		}
		return list;
	}

	/// <summary>
	/// The six faces of the unit cube (left, right, front, back, bottom, top: the order of the chunk's neighbour
	/// offsets), each a quad of one atlas tile wound outwards, with a light probe per corner that reads the three
	/// cells in front of the face around that corner.
	/// </summary>
	static Transform[] BuildFaces(Transform parent)
	{
		Transform root = Make("BlockFaces", parent).transform;
		Transform[] faces = new Transform[6];
		for (int s = 0; s < 6; s++)
		{
			Vector3 n = sFaceNormals[s];
			// a is the axis of the normal; b and c are the two axes across the face in cyclic
			// order. For the up face, a=1, b=2, c=0.
			int a = n.x != 0 ? 0 : n.y != 0 ? 1 : 2, b = (a + 1) % 3, c = (a + 2) % 3;
			GameObject face = Make("Face" + s, root);
			Vector3[] vertices = new Vector3[4];
			Vector2[] uvs = new Vector2[4];
			for (int k = 0; k < 4; k++)
			{
				// k runs round the quad with (u,w) = (0,0), (1,0), (1,1), (0,1).
				int u = k == 1 || k == 2 ? 1 : 0, w = k >= 2 ? 1 : 0;
				Vector3 p = Vector3.zero, db = Vector3.zero, dc = Vector3.zero;
				// The face lies on the side its normal points to: 1 on that axis for a positive
				// normal, 0 otherwise.
				p[a] = n[a] > 0 ? 1 : 0;
				p[b] = u;
				p[c] = w;
				// db and dc are each -1 or +1 along b and c, pointing towards this corner. Added
				// to n, they reach the two side cells and the diagonal cell one step out: for the
				// left face's corner 0 these are (-1,-1,0), (-1,0,-1) and (-1,-1,-1).
				db[b] = 2 * u - 1;
				dc[c] = 2 * w - 1;
				vertices[k] = p;
				// Dividing by 16 makes the quad cover one tile, a sixteenth of the atlas each way.
				uvs[k] = new Vector2(u, w) / 16f;
				LightProbe probe = Make(face.name + "Probe" + k, face.transform).AddComponent<LightProbe>();
				probe.assignedVertexIndex = k;
				probe.probeVectors = new List<Vector3> { n + db, n + dc, n + db + dc };
			}
			Mesh mesh = new Mesh();
			mesh.name = face.name;
			mesh.vertices = vertices;
			mesh.uv = uvs;
			// Both faces on an axis give the same cross product, so the negative one gets reversed
			// winding. For the left face the cross is (1,0,0) and its dot with n is -1, so it
			// takes 0,2,1,0,3,2.
			bool outwards = Vector3.Dot(Vector3.Cross(vertices[1] - vertices[0], vertices[2] - vertices[0]), n) > 0;
			mesh.triangles = outwards ? new[] { 0, 1, 2, 0, 2, 3 } : new[] { 0, 2, 1, 0, 3, 2 };
			face.AddComponent<MeshFilter>().sharedMesh = mesh;
			face.AddComponent<LightProbeCollection>().sourceMeshTransform = face.transform;
			faces[s] = face.transform;
		}
		return faces;
	}

	#endregion

	#region menus

	/// <summary>The menu panels (all hidden at the start) with their widgets wired as NGUI's inspector wires them.</summary>
	static MenuLogic BuildMenus(List<int> selectable)
	{
		MenuLogic menu = Make("Menu").AddComponent<MenuLogic>();
		// Panel adds each panel's UIPanel to this list in creation order.
		menu.panels = new List<UIPanel>();

		Transform main = Panel(menu, "MainMenu");
		Button("PlayButton", main, () => menu.ShowPanel("WorldMenu"));
		Button("GraphicsButton", main, () => menu.ShowPanel("GraphicsMenu"));
		Button("AudioButton", main, () => menu.ShowPanel("AudioMenu"));
		Button("ControlsButton", main, () => menu.ShowPanel("ControlsMenu"));
		Button("QuitButton", main, () => menu.ShowPanel("ExitMenu"));

		Transform wm = Panel(menu, "WorldMenu");
		WorldMenu worlds = wm.gameObject.AddComponent<WorldMenu>();
		worlds.pageInfo = Label("PageInfo", wm);
		worlds.levelName = Label("LevelName", wm);
		worlds.previewTexture = Make("PreviewTexture", wm).AddComponent<UITexture>();
		worlds.loadButton = Button("LoadButton", wm, worlds.LoadWorld);
		worlds.deleteButton = Button("DeleteButton", wm, worlds.DeleteWorld);
		Button("NewWorldButton", wm, worlds.NewWorld);
		Button("LeftButton", wm, worlds.GoLeft);
		Button("RightButton", wm, worlds.GoRight);
		Button("WorldMenuBackButton", wm, menu.GoBack);
		worlds.slotList = new List<UIButton>();
		for (int i = 0; i < 6; i++)
		{
			UIButton slot = Button("Slot" + i, wm, null);
			Label("Slot" + i + "Label", slot.transform);
			LevelButton level = slot.gameObject.AddComponent<LevelButton>();
			level.worldMenu = worlds;
			// The slot's click is routed to its LevelButton, which holds the WorldMenu.
			slot.onClick.Add(new EventDelegate(level.OnClick));
			worlds.slotList.Add(slot);
		}

		Transform wd = Panel(menu, "WorldDetails");
		WorldDetails details = wd.gameObject.AddComponent<WorldDetails>();
		worlds.worldDetails = details;
		details.applyButton = Button("ApplyButton", wd, details.Apply);
		Button("StartButton", wd, details.StartLevel);
		Button("WorldDetailsBackButton", wd, menu.GoBack);
		details.levelNameInput = TextInput("NameInput", wd);
		details.levelNameInput.onSubmit.Add(new EventDelegate(details.CheckName));
		details.seedInput = TextInput("SeedInput", wd);
		details.generationToggle = Toggle("GenerationToggle", wd, "Terrain_Basic", "Terrain_Extended", "Terrain_Flat");
		details.behaviourPanel = Make("BehaviourPanel", wd);
		details.behaviourToggle = Toggle("BehaviourToggle", details.behaviourPanel.transform, Enum.GetNames(typeof(EntityManager.EnvironmentBehaviorMode)));
		details.generatorMaterials = new List<MaterialButton>();
		for (int i = 0; i < 3; i++)
			details.generatorMaterials.Add(Button("Material" + i, wd, details.ShowMaterialSelection).gameObject.AddComponent<MaterialButton>());
		// Holds the chunk data of the world being edited; never joined to the live terrain, so it stays inactive.
		details.tempEntityManager = Make("TempEntityManager", wd, false).AddComponent<EntityManager>();

		Transform ms = Panel(menu, "MaterialSelection");
		MaterialSelection selection = ms.gameObject.AddComponent<MaterialSelection>();
		details.materialSelection = selection;
		selection.buttons = new List<MaterialButton>();
		// One button per packed value from BuildBlocks, named for example Material_2053.
		foreach (int id in selectable)
		{
			UIButton button = Button("Material_" + id, ms, null);
			MaterialButton material = button.gameObject.AddComponent<MaterialButton>();
			material.blockID = id;
			material.selection = selection;
			button.onClick.Add(new EventDelegate(material.OnClick));
			selection.buttons.Add(material);
		}
		Button("MaterialSelectionBackButton", ms, selection.Close);

		Transform hud = Panel(menu, "HUD");
		HUDLogic hudLogic = hud.gameObject.AddComponent<HUDLogic>();
		Button("HUDBackButton", hud, hudLogic.BackToMainMenu);
		Button("FlyButton", hud, hudLogic.ToggleFlyMode);
		for (int i = 0; i < 12; i++)
		{
			// Copying the loop variable gives each lambda its own slot number. Capturing i
			// directly would give every button 12, the value i has after the loop.
			int slot = i;
			Button("HUDSlot" + i, hud, () => hudLogic.SelectedMaterialSlot = slot);
		}

		Transform mb = Panel(menu, "MessageBox");
		MessageBox box = mb.gameObject.AddComponent<MessageBox>();
		menu.msgBox = box;
		box.caption = Label("Caption", mb);
		box.msgBody = Label("MsgBody", mb);
		Button("OkButton", mb, box.OnOk);
		box.cancelButton = Button("CancelButton", mb, box.OnCancel).gameObject;

		Transform gm = Panel(menu, "GraphicsMenu");
		GraphicsMenu graphics = gm.gameObject.AddComponent<GraphicsMenu>();
		// The steps and value go straight to UISlider. On four steps, 2/3 lies on the third stop
		// of 0, 1/3, 2/3, 1.
		graphics.bloomSlider = Slider("BloomSlider", gm, 4, 2f / 3f, graphics.OnBloomChanged);
		graphics.visibilitySlider = Slider("VisibilitySlider", gm, 3, 0.5f, graphics.OnVisibilityChanged);
		graphics.shadowToggle = Make("ShadowToggle", gm).AddComponent<UIToggle>();
		graphics.shadowToggle.onChange.Add(new EventDelegate(graphics.OnLightChanged));
		graphics.fogToggle = Make("FogToggle", gm).AddComponent<UIToggle>();
		graphics.fogToggle.onChange.Add(new EventDelegate(graphics.OnFogChanged));
		Button("GraphicsMenuBackButton", gm, menu.GoBack);

		Transform am = Panel(menu, "AudioMenu");
		AudioMenu audio = am.gameObject.AddComponent<AudioMenu>();
		audio.musicSlider = Slider("MusicSlider", am, 5, 1, audio.OnMusicChanged);
		audio.soundSlider = Slider("SoundSlider", am, 5, 1, audio.OnSoundChanged);
		Button("AudioMenuBackButton", am, menu.GoBack);

		Transform cm = Panel(menu, "ControlsMenu");
		ControlsMenu controls = cm.gameObject.AddComponent<ControlsMenu>();
		controls.sensitivitySlider = Slider("SensitivitySlider", cm, 5, 0, controls.OnSensitivityChanged);
		Button("ControlsMenuBackButton", cm, menu.GoBack);

		Transform em = Panel(menu, "ExitMenu");
		ExitMenu exit = em.gameObject.AddComponent<ExitMenu>();
		Button("ExitYesButton", em, exit.ExitGame);
		Button("ExitNoButton", em, menu.GoBack);
		return menu;
	}

	static Transform Panel(MenuLogic menu, string name)
	{
		// Made inactive, which hides every panel at the start; each panel is also a child of the
		// Menu root.
		GameObject go = Make(name, menu.transform, false);
		menu.panels.Add(go.AddComponent<UIPanel>());
		return go.transform;
	}

	static UIButton Button(string name, Transform parent, Action click)
	{
		UIButton button = Make(name, parent).AddComponent<UIButton>();
		if (click != null)
			button.onClick.Add(new EventDelegate(click));
		return button;
	}

	static UILabel Label(string name, Transform parent)
	{
		return Make(name, parent).AddComponent<UILabel>();
	}

	static UIInput TextInput(string name, Transform parent)
	{
		UIInput input = Make(name, parent).AddComponent<UIInput>();
		// The input's label is a child object named after the input plus Label.
		input.label = Label(name + "Label", input.transform);
		return input;
	}

	static ToggleButtonString Toggle(string name, Transform parent, params string[] entries)
	{
		UIButton button = Button(name, parent, null);
		ToggleButtonString toggle = button.gameObject.AddComponent<ToggleButtonString>();
		toggle.entries = new List<string>(entries);
		toggle.label = Label(name + "Label", button.transform);
		// The toggle's label starts with the first entry.
		toggle.label.text = entries[0];
		button.onClick.Add(new EventDelegate(toggle.OnClick));
		return toggle;
	}

	static UISlider Slider(string name, Transform parent, int steps, float value, Action change)
	{
		UISlider slider = Make(name, parent).AddComponent<UISlider>();
		slider.numberOfSteps = steps;
		slider.value = value;
		// The handler is added after the value is set, so it is not yet in the onChange list at
		// that time.
		slider.onChange.Add(new EventDelegate(change));
		return slider;
	}

	/// <summary>
	/// A new named object. A root is made inactive at once and activated at the end of Build unless it starts
	/// inactive; a child sits at its parent's origin and follows its parent unless it starts inactive itself.
	/// </summary>
	static GameObject Make(string name, Transform parent = null, bool active = true)
	{
		GameObject go = new GameObject(name);
		if (parent == null)
		{
			// Deactivating the root before any component is added defers Awake and OnEnable until
			// Build activates it.
			go.SetActive(false);
			if (active)
				sActiveRoots.Add(go);
		}
		else
		{
			// Parenting first and then zeroing the local position and rotation puts the child at
			// its parent's origin, whatever the parent's transform.
			go.transform.parent = parent;
			go.transform.localPosition = Vector3.zero;
			go.transform.localRotation = Quaternion.identity;
			// Under an inactive root, a child set active here still waits for the root; a child
			// set inactive stays hidden after the root is activated.
			go.SetActive(active);
		}
		// Registered whether active or not, so Find reaches inactive objects that GameObject.Find
		// cannot.
		Register(go);
		return go;
	}

	#endregion
}
