/*
 * Checks the menus' refusals and fallbacks. A name already used by a saved world is refused on
 * submit: a NameConflict box appears that offers only OK, and the generated default name is put
 * back. A .dcdi that holds truncated XML is still listed by its file name, but loading it shows
 * CorruptWorld and leaves the file in place, and entering it directly returns to the main menu.
 * Without settings.txt, or without one of its keys, the sliders fall back to the scene values or
 * to a middle step.
 */
using System.IO;
using UnityEngine;
using Xunit;

/// <summary>The menus' error paths and defaults: name conflict, corrupt world file, missing settings.</summary>
public class MenuRulesTests : GameTest
{
	[Fact]
	public void CheckNameRefusesTakenNameWithMessageBoxAndRestoresDefault()
	{
		Start();
		Click("PlayButton");
		Click("NewWorldButton");
		Run("set NameInput UIInput value Taken", "call WorldDetails WorldDetails Apply");
		Click("WorldDetailsBackButton");
		Click("NewWorldButton");
		// Once Taken is saved, the next generated name must avoid it.
		string generated = Find<UIInput>("NameInput").value;
		Assert.NotEqual("Taken", generated);

		// Submitting a free name keeps it in the input and keeps the details panel open.
		Run("set NameInput UIInput value Free", "call NameInput UIInput Submit");
		Assert.True(Active("WorldDetails"));
		Assert.Equal("Free", Find<UIInput>("NameInput").value);

		Run("set NameInput UIInput value Taken", "call NameInput UIInput Submit");
		Assert.True(Active("MessageBox"));
		Assert.Equal("NameConflict", Find<UILabel>("Caption").text);
		// The conflict box has no Cancel button, and the input is reset to the generated name
		// instead of keeping Taken.
		Assert.False(Active("CancelButton"));
		Assert.Equal(generated, Find<UIInput>("NameInput").value);
		Click("OkButton");
		Assert.True(Active("WorldDetails"));
	}

	[Fact]
	public void CorruptWorldFileShowsMessageStaysListedAndOpensNoDetails()
	{
		Directory.CreateDirectory(WorldData);
		// The file breaks off inside an attribute, so it cannot be parsed as XML.
		File.WriteAllText(Path.Combine(WorldData, "Broken.dcdi"), "<Root><Value Name=");
		Start();
		Click("PlayButton");
		Click(SlotOf("Broken"));
		// The world list shows the world under its file name before any load is tried.
		Assert.Equal("Broken", Find<UILabel>("LevelName").text);
		Click("LoadButton");

		Assert.True(Active("MessageBox"));
		Assert.Equal("CorruptWorld", Find<UILabel>("Caption").text);
		Assert.False(Active("WorldDetails"));
		Click("OkButton");
		Assert.True(Active("WorldMenu"));
		Assert.True(File.Exists(Path.Combine(WorldData, "Broken.dcdi")));
		// A failed load leaves the world listed in the same slot.
		Assert.Equal("Slot0", SlotOf("Broken"));

		// entered anyway (as a start straight into the world does): back to the main menu, not into play
		Run("call Game Game GotoGame Broken");
		Assert.True(Active("MainMenu"));
		Assert.False(Active("HUD"));
		Assert.NotNull(Terrain.worldDataStream);
	}

	[Fact]
	public void MissingSettingsFileKeepsTheSceneValuesAndAppliesThem()
	{
		Start();
		// With no file, the slider keeps the scene's 2/3, which is step 2 of 0..3, so bloom
		// intensity is 0.6 + 2 × 0.3 = 1.2; the volumes and the sensitivity stay at 1.
		Assert.Equal(2f / 3f, Find<UISlider>("BloomSlider").value, 3);
		Assert.True(Camera.main.GetComponent<BloomComponent>().enabled);
		Assert.Equal(1.2f, Camera.main.GetComponent<BloomComponent>().bloomIntensity, 3);
		Assert.Equal(1f, AudioController.Instance._GetCategory("Music").Volume);
		Assert.Equal(1f, AudioController.Instance._GetCategory("Sounds").Volume);
		Assert.Equal(1f, game.player.MOUSE_SENSITIVITY);
	}

	[Fact]
	public void SettingsKeyMissingFromFileTakesTheMiddleStep()
	{
		File.WriteAllText(Path.Combine(Data, "settings.txt"), "<Root><Value Name=\"musicvol\" Type=\"System.Single\" Value=\"0.75\" /></Root>");
		Start();
		// bloom: 4 steps -> round(2) / 4 = 0.5, snapped by the slider to step 2 of 0..3 -> intensity 1.2
		Assert.Equal(2f / 3f, Find<UISlider>("BloomSlider").value, 3);
		Assert.Equal(1.2f, Camera.main.GetComponent<BloomComponent>().bloomIntensity, 3);
		// 5 steps: round(2.5) / 5 = 0.4, snapped by the slider to the middle step, 0.5
		Assert.Equal(0.75f, AudioController.Instance._GetCategory("Music").Volume);
		Assert.Equal(0.5f, AudioController.Instance._GetCategory("Sounds").Volume);
		// The missing sensitivity also takes the middle step, 0.5, which gives 2.5.
		Assert.Equal(2.5f, game.player.MOUSE_SENSITIVITY);
	}
}
