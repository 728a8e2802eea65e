/*
 * Acts as the central scene controller, reached through the static instance, and ties terrain,
 * sky, player, menus and music together. Awake wires the in-game editor callbacks and the storage
 * folder. Start then either heads to the main menu or loads the terrain named in the inspector.
 * GotoGame and GotoMainMenu switch state inside menu panel callbacks, loading a saved project or
 * building an in-memory backdrop world. A project is a .dcdi file of player and sky settings plus
 * a .dcda world data file. SyncToProject and SyncFromProject move state between the scene and
 * activeProject, and QuickSave packs both files into a zip.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using TypeUtilities;
using Ionic.Zip;
using InControl;
using NWCommon;
using NWCommon.Utils;
using System.Collections;
using Discovery.Objects;

public class Game : MonoBehaviour
{
	#region fields
    public enum GameState
    {
        Start = 0,
        MainMenu = 1,
        WorldMenu = 2,
        InGame = 3
    }

    public GameState startState;
    internal GameState currentState;

	public BlockTerrain terrain;
	public BlockTerrain screenCaptureTerrain;
	public Camera captureCam;

	public BlockEngine.EntityManager activeEntityManager;

    public Sky sky;
    public Camera mainCam;
    public BlockPlayerModelMotor player;

    public MenuLogic menu;
    public Discovery.MusicManager musicManager;

    public SettingsSerializer settingsSerializer;

    public bool forceCompletion = false;
    public bool forceGC = false;
	public bool debugMode = false;
	public bool attachCam = true;

	public string projectName = "test";
	public DiscoveryProject activeProject = new DiscoveryProject ();
	/// <summary>
	/// Starts true, so play time in Update does not accumulate until PauseGame(false) is called.
	/// </summary>
	private bool pause = true;

	public RenderTexture screenRenderTexture;

	public GameObject cubeFragmentPrefab;

	public InControlManager controlManager;
	public InGameEditor ingameEditor;

	/// <summary>
	/// Path of the texture set last loaded successfully. SyncFromProject compares the project's set
	/// against it to decide whether to reload.
	/// </summary>
	string textureSet = "materials_hd.png";

	#endregion

	#region static

	private static Game _instance;
	public static Game instance {
		get {
			// The scene search runs only while the cached reference is null, such as before a Game
			// exists. After that the cached object is returned.
			if (_instance == null) {
				_instance = FindObjectOfType(typeof(Game)) as Game;
			}
			return _instance;
		}
	}

	#endregion

	#region logic

	public int captureWidth = 512;
	public int captureHeight = 256;

	void Awake()
	{
		MeasureIt.InitInstance();
		// The editor calls back into this class to list saved worlds, load a project and quick
		// save. It raises TextureLoaded when a new texture set is picked.
		ingameEditor.listFileCallBack = this.GetWorldFiles;
		ingameEditor.loadProjectCallBack = this.LoadProject;
		ingameEditor.quickSaveCallBack = this.QuickSave;
		ingameEditor.TextureLoaded += this.ingameEditor_TextureLoaded;

		// The capture camera draws into this off-screen texture of captureWidth by captureHeight
		// with a 24-bit depth buffer.
		screenRenderTexture = new RenderTexture (captureWidth, captureHeight, 24, RenderTextureFormat.Default);
		captureCam.targetTexture = screenRenderTexture;

		Screen.SetResolution (1280, 720, Screen.fullScreen);

		TypeCache.AddAssembly (System.Reflection.Assembly.GetExecutingAssembly ());
		TypeCache.AddAssembly (typeof(float).Assembly);
		TypeCache.AddAssembly (typeof(Vector2).Assembly);
		TypeCache.AddAssembly (typeof(Vector3).Assembly);
		TypeCache.AddAssembly (typeof(Quaternion).Assembly);
		TypeCache.AddAssembly (typeof(TypeCache).Assembly);

		new ApplicationStorage ();		
		// Loads, listings, quick saves and menu screenshots below build their paths from
		// WorldDataPath, which is set here to a WorldData folder under persistentDataPath.
		ApplicationStorage.mWorldDataPath = ApplicationStorage.GetFullPath (Application.persistentDataPath + ApplicationStorage.sPathDelimiter + "WorldData" + ApplicationStorage.sPathDelimiter);

		// The project keeps the scene's entity manager. LoadProject assigns it again before each
		// load.
		activeProject.entityManager = activeEntityManager;
	}

	void ingameEditor_TextureLoaded (object sender, EventArgs<string> e)
	{
		// The coroutine is started by name, so the string must match the method
		// LoadAlternativeTextureSet. The texture path comes from the event value.
		StartCoroutine ("LoadAlternativeTextureSet", e.Value);
	}

	void Start() 
	{		
		// MainMenu returns at once, so the terrain file named in the inspector is opened only for
		// the other start states.
		if (startState == GameState.MainMenu) {
            GotoMainMenu();
			return;
		}

		// OpenOrCreate makes an empty file when none exists instead of failing.
		Stream worldData = ApplicationStorage.GetFile(terrain.filename, FileMode.OpenOrCreate, FileAccess.ReadWrite);

		terrain.Init ();
		terrain.InitFromDataStream(worldData);

		// Sky time 0 is applied before the terrain takes its ambient colour from the sky. Alpha is
		// then forced to 1.
		sky.time = 0;
		sky.InternalUpdate();
		terrain.SkyColor = sky.ambientColor * sky.terrainIntensity;
		terrain.SkyColor.a = 1f;

        if (startState == GameState.InGame)
            GotoGame(projectName);

        if (startState == GameState.WorldMenu)
        {
            menu.ShowPanel("MainMenu", false, null);
            menu.ShowPanel("WorldMenu", false, null);
        }
	}

    internal void GotoGame(string projectToLoad)
    {
        // The project loads inside the callback handed to ShowPanel for the HUD, so everything
        // below runs from there.
        menu.ShowPanel("HUD", false, delegate
        {
            // A project that fails to load leaves the terrain closed, so the game goes back to the
            // main menu instead of into play.
            if (!LoadProject(projectToLoad))
            {
                GotoMainMenu();
                return;
            }
            player.AttachCamera(mainCam);

			player.gameObject.SetActive(true);

            menu.ClearPanelStack();

            musicManager.gameObject.SetActive(true);
            // Forces the music manager's next Update to start the song for the current hour, even
            // if it matches the last one looked up.
            musicManager.mLastSongID = -1;

			HUDLogic.Instance.SelectedMaterialSlot = 0;
        });
    }

    internal void GotoMainMenu()
    {
        musicManager.gameObject.SetActive(false);

        // A MemoryStream marks the menu backdrop world, which has no file. Only a file-backed
        // world is screenshotted and saved.
        bool realWorld = terrain.worldDataStream != null && !(terrain.worldDataStream is MemoryStream);
        if (realWorld)
            GetScreenshot(ApplicationStorage.WorldDataPath + activeProject.mCurrentGUID, 512, 256, 0);

        menu.ShowPanel("MainMenu", false, delegate
        {
            if (realWorld)
            {
                terrain.Close();
                SaveProject();
                activeEntityManager.Reset();
            }

            ShowCameraAnimation(true);

            // The backdrop is regenerated with seed 0 and the extended generator into a fresh
            // MemoryStream, so OnApplicationQuit will not save it.
            terrain.seed = 0;
            terrain.mChunkGenerationType = BlockTerrain.TerrainGenerationType.TG_Extended;
            terrain.Init();

            MemoryStream worldData = new MemoryStream();
            terrain.InitFromDataStream(worldData);

            sky.time = 0;
            sky.InternalUpdate();
            terrain.SkyColor = sky.ambientColor * sky.terrainIntensity;
            terrain.SkyColor.a = 1f;

            if (forceCompletion)
                terrain.FlushWorkingQueues();

            menu.ClearPanelStack();
            mainCam.transform.parent = null;
			AudioController.PlayMusic("maintheme1");
        });
    }

    internal void PauseGame(bool pause)
    {
        // Stops player movement, the character controller and PlayerLogic together. PlayerLogic
        // then ignores clicks, and the flag stops play time counting in Update.
        player.activated = !pause;
        player.gameObject.GetComponent<BlockCharacterController>().enabled = !pause;
        player.gameObject.GetComponent<PlayerLogic>().enabled = !pause;
		this.pause = pause;
    }

    internal void ShowCameraAnimation(bool showAnim)
    {
        if (!showAnim)
        {
            // The camera is reattached only when it is detached, so a second call with false
            // leaves it alone.
            if (mainCam.transform.parent == null)
                player.AttachCamera(mainCam);
        }
        else
            mainCam.transform.parent = null;

        // Updating the animator by a small step applies the animation pose at once instead of on
        // the next frame.
        mainCam.GetComponent<Animator>().enabled = showAnim;
        if (showAnim)
            mainCam.GetComponent<Animator>().Update(0.01f);
    }

	void OnApplicationQuit()
	{
        // The in-memory menu world is not saved on quit. A loaded project is closed and written
        // back.
        if (terrain.worldDataStream is MemoryStream)
            return;

		terrain.Close();
		SaveProject();
	}

	void GetScreenshot(string name, int width, int height, int type)
	{
		// A temporary render target is borrowed, rendered into and read back. Afterwards the
		// camera target and the active render texture are reset and the target is released, so
		// normal rendering continues.
		RenderTexture rt = RenderTexture.GetTemporary (width, height, 24, RenderTextureFormat.Default);
		rt.DiscardContents (true, true);

		mainCam.targetTexture = rt;
		mainCam.Render ();

		RenderTexture.active = rt;
		Texture2D img = new Texture2D (width, height, TextureFormat.RGB24, false);

		img.name = "IconTexture";
		// ReadPixels copies from RenderTexture.active, which is why rt is made active first.
		img.ReadPixels (new Rect (0, 0, rt.width, rt.height), 0, 0, false);
		img.filterMode = FilterMode.Point;
		img.Apply ();

		RenderTexture.active = null;
		mainCam.targetTexture = null;
		RenderTexture.ReleaseTemporary (rt);


		type = 0;
		Stream fileStream;
		byte[] bytes;

		if (type == 1)
		{		
			name = name + ".jpg";
			// Create truncates, so a shorter image over an older, longer file leaves no trailing
			// bytes.
			fileStream = File.Create (name);
			bytes = img.EncodeToJPG (90);
		}
		else
		{
			// The extension is appended here, so callers pass a path without one.
			name = name + ".png";
			fileStream = File.Create (name);
			bytes = img.EncodeToPNG ();
		}

		fileStream.Write (bytes, 0, bytes.Length);
		fileStream.Close ();
		// The Texture2D is destroyed once its encoded bytes are on disk.
		Destroy (img);
	}

	void SwitchToEditor(bool editmode) {
		// Editor switching works only in the WinDebug configuration. F1 and F2 do nothing
		// otherwise.
		if (ApplicationSettings.instance.currentConfig != ApplicationSettings.ConfigState.WinDebug)
			return;

		if (editmode)
		{
			// The camera is detached where it stands while the player, menu and input manager are
			// switched off for the editor.
			mainCam.transform.parent = null;

			ingameEditor.gameObject.SetActive (true);

			// disable what is not needed							
			player.gameObject.SetActive (false);
			menu.gameObject.SetActive (false);
			controlManager.gameObject.SetActive(false);
		}else{
			// reenable stuff...
			player.gameObject.SetActive (true);
			// The player is moved to where the editor left the camera before the camera is
			// attached back.
			player.transform.position = mainCam.transform.position;

			player.AttachCamera(mainCam);

			ingameEditor.gameObject.SetActive (false);

			menu.gameObject.SetActive (true);
			
			controlManager.gameObject.SetActive(true);
		}
	}

	internal bool LoadProject(string projectname)
	{		
		// force closing current terrain - since terrain content may vary after loading some ...
		projectName = Path.GetFileNameWithoutExtension (projectname);
		// The old terrain and entities are cleared before loading, so a failed load below returns
		// with the terrain already closed.
		terrain.Close ();
		activeEntityManager.Reset ();

		activeProject.entityManager = activeEntityManager;
		if (!activeProject.Load (projectName))
		{
			return false;
		}
		terrain.filename = projectName;

		// The first sync sets the terrain seed and generation type before Init, the same order
		// GotoMainMenu uses.
		SyncFromProject ();

		// OpenOrCreate gives an empty world file if the project has none yet.
		Stream worldData = ApplicationStorage.GetFile(ApplicationStorage.WorldDataPath + projectName + ".dcda", FileMode.OpenOrCreate, FileAccess.ReadWrite);			
		
		terrain.Init ();
		terrain.InitFromDataStream(worldData);

		SyncFromProject ();

		sky.InternalUpdate();
		terrain.SkyColor = sky.ambientColor * sky.terrainIntensity;
		terrain.SkyColor.a = 1f;

		if (forceCompletion)
			terrain.FlushWorkingQueues ();			

		return true;
	}

	void SaveProject() {
		// Scene state is copied into the project before it is written under projectName.
		SyncToProject();

		activeProject.Save (projectName);
	}

	public void Update()
	{		
		// counter starts at 0, so this runs on the first frame and then every 2000 frames. It is
		// set to 2000 and reaches 0 again after 2000 more decrements.
		if (counter == 0)
		{
			counter = 2000;
			if (forceGC)
				System.GC.Collect();				
			if (forceCompletion)
				terrain.FlushWorkingQueues();
		}
		counter--;

		// Ambient colour is recomputed from the sky only when the terrain flags a light refresh.
		if (terrain.refreshLight)
		{
			terrain.SkyColor = sky.ambientColor * sky.terrainIntensity;
			terrain.SkyColor.a = 1f;
		}

		if (Input.GetKeyDown (KeyCode.F1))
			SwitchToEditor (true);
		if (Input.GetKeyDown (KeyCode.F2))
			SwitchToEditor (false);
		
		if (ApplicationSettings.instance.currentConfig == ApplicationSettings.ConfigState.WinDebug)
		{
			if (Input.GetKeyDown (KeyCode.F3))
			{
				// The per-second timestamp keeps repeated screenshots from overwriting each other.
				string timestamp = System.DateTime.Now.ToString ("yyyyMMdd_HHmmss");
				GetScreenshot (activeProject.mWorldName + "_" + timestamp, 2048, 1024, 1);
			}

			// O and P move sky time by 60 forward or back for testing.
			if (Input.GetKeyDown (KeyCode.O))
				sky.time += 60f;
			if (Input.GetKeyDown (KeyCode.P))
				sky.time -= 60f;
		}

		// Play time grows by frame time only while not paused.
		if (!pause)
		{
			if (activeProject != null)
				activeProject.mElapsedTime += Time.deltaTime;
		}
	}

	internal string[] GetWorldFiles()
	{		
		// The folder is created first when missing, so a fresh install simply lists no worlds.
		if (!ApplicationStorage.ExistsDirectory (ApplicationStorage.WorldDataPath))		
			ApplicationStorage.CreateDirectory (ApplicationStorage.WorldDataPath);

		string[] files = ApplicationStorage.GetDirectoryFiles (ApplicationStorage.WorldDataPath, "*.dcdi");

		return files;
	}

	void SaveToZipStream (string pName, Stream zippedStream)
	{
		Stream inMemoryStream = new MemoryStream ();
		Stream worldDataCopy = new MemoryStream ();

		SyncToProject ();
		// Project settings are serialised into memory so they can be added as a zip entry.
		activeProject.SaveToStream(inMemoryStream);

		// The world stream is copied under mIOLock, so other code locking the same object waits
		// during the copy. The source is rewound so the whole stream is copied, and the copy is
		// rewound so the zip reads it from the start.
		lock (terrain.mIOLock)
		{
			terrain.worldDataStream.Position = 0;
			NWPlatformSpecific.CopyStream (terrain.worldDataStream, worldDataCopy);
			worldDataCopy.Position = 0;

			using (ZipFile zip = new ZipFile())
			{
				inMemoryStream.Position = 0;
				// Both entries share the project name, the .dcdi and .dcda pair LoadProject looks
				// for.
				zip.AddEntry (pName + ".dcdi", inMemoryStream);
				zip.AddEntry (pName + ".dcda", worldDataCopy);
				zip.Save (zippedStream);
			}
		}
	}

	string QuickSave()
	{
		// Every loaded chunk is saved before the world stream is copied into the zip.
		foreach (Chunk c in terrain.mChunkHashMap.Values)		
			c.Save();

		string timestamp = System.DateTime.Now.ToString ("yyyyMMdd_HHmmss");

		string projPath = ApplicationStorage.WorldDataPath + "QUICKSAVE";
		if (!ApplicationStorage.ExistsDirectory (projPath))
			ApplicationStorage.CreateDirectory (projPath);

		string projInWorld = Path.GetFileNameWithoutExtension (terrain.filename);
		// The name takes the form QS_<timestamp>_<project>.zip inside a QUICKSAVE folder under the
		// world data path.
		string filename = projPath + ApplicationStorage.sPathDelimiter + "QS_" + timestamp + "_" + projInWorld + ".zip";

		Stream fs = ApplicationStorage.GetFile (filename, FileMode.OpenOrCreate, FileAccess.ReadWrite);
		try
		{			
			SaveToZipStream (projInWorld, fs);
		}
		finally
		{
			// If zipping throws, the file is still disposed, the exception propagates and
			// SaveProject below is skipped.
			if (fs != null)			
				fs.Dispose();			
		}

		// A normal project save follows, so a quick save also updates the regular files. The zip
		// path is returned to the editor.
		SaveProject ();

		return filename;
	}

	private void SyncFromProject()
	{		
		player.transform.position = activeProject.mPlayerPos;
		player.SetRotation (activeProject.mPlayerRot);
		sky.time = activeProject.mSkyTime;
		player.flyMode = activeProject.mFlyMode;
		HUDLogic.Instance.SetFlyMode (player.flyMode);
		terrain.seed = activeProject.mPerlinSeed;
		terrain.mChunkGenerationType = activeProject.ChunkGenerationType;

		// The flat-land generator is taken from the generator array at its enum index, and the
		// cast throws if that slot holds another type. The loop runs to the generator's array
		// length, so generatorMaterials must be at least that long.
		TerrainGenerators.FlatLand flatLand = (TerrainGenerators.FlatLand)terrain.terrainGenerators[(int)BlockTerrain.TerrainGenerationType.TG_FlatLand];
		for(int i = 0; i < flatLand.mDefaultMaterial.Length;i++)
			flatLand.mDefaultMaterial[i] = activeProject.generatorMaterials[i];

		activeEntityManager.EnvironmentMode = activeProject.EnvironmentMode;

		// A different texture set starts the same coroutine the editor uses. textureSet changes
		// only if that load succeeds.
		if (activeProject.textureSet != textureSet)
			ingameEditor_TextureLoaded (null, new EventArgs<string>(activeProject.textureSet));
	}

	private void SyncToProject()
	{		
		activeProject.mPlayerPos = player.transform.position;
		activeProject.mPlayerRot = player.GetRotation ();
		activeProject.mSkyTime = sky.time;
		activeProject.mFlyMode = player.flyMode;
		activeProject.ChunkGenerationType = terrain.mChunkGenerationType;
		activeProject.textureSet = textureSet;
	}

	internal void CreateBrokenParts(int mat, Vector3 pos, float spreadfactor, float lifetime, float size)
	{
		// Each fragment gets an upward speed of up_force times 1 to 2, which is 3 to 6. Its x and
		// z speeds fall within plus or minus spreadfactor/2, so spreadfactor 3 gives -1.5 to 1.5.
		float up_force = 3f;

		float left_x = 0f;
		float left_y = 0f;
		float right_x = 0f;
		float right_y = 0f;
		float front_x = 0f;
		float front_y = 0f;
		float back_x = 0f;
		float back_y = 0f;
		float bottom_x = 0f;
		float bottom_y = 0f;
		float top_x = 0f;
		float top_y = 0f;

		NWRandom rand = terrain.NonDetermRand;

		// The cast throws InvalidCastException when the block type for mat is not a MeshBlock. Its
		// face UV offsets texture the six fragments.
		MeshBlock mb = (MeshBlock)Materials.Instance.blockTypes [mat];

		left_x = mb.leftUVOffsets.x;
		left_y = mb.leftUVOffsets.y;
		right_x = mb.rightUVOffsets.x;
		right_y = mb.rightUVOffsets.y;
		front_x = mb.frontUVOffsets.x;
		front_y = mb.frontUVOffsets.y;
		back_x = mb.backUVOffsets.x;
		back_y = mb.backUVOffsets.y;
		bottom_x = mb.bottomUVOffsets.x;
		bottom_y = mb.bottomUVOffsets.y;
		top_x = mb.topUVOffsets.x;
		top_y = mb.topUVOffsets.y;

		CubeFragment part;

		// Fragments start at the block centre, half a unit in from the corner position pos.
		Vector3 posOffset = pos + new Vector3 (0.5f, 0.5f, 0.5f);

		// Six fragments come from the object pool, one per cube face. Each gets that face's UV
		// offset and its own random velocity.
		part = ObjectPoolController.Instantiate (cubeFragmentPrefab).GetComponent<CubeFragment>();
		part.Init (posOffset, new Vector3 (spreadfactor * ((float)rand.NextDouble () - 0.5f), up_force + up_force * (float)rand.NextDouble (), spreadfactor * ((float)rand.NextDouble () - 0.5f)), top_x, top_y, lifetime, size);

		//left = west
		part = ObjectPoolController.Instantiate (cubeFragmentPrefab).GetComponent<CubeFragment>();
		part.Init (posOffset, new Vector3 (spreadfactor * ((float)rand.NextDouble () - 0.5f), up_force + up_force * (float)rand.NextDouble (), spreadfactor * ((float)rand.NextDouble () - 0.5f)), left_x, left_y, lifetime, size);
		//right = east
		part = ObjectPoolController.Instantiate (cubeFragmentPrefab).GetComponent<CubeFragment>();
		part.Init (posOffset, new Vector3 (spreadfactor * ((float)rand.NextDouble () - 0.5f), up_force + up_force * (float)rand.NextDouble (), spreadfactor * ((float)rand.NextDouble () - 0.5f)), right_x, right_y, lifetime, size);
		//front = south
		part = ObjectPoolController.Instantiate (cubeFragmentPrefab).GetComponent<CubeFragment>();
		part.Init (posOffset, new Vector3 (spreadfactor * ((float)rand.NextDouble () - 0.5f), up_force + up_force * (float)rand.NextDouble (), spreadfactor * ((float)rand.NextDouble () - 0.5f)), front_x, front_y, lifetime, size);

		part = ObjectPoolController.Instantiate (cubeFragmentPrefab).GetComponent<CubeFragment>();
		part.Init (posOffset, new Vector3 (spreadfactor * ((float)rand.NextDouble () - 0.5f), up_force + up_force * (float)rand.NextDouble (), spreadfactor * ((float)rand.NextDouble () - 0.5f)), back_x, back_y, lifetime, size);

		part = ObjectPoolController.Instantiate (cubeFragmentPrefab).GetComponent<CubeFragment>();
		part.Init (posOffset, new Vector3 (spreadfactor * ((float)rand.NextDouble () - 0.5f), up_force + up_force * (float)rand.NextDouble (), spreadfactor * ((float)rand.NextDouble () - 0.5f)), bottom_x, bottom_y, lifetime, size);
	}

	public IEnumerator LoadAlternativeTextureSet (string alternativetexpath)
	{
		// The full path is turned into a file URL so WWW can read the local image.
		string localTexPath = "file:///" + ApplicationStorage.GetFullPath (alternativetexpath);

		Debug.Log (localTexPath);

		WWW www = new WWW (localTexPath);
		// Yielding the WWW waits until loading finishes before the result is checked.
		yield return www;

		if (www.error == null)
		{
			Texture2D texture = www.texture;
			texture.filterMode = FilterMode.Point;

			foreach (Material mat in Materials.Instance.blockMaterials)
			{
				// Only materials whose texture shares the current icon texture's name are
				// switched.
				if (mat.mainTexture != null)
					if (mat.mainTexture.name == Materials.Instance.materialIconTexture.name)
						mat.mainTexture = texture;
			}

			// The icon texture is replaced after the loop, because the name comparison above needs
			// the old one.
			Materials.Instance.materialIconTexture = texture;
			Materials.Instance.mainPreviewMaterial.mainTexture = texture;			
			Materials.Instance.Compile ();

			// Recorded only on success, so after a failed load textureSet keeps its old value and
			// a later SyncFromProject tries again.
			textureSet = alternativetexpath;
		}
		else
		{			
			Debug.Log (www.error);
		}
	}
	#endregion

	#region private

	/// <summary>
	/// Frame countdown for the periodic GC and queue flush in Update.
	/// </summary>
	int counter;

	#endregion
}
