/*
 * Plays through the in-world features of a new or saved world, reached through the menus. Input
 * comes from Run commands (keys, mouse, device axes, frames), from Press and from Click. The tests
 * then check blocks, the player's transform, files under WorldData, audio, and private lists read
 * with Member. World state carries across the back button and across a quit and restart, because
 * the .dcdi, the .dcda and the GUID-named PNG written on the way out are what the next entry
 * reads.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Xml.Linq;
using TemplatesDatabase;
using BlockEngine;
using Discovery.Objects;
using UnityEngine;
using Xunit;

/// <summary>Jobs 7-13 of shared/JOBS.md: in the world, entered through the menus as a player does.</summary>
public class WorldJobsTests : GameTest
{
	Vector3 PlayerPos { get { return game.player.transform.position; } }

	[Fact]
	public void Job7_PlayGeneratesLitMeshedWorldPlayerStandsSkyAndMusicRun()
	{
		EnterNewWorld("Hills", 5, "Terrain_Basic");
		Assert.True(Active("HUD"));
		Assert.False(Active("MainMenu"));
		Assert.True(game.player.activated);
		Assert.True(Find<PlayerLogic>("Player").enabled);
		Assert.Equal(5, Terrain.seed);
		Assert.Equal(BlockTerrain.TerrainGenerationType.TG_Basic, Terrain.mChunkGenerationType);
		// Once a real world is entered, the data stream is a FileStream, unlike the menu's
		// background world.
		Assert.IsType<FileStream>(Terrain.worldDataStream);

		// After 30 frames the chunk under the player is lit and meshed, and the block below the
		// player is solid.
		Run("frames 30");
		Chunk here = Terrain.GetChunkByPos(PlayerPos);
		Assert.True(here.CurrentChunkState >= Chunk.ChunkState.Lighted);
		Assert.NotEmpty(here.GetComponent<MeshFilter>().sharedMesh.vertices);
		float y = PlayerPos.y, sky = game.sky.time;
		Assert.True(game.player.IsGrounded);
		Assert.NotEqual(0, Block(PlayerPos.x, y - 1, PlayerPos.z));
		Run("frames 30");
		// After another 30 frames the player's height holds and the sky time has moved on by 0.5.
		Assert.Equal(y, PlayerPos.y, 2);
		Assert.Equal(sky + 0.5f, game.sky.time, 2);
		// sky time 0 is noon: the playlist's 12 o'clock song
		Assert.True(AudioController.IsPlaying("maintheme2"));

		// a queued key whose chunk is gone is dropped; without an active target the chunks round the origin are made
		List<long> queue = Member<List<long>>(Terrain, "chunksToProcess");
		// long.MaxValue is a chunk key with no chunk behind it, and one frame of processing
		// removes it from chunksToProcess.
		queue.Insert(0, long.MaxValue);
		Run("frames 1");
		Assert.DoesNotContain(long.MaxValue, queue);
		// With activeTarget null, ClearChunks and two frames make the chunk at the origin visible
		// again.
		Run("set Terrain BlockTerrain activeTarget null", "call Terrain BlockTerrain ClearChunks", "frames 2");
		Assert.Contains(Terrain.GetIndexByPosition(Vector3.zero), Member<List<long>>(Terrain, "visibleChunks"));
	}

	[Fact]
	public void Job7_PlayerWalksLooksJumpsFallsAndFlies()
	{
		EnterNewWorld("Meadow");
		Run("frames 10");
		Vector3 start = PlayerPos;
		// on the flat land's grass (block y 8, top face at 9) the player's position is 1 above the face
		Assert.Equal(10f, start.y, 1);

		// Holding the stick forward for 30 frames moves the player more than one unit over the
		// flat ground at the same height.
		Run("device LeftStick 0,1", "frames 30", "device LeftStick 0,0", "frames 1");
		Assert.True(Vector3.Distance(start, PlayerPos) > 1f);
		Assert.Equal(start.y, PlayerPos.y, 1);

		float yaw = game.player.transform.rotation.eulerAngles.y;
		// The first mouse move sets the reference point; the 300-pixel move to the right then
		// turns the yaw by 30 degrees, which Mathf.Repeat wraps into 0..360.
		Run("mouse 0 0", "frames 1", "mouse 300 0", "frames 1");
		Assert.Equal(Mathf.Repeat(yaw + 30, 360), game.player.transform.rotation.eulerAngles.y, 1);

		Run("key Space", "frames 10");
		// Ten frames after Space the player is over half a unit higher; sixty more frames bring it
		// back down.
		Assert.True(PlayerPos.y > start.y + 0.5f);
		Run("frames 60");
		Assert.Equal(start.y, PlayerPos.y, 1);
		// the key or button held over the landing and let go on the ground does not jump again
		Run("hold Space", "frames 70", "release Space", "frames 10");
		Assert.Equal(start.y, PlayerPos.y, 1);
		Run("device Action1 1", "frames 70", "device Action1 0", "frames 10");
		Assert.Equal(start.y, PlayerPos.y, 1);

		// Without fly mode, a player moved to y 14 falls back to ground height; with fly mode on
		// it stays at 14.
		Run("set Player Transform position 0,14,0", "frames 90");
		Assert.Equal(start.y, PlayerPos.y, 1);
		Click("FlyButton");
		Assert.True(game.player.flyMode);
		Run("set Player Transform position 0,14,0", "frames 90");
		Assert.Equal(14f, PlayerPos.y, 0);
	}

	[Fact]
	public void Job8_PlaceAndRemoveButtonsChangeTheBlockUnderTheCrosshair()
	{
		EnterNewWorld("Quarry");
		LookDown(70);
		Chunk chunk = Terrain.GetChunkByPos(new Vector3(0, 8, -1));
		// The vertex count is kept to show that the chunk is rebuilt after the dig.
		int vertices = chunk.GetComponent<MeshFilter>().sharedMesh.vertices.Length;
		Assert.Equal(2, Block(0, 8, -1));

		Press("RightBumper");
		Assert.Equal(0, Block(0, 8, -1));
		Assert.True(AudioController.IsPlaying("dig"));
		// Digging spawns six CubeFragment objects.
		Assert.Equal(6, UnityEngine.Object.FindObjectsOfType<CubeFragment>().Length);
		Run("frames 5");
		Assert.NotEqual(vertices, chunk.GetComponent<MeshFilter>().sharedMesh.vertices.Length);

		Click("HUDSlot1");
		// HUDSlot1 selects the project's second material.
		Assert.Equal(game.activeProject.mMaterials[1], Find<PlayerLogic>("Player").selectedMaterial);
		// the chunk still waits in the finish list when the place asks for its rebuild: the rebuild comes later
		vertices = chunk.GetComponent<MeshFilter>().sharedMesh.vertices.Length;
		Chunk other = Terrain.GetChunkByPos(new Vector3(20, 8, 0));
		// other is queued twice, and chunk once, in chunksToFinish before the place press.
		Member<List<Chunk>>(Terrain, "chunksToFinish").AddRange(new[] { other, other, chunk });
		Press("LeftBumper");
		Assert.Equal(game.activeProject.mMaterials[1], Block(0, 8, -1));
		Assert.True(AudioController.IsPlaying("stone1"));
		Run("frames 5");
		Assert.NotEqual(vertices, chunk.GetComponent<MeshFilter>().sharedMesh.vertices.Length);
		// A second place press hits the block just placed and puts the next block above it, at y
		// 9.
		Press("LeftBumper");
		Assert.Equal(game.activeProject.mMaterials[1], Block(0, 9, -1));
	}

	[Fact]
	public void Job9_BackToMenuSavesWorldAndEnteringAgainRestoresIt()
	{
		EnterNewWorld("Home");
		LookDown(70);
		Press("RightBumper");
		Assert.Equal(0, Block(0, 8, -1));
		Click("FlyButton");
		// Fly mode is on so that the player stays at (3, 12, 4) until the save.
		Run("set Player Transform position 3,12,4", "set Sky Sky time 300");
		Guid guid = game.activeProject.mCurrentGUID;
		Click("HUDBackButton");
		Run("frames 2");

		Assert.True(Active("MainMenu"));
		// The camera is detached from the player and the menu music returns.
		Assert.Null(Camera.main.transform.parent);
		Assert.True(AudioController.IsPlaying("maintheme1"));
		Assert.True(File.Exists(Path.Combine(WorldData, guid + ".png")));
		long length = new FileInfo(Path.Combine(WorldData, "Home.dcda")).Length;
		// The data file is a whole number of chunk records of 65560 bytes each.
		Assert.True(length > 0 && length % (20 + 4 * (256 * 64 + 1)) == 0);
		DiscoveryProject saved = LoadProject("Home");
		Assert.True(saved.mFlyMode);
		Assert.Equal(new Vector3(3, 12, 4), saved.mPlayerPos);
		Assert.Equal(BlockTerrain.TerrainGenerationType.TG_FlatLand, saved.ChunkGenerationType);
		// mSkyTime is at least 300 because the sky keeps running after it is set.
		Assert.True(saved.mSkyTime >= 300);

		// the next start: the world comes back from its files
		StandIn.Quit();
		StandIn.Reset();
		Start();
		EnterSavedWorld("Home");
		Assert.Equal("Home", Terrain.filename);
		Assert.Equal(0, Block(0, 8, -1));
		// After the restart the dug block is still air and its neighbour is still grass.
		Assert.Equal(2, Block(1, 8, -1));
		Assert.True(game.player.flyMode);
		Assert.True(Vector3.Distance(new Vector3(3, 12, 4), PlayerPos) < 0.2f);
		Assert.True(game.sky.time >= 300);
	}

	[Fact]
	public void Job10_QuickSaveZipsTheWorldAndQuickLoadLoadsItAgain()
	{
		EnterNewWorld("Quick");
		// F1 opens the editor, and F5 makes a quick save there.
		Run("key F1", "frames 2");
		Assert.True(Active("InGameEditor"));
		Run("key F5");
		// Each save makes one zip under QUICKSAVE, named QS_*_ followed by the world name, which
		// holds the world's .dcda and .dcdi.
		string[] saves = Directory.GetFiles(Path.Combine(WorldData, "QUICKSAVE"), "QS_*_Quick.zip");
		Assert.Single(saves);
		using (ZipArchive zip = ZipFile.OpenRead(saves[0]))
			Assert.Equal(new[] { "Quick.dcda", "Quick.dcdi" }, zip.Entries.Select(e => e.FullName).OrderBy(n => n));
		Vector3 saved = LoadProject("Quick").mPlayerPos;

		Chunk before = Terrain.GetChunkByPos(Vector3.zero);
		Run("set Player Transform position 5,30,5", "key F12");
		// F12 puts the player back at the quick-saved position and rebuilds the chunks, so the
		// chunk object at the origin is a new one.
		Assert.Equal(saved, PlayerPos);
		Assert.NotSame(before, Terrain.GetChunkByPos(Vector3.zero));
		Assert.Equal(2, Block(0, 8, 0));

		// without the game's callback F12 reads the level file "Quick" of the working folder: none there, the world stays
		Find<InGameEditor>("InGameEditor").loadProjectCallBack = null;
		before = Terrain.GetChunkByPos(Vector3.zero);
		Run("key F12");
		// The same chunk object and the FileStream remain.
		Assert.Same(before, Terrain.GetChunkByPos(Vector3.zero));
		Assert.IsType<FileStream>(Terrain.worldDataStream);
	}

	[Fact]
	public void Job11_EditorDrawsLinesAndWallsWithTheFreeCamera()
	{
		EnterNewWorld("Editor");
		Run("key F1", "frames 40");
		Assert.True(Active("InGameEditor"));
		Assert.False(Active("Player"));
		Assert.False(Active("Menu"));
		// The editor camera starts at height 32, with the player and the menu hidden.
		Assert.Equal(32f, Camera.main.transform.position.y, 0);

		// After Keypad2, a drag from screen x 540 to 740 must leave more than three blocks of
		// material 3 at y 9 and the same count at y 10.
		Run("key Keypad2", "mouse 540 360", "frames 1", "button 0 down", "frames 1", "mouse 740 360", "frames 1", "button 0 up", "frames 3");
		int line = 0, wall = 0;
		for (int x = -30; x <= 30; x++)
			for (int z = -10; z <= 40; z++)
			{
				if (Block(x, 9, z) == 3) line++;
				if (Block(x, 10, z) == 3) wall++;
			}
		Assert.True(line > 3, "line of " + line);
		Assert.Equal(line, wall);

		// a selected block type that is no mesh block still gets its drag preview
		Terrain.materials.blockTypes[300] = new GameObject("Plain").AddComponent<BlockBase>();
		Run("set InGameEditor InGameEditor material 300", "button 0 down", "frames 1", "mouse 540 360", "frames 1");
		Assert.NotEmpty(Member<List<GameObject>>(Find<InGameEditor>("InGameEditor"), "showObjects"));
		// The material is set back to 3 before the button is released.
		Run("set InGameEditor InGameEditor material 3", "button 0 up", "frames 1");

		Vector3 camera = Camera.main.transform.position;
		// Holding D for ten frames moves the free camera more than one unit along +x; F2 then
		// returns to the player.
		Run("hold D", "frames 10", "release D");
		Assert.True(Camera.main.transform.position.x > camera.x + 1);
		Run("key F2", "frames 1");
		Assert.True(Active("Player"));
		Assert.False(Active("InGameEditor"));
	}

	[Fact]
	public void Job11_EditorPipetteMaterialScreenSurfaceFillShiftRemoveAndConfigScreen()
	{
		EnterNewWorld("Tools");
		// A 32 × 16 PNG is written into Data, and the working folder is set to Data so that
		// "./rock.png" resolves there; the finally block puts the folder back.
		File.WriteAllBytes(Path.Combine(Data, "rock.png"), new Texture2D(32, 16).EncodeToPNG());
		string cwd = Directory.GetCurrentDirectory();
		Directory.SetCurrentDirectory(Data);
		try
		{
			InGameEditor editor = Find<InGameEditor>("InGameEditor");
			// Space over the ground picks that block's material, grass 2.
			Run("key F1", "frames 40", "mouse 400 360", "hold Space", "frames 1", "release Space", "frames 1");
			Assert.Equal(2, Member<int>(editor, "material"));
			// M opens the material screen; clicking the icon picks material 1 and closes the
			// screen.
			Run("key M", "gui IconTexture", "frames 2");
			Assert.Equal(1, Member<int>(editor, "material"));
			Assert.False(Member<bool>(editor, "showMaterialScreen"));

			// F with R: the grass surface under the cursor is filled with stone, the air above stays
			Run("hold F", "hold R", "button 0 down", "frames 1", "button 0 up", "frames 3", "release F", "release R", "frames 1");
			int surface = 0, above = 0;
			for (int x = -30; x <= 30; x++)
				for (int z = -10; z <= 40; z++)
				{
					if (Block(x, 8, z) == 1) surface++;
					if (Block(x, 9, z) != 0) above++;
				}
			// More than 100 grass cells at y 8 become stone, while y 9 stays empty across the
			// whole checked area.
			Assert.True(surface > 100, "surface " + surface);
			Assert.Equal(0, above);

			// Shift: the drag works on the blocks hit, digging a line out of the surface
			Run("mouse 640 360", "hold LeftShift", "frames 1", "button 0 down", "frames 1", "mouse 740 360", "frames 1", "button 0 up", "frames 3", "release LeftShift");
			// The shift-drag digs out (0, 8, 13) and (4, 8, 13).
			Assert.Equal(0, Block(0, 8, 13));
			Assert.Equal(0, Block(4, 8, 13));

			// C: the level name field and a PNG as the block texture set
			Run("key C", "guitext Tools Renamed", "gui ./rock.png", "frames 2", "key C");
			Assert.Equal("Renamed", Terrain.filename);
			// The icon texture takes the PNG's width of 32, and F5 writes the texture path into
			// the project.
			Assert.Equal(32, Materials.Instance.materialIconTexture.width);
			Run("key F5");
			Assert.Equal("./rock.png", LoadProject("Tools").textureSet);
		}
		finally
		{
			Directory.SetCurrentDirectory(cwd);
		}
	}

	[Fact]
	public void Job12_AnimalsRollWanderAreSavedAndRestoredAndCanBeSpawned()
	{
		EnterNewWorld("Zoo", 3, "Terrain_Extended");
		EntityManager entities = game.activeEntityManager;
		// An extended world starts in EM_Animals mode with entities already present.
		Assert.Equal(EntityManager.EnvironmentBehaviorMode.EM_Animals, entities.EnvironmentMode);
		Assert.NotEmpty(entities.Entities);
		Dictionary<BaseEntity, Vector3> before = entities.Entities.ToDictionary(e => e, e => e.transform.position);
		Run("frames 120");
		// After 120 frames at least one animal has moved more than half a unit and at least one
		// holds a path.
		Assert.Contains(before.Keys, e => Vector3.Distance(before[e], e.transform.position) > 0.5f);
		Assert.Contains(before.Keys, e => Member<List<BlockEngine.AI.PathNode>>(e, "mPath") != null);
		Settle();
		int count = entities.Entities.Count;

		LookDown(70);
		// Holding U while pressing place adds one entity, a Sheep, at the end of the list.
		Run("hold U");
		Press("LeftBumper");
		Run("release U");
		Assert.Equal(count + 1, entities.Entities.Count);
		Assert.IsType<Sheep>(entities.Entities.Last());

		// an animal off the loaded land is written with its chunk but not brought back
		Run("set EntityManager EntityManager Entities[0].transform.position 5000,20,5000");
		var saved = entities.Entities.Select(e => new { Kind = e.GetType(), Pos = e.transform.position }).ToArray();
		BaseEntity[] animals = entities.Entities.ToArray();
		Click("HUDBackButton");
		Run("frames 2");
		// Leaving the world destroys every animal object; the check relies on Unity's null
		// comparison, which is true for destroyed objects.
		Assert.All(animals, e => Assert.True(e == null));
		// every animal is written in its chunk's metadata
		ValuesDictionary project = new ValuesDictionary();
		project.Load(XElement.Load(Path.Combine(WorldData, "Zoo.dcdi")));
		// Each chunk entry in ChunkMetaData holds an Entities string of records separated by ';'.
		// Empty parts are dropped, so a chunk with no animals counts zero.
		int written = project.GetValue<ValuesDictionary>("ChunkMetaData").Items
			.Sum(c => ((ValuesDictionary)c.Value).GetValue("Entities", "").Split(';', StringSplitOptions.RemoveEmptyEntries).Length);
		Assert.Equal(saved.Length, written);

		// the chunks loaded again bring back their animals where they were, the spawned sheep among them
		EnterSavedWorld("Zoo");
		Assert.NotEmpty(entities.Entities);
		// Every animal brought back matches a saved kind and position to within 0.3. The number of
		// BaseEntity objects in the scene must equal the list, so no animal is made twice.
		Assert.All(entities.Entities, e => Assert.Contains(saved, s => s.Kind == e.GetType() && Vector3.Distance(s.Pos, e.transform.position) < 0.3f));
		Assert.Contains(entities.Entities, e => e is Sheep);
		Assert.Equal(entities.Entities.Count, UnityEngine.Object.FindObjectsOfType<BaseEntity>().Length);
	}

	[Fact]
	public void Job13_MusicFollowsTheSkyHourPausesResumesStopsAndPlaysAtOnce()
	{
		EnterNewWorld("Songs");
		Discovery.MusicManager music = game.musicManager;
		// sky time is minutes after noon: -420 is 5 o'clock (jenniestheme), 600 is 22 o'clock (nighttheme)
		Run("set Sky Sky time -420", "frames 1");
		Assert.True(AudioController.IsPlaying("jenniestheme"));
		Run("set Sky Sky time 600", "frames 1");
		Assert.True(AudioController.IsPlaying("nighttheme"));
		Assert.False(AudioController.IsPlaying("jenniestheme"));
		// 15:30 lies after the three hours of the 12 o'clock song: silence, the song goes on
		Run("set Sky Sky time 210", "frames 1");
		// mLastSongID is -1 while no playlist song covers the hour.
		Assert.Equal(-1, music.mLastSongID);

		Run("call MusicManager MusicManager Pause");
		Assert.True(AudioController.IsMusicPaused());
		Run("call MusicManager MusicManager Resume");
		Assert.False(AudioController.IsMusicPaused());
		Run("call MusicManager MusicManager Stop", "frames 1");
		Assert.False(AudioController.IsPlaying("nighttheme"));
		// Stop also turns the playlist off. PlayMusicInstantly then plays a named song, and
		// StartPlaying turns the playlist back on, so the 5 o'clock song follows.
		Assert.False(music.mUsePlaylist);
		Run("call MusicManager MusicManager PlayMusicInstantly maintheme1");
		Assert.True(AudioController.IsPlaying("maintheme1"));
		Run("call MusicManager MusicManager StartPlaying", "set Sky Sky time -420", "frames 1");
		Assert.True(AudioController.IsPlaying("jenniestheme"));
	}
}
