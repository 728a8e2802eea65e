/*
 * Drives the menu flows end to end. Each test clicks named buttons and sets widget values, then
 * asserts on labels, active panels, world files under WorldData and live game objects. Settings
 * builds a settings.txt in the ValuesDictionary XML shape, so a test can start with known slider
 * values. The tests cover the start screen, paging the world list, creating, editing, renaming and
 * deleting worlds, and the settings that are written at quit and read at the next start.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>Jobs 1-6 of shared/JOBS.md: the start, the world list, new/edit/delete world, settings.</summary>
public class MenuJobsTests : GameTest
{
	static string Settings(float bloom, float music, float sound, float sensitivity)
	{
		// Each entry is a Value element of type System.Single. The number is formatted with the
		// invariant culture, so 0.25 stays "0.25" whatever the machine's locale.
		string value(string name, float v) => "<Value Name=\"" + name + "\" Type=\"System.Single\" Value=\"" + v.ToString(System.Globalization.CultureInfo.InvariantCulture) + "\" />";
		return "<Root>" + value("bloom", bloom) + value("musicvol", music) + value("soundvol", sound) + value("sensitivity", sensitivity) + "</Root>";
	}

	[Fact]
	public void Job1_StartShowsMainMenuOverLitBackgroundWorldAndAppliesSettings()
	{
		// The file is written before Start so that its values are read at startup: bloom 1, music
		// 0.25, sounds 0.5, sensitivity 1.
		File.WriteAllText(Path.Combine(Data, "settings.txt"), Settings(1, 0.25f, 0.5f, 1));
		Start(12);

		Assert.True(Active("MainMenu"));
		Assert.False(Active("WorldMenu"));
		// The background world behind the menu uses seed 0, the extended generator and a data
		// stream held in a MemoryStream, not in a file.
		Assert.Equal(0, Terrain.seed);
		Assert.Equal(BlockTerrain.TerrainGenerationType.TG_Extended, Terrain.mChunkGenerationType);
		Assert.IsType<MemoryStream>(Terrain.worldDataStream);
		// Lighted or any later state passes, and the chunk must also have a non-empty mesh, so the
		// camera looks at built terrain.
		Chunk underCamera = Terrain.GetChunkByPos(Camera.main.transform.position);
		Assert.True(underCamera.CurrentChunkState >= Chunk.ChunkState.Lighted);
		Assert.NotEmpty(underCamera.GetComponent<MeshFilter>().sharedMesh.vertices);
		Assert.True(Camera.main.GetComponent<Animator>().enabled);
		Assert.True(AudioController.IsPlaying("maintheme1"));
		// settings.txt: bloom 1 = step 3 (intensity 0.6 + 3 * 0.3), volumes per category, sensitivity 1 -> 4
		BloomComponent bloom = Camera.main.GetComponent<BloomComponent>();
		Assert.True(bloom.enabled);
		Assert.Equal(1.5f, bloom.bloomIntensity, 3);
		Assert.Equal(0.25f, AudioController.Instance._GetCategory("Music").Volume);
		Assert.Equal(0.5f, AudioController.Instance._GetCategory("Sounds").Volume);
		// Sensitivity 1 gives 4 here and 0.5 gives 2.5 in the slider test, which fits 1 + 3 ×
		// slider value.
		Assert.Equal(4f, game.player.MOUSE_SENSITIVITY);
	}

	[Fact]
	public void Job2_WorldListFillsSlotsByNamePagesAndSelects()
	{
		Start();
		Click("PlayButton");
		// Seven names go into six slots per page: after the sixth name, Fox, the list is still one
		// page, and Gnu makes a second page.
		string[] names = { "Ant", "Bee", "Cat", "Dog", "Eel", "Fox", "Gnu" };
		foreach (string name in names)
		{
			Click("NewWorldButton");
			// The name is set and Apply is called, then the back button returns to the world list
			// for the next NewWorldButton click.
			Run("set NameInput UIInput value " + name, "call WorldDetails WorldDetails Apply");
			Click("WorldDetailsBackButton");
			if (name == "Fox")
				Assert.Equal("Page 1 / 1", Find<UILabel>("PageInfo").text);
		}
		Assert.True(Active("WorldMenu"));
		Assert.Equal("Page 1 / 2", Find<UILabel>("PageInfo").text);
		// Page one is checked only for membership; the one name left over must then be the single
		// entry on page two.
		string[] page1 = Enumerable.Range(0, 6).Select(i => Find<UILabel>("Slot" + i + "Label").text).ToArray();
		Assert.All(page1, n => Assert.Contains(n, names));
		// Load stays disabled until a slot is selected.
		Assert.False(Find<UIButton>("LoadButton").isEnabled);

		Click("RightButton");
		Assert.Equal("Page 2 / 2", Find<UILabel>("PageInfo").text);
		string last = Find<UILabel>("Slot0Label").text;
		Assert.Equal(names.Except(page1).Single(), last);
		// Page two holds one world, so its second slot is disabled, and RightButton on the last
		// page leaves the label at 2 / 2.
		Assert.False(Find<UIButton>("Slot1").isEnabled);
		Click("RightButton");
		Assert.Equal("Page 2 / 2", Find<UILabel>("PageInfo").text);

		// Selecting a slot fills LevelName and enables Load and Delete.
		Click("Slot0");
		Assert.Equal(last, Find<UILabel>("LevelName").text);
		Assert.True(Find<UIButton>("LoadButton").isEnabled);
		Assert.True(Find<UIButton>("DeleteButton").isEnabled);
		Click("LeftButton");
		Assert.Equal("Page 1 / 2", Find<UILabel>("PageInfo").text);
	}

	[Fact]
	public void Job3_NewWorldOffersFreeNameSeedGeneratorAndFlatMaterialsThenStarts()
	{
		Start();
		Click("PlayButton");
		Click("NewWorldButton");
		// The name input is pre-filled with a name that has no .dcdi yet, and the seed input holds
		// an integer.
		string name = Find<UIInput>("NameInput").value;
		Assert.False(string.IsNullOrEmpty(name));
		Assert.False(File.Exists(Path.Combine(WorldData, name + ".dcdi")));
		Assert.True(int.TryParse(Find<UIInput>("SeedInput").value, out int _));
		Assert.Equal("Terrain_Extended", Find<UILabel>("GenerationToggleLabel").text);
		// With the extended generator the material buttons are disabled; switching to flat land
		// enables them and disables BehaviourToggle.
		Assert.False(Find<UIButton>("Material0").isEnabled);

		Click("GenerationToggle");
		Assert.Equal("Terrain_Flat", Find<UILabel>("GenerationToggleLabel").text);
		Assert.True(Find<UIButton>("Material1").isEnabled);
		Assert.False(Find<UIButton>("BehaviourToggle").isEnabled);
		// Material1 opens MaterialSelection; picking Material_12 returns to WorldDetails with
		// block 12 on that button.
		Click("Material1");
		Assert.True(Active("MaterialSelection"));
		Click("Material_12");
		Assert.True(Active("WorldDetails"));
		Assert.Equal(12, Find<MaterialButton>("Material1").blockID);

		Run("set SeedInput UIInput value 77", "set Game Game forceCompletion true");
		Click("StartButton");
		DiscoveryProject saved = LoadProject(name);
		Assert.Equal(BlockTerrain.TerrainGenerationType.TG_FlatLand, saved.ChunkGenerationType);
		// Only the middle material was changed to 12; the other two stay 2 and 4.
		Assert.Equal(new[] { 2, 12, 4 }, saved.generatorMaterials);
		Assert.Equal(77, saved.mPerlinSeed);
		Assert.True(Active("HUD"));
		Assert.Equal(name, Terrain.filename);
		// In a flat world the middle material forms the layer at y 7 (the terrain tests show y 0–6
		// bottom, y 7 middle, y 8 top), so block (3, 7, 3) is 12.
		Assert.Equal(12, Block(3, 7, 3));
	}

	[Fact]
	public void Job4_EditWorldShowsSettingsAndApplyRenamesItsFiles()
	{
		// Going back to the menu writes Alpha.dcda; two frames pass before the file is checked.
		EnterNewWorld("Alpha", 42);
		Click("HUDBackButton");
		Run("frames 2");
		Assert.True(File.Exists(Path.Combine(WorldData, "Alpha.dcda")));

		Click("PlayButton");
		// LoadButton on a selected world opens WorldDetails, filled from its saved project: the
		// name, seed 42 and the flat generator.
		Click(SlotOf("Alpha"));
		Click("LoadButton");
		Assert.True(Active("WorldDetails"));
		Assert.Equal("Alpha", Find<UIInput>("NameInput").value);
		Assert.Equal("42", Find<UIInput>("SeedInput").value);
		Assert.Equal("Terrain_Flat", Find<UILabel>("GenerationToggleLabel").text);
		Run("set NameInput UIInput value Beta");
		Click("ApplyButton");

		// Apply with a new name moves both files and rewrites mWorldName inside the project, and
		// the seed is kept.
		Assert.False(File.Exists(Path.Combine(WorldData, "Alpha.dcdi")));
		Assert.False(File.Exists(Path.Combine(WorldData, "Alpha.dcda")));
		Assert.True(File.Exists(Path.Combine(WorldData, "Beta.dcda")));
		DiscoveryProject renamed = LoadProject("Beta");
		Assert.Equal("Beta", renamed.mWorldName);
		Assert.Equal(42, renamed.mPerlinSeed);

		// the data file cannot be moved (a Gamma.dcda is in the way): nothing is renamed
		File.WriteAllText(Path.Combine(WorldData, "Gamma.dcda"), "");
		Run("set NameInput UIInput value Gamma");
		Commands.Run("call ApplyButton UIButton OnClick");
		// Both Beta files survive and no Gamma.dcdi appears, so the project file is not moved
		// ahead of a data file that cannot follow.
		Assert.True(File.Exists(Path.Combine(WorldData, "Beta.dcdi")));
		Assert.True(File.Exists(Path.Combine(WorldData, "Beta.dcda")));
		Assert.False(File.Exists(Path.Combine(WorldData, "Gamma.dcdi")));
	}

	[Fact]
	public void Job5_DeleteWorldAfterOkRemovesItsFilesAndRebuildsList()
	{
		EnterNewWorld("Doomed");
		Guid guid = game.activeProject.mCurrentGUID;
		Click("HUDBackButton");
		Run("frames 2");
		// A world has three files: its .dcdi project, its .dcda data and a PNG named after the
		// project GUID.
		string[] files = { "Doomed.dcdi", "Doomed.dcda", guid + ".png" };
		Assert.All(files, f => Assert.True(File.Exists(Path.Combine(WorldData, f)), f));

		Click("PlayButton");
		Click(SlotOf("Doomed"));
		Click("DeleteButton");
		// Cancel closes the confirmation without touching any file.
		Click("CancelButton");
		Assert.True(Active("WorldMenu"));
		Assert.All(files, f => Assert.True(File.Exists(Path.Combine(WorldData, f)), f));
		Click(SlotOf("Doomed"));
		Click("DeleteButton");
		Assert.True(Active("MessageBox"));
		// The confirmation names the world, and its files remain until OK is clicked.
		Assert.Contains("Doomed", Find<UILabel>("MsgBody").text);
		Assert.True(File.Exists(Path.Combine(WorldData, "Doomed.dcdi")));
		Click("OkButton");

		Assert.All(files, f => Assert.False(File.Exists(Path.Combine(WorldData, f)), f));
		Assert.True(Active("WorldMenu"));
		// With the only world gone, Slot0 is disabled and LevelName is cleared.
		Assert.False(Find<UIButton>("Slot0").isEnabled);
		Assert.Equal("", Find<UILabel>("LevelName").text);
	}

	[Fact]
	public void Job6_SettingsSlidersApplyAndAreWrittenAtQuitAndReadAtNextStart()
	{
		Start();
		Click("GraphicsButton");
		// Slider value 0 turns bloom off. 0.34 snaps to step 1 of 0..3, which gives 0.6 + 1 × 0.3
		// = 0.9.
		Run("set BloomSlider UISlider value 0");
		Assert.False(Camera.main.GetComponent<BloomComponent>().enabled);
		Run("set BloomSlider UISlider value 0.34");
		Assert.True(Camera.main.GetComponent<BloomComponent>().enabled);
		Assert.Equal(0.9f, Camera.main.GetComponent<BloomComponent>().bloomIntensity, 3);
		Click("GraphicsMenuBackButton");
		Click("AudioButton");
		Run("set MusicSlider UISlider value 0.5", "set SoundSlider UISlider value 0.25");
		Assert.Equal(0.5f, AudioController.Instance._GetCategory("Music").Volume);
		Assert.Equal(0.25f, AudioController.Instance._GetCategory("Sounds").Volume);
		Click("AudioMenuBackButton");
		Click("ControlsButton");
		Run("set SensitivitySlider UISlider value 0.5");
		Assert.Equal(2.5f, game.player.MOUSE_SENSITIVITY);

		// Quit writes settings.txt. Reset and Start then read it back, and 0.34 returns as the
		// snapped value 1/3.
		StandIn.Quit();
		Assert.Contains("sensitivity", File.ReadAllText(Path.Combine(Data, "settings.txt")));
		StandIn.Reset();
		Start();
		Assert.Equal(1f / 3f, Find<UISlider>("BloomSlider").value, 3);
		Assert.Equal(0.9f, Camera.main.GetComponent<BloomComponent>().bloomIntensity, 3);
		Assert.Equal(0.5f, AudioController.Instance._GetCategory("Music").Volume);
		Assert.Equal(0.25f, AudioController.Instance._GetCategory("Sounds").Volume);
		Assert.Equal(2.5f, game.player.MOUSE_SENSITIVITY);
	}
}
