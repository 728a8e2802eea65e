/*
 * Drives the panel that edits a world's settings. It fills the name, seed, generator toggles and
 * material buttons from a DiscoveryProject and writes them back before saving. SetProject loads an
 * existing world, and NewProject builds a fresh one under a name that no .dcdi file uses yet; one
 * of them must run before Apply, StartLevel or SyncToProject touches activeProject. Apply renames
 * the world's .dcda and .dcdi files when the name has changed, copies the controls into the
 * project and saves it. CheckGenerator enables the material buttons and the behaviour toggle only
 * for the generation type that uses them.
 */
using System;
using System.Collections.Generic;
using BlockEngine;
using Ionic.Zlib;
using UnityEngine;

public class WorldDetails : NGUIPanelLogic
{
	public UIButton applyButton;
	public UIInput levelNameInput;
	public UIInput seedInput;
	public ToggleButtonString generationToggle;
	public ToggleButtonString behaviourToggle;
	public EntityManager tempEntityManager;
	public MaterialSelection materialSelection;

	public List<MaterialButton> generatorMaterials;

	public GameObject behaviourPanel;
	/// <summary>
	/// Set by SetProject or NewProject, and null until one of them has run.
	/// </summary>
	DiscoveryProject activeProject;
	SollaRio.MarkovNameGenerator nameGen = new SollaRio.MarkovNameGenerator ( SollaRio.MarkovNameGenerator.data, 1, 2);

	void OnEnable()
	{
		// Pauses the game while the panel is open and hooks the generation toggle so that a change
		// of type reruns CheckGenerator.
		Game.instance.PauseGame (true);
		generationToggle.toggleCallback = CheckGenerator;

	}


	public void StartLevel()
	{
		// Saving first means the game opens the world under the name just entered, because
		// SyncToProject copies the input into mWorldName.
		Apply ();
		Game.instance.GotoGame ( activeProject.mWorldName );
	}


	public void Apply()
	{
		// Only SetProject enables applyButton, so a new world, which has no files yet, skips the
		// rename. The files move from the stored name to the typed one before SyncToProject
		// overwrites mWorldName.
		if (applyButton.isEnabled && activeProject.mWorldName != levelNameInput.label.text) {
			// A failed move of the .dcda file is logged and, like a failed .dcdi move, throws out of
			// Apply, so the .dcdi is not moved and the project is not saved.
			try{
				SollaRio.ApplicationStorage.MoveFile ( SollaRio.ApplicationStorage.WorldDataPath + activeProject.mWorldName + ".dcda", SollaRio.ApplicationStorage.WorldDataPath + levelNameInput.label.text + ".dcda");
			}
			catch(System.Exception ex){
				Debug.Log ( ex.Message);
				throw;
			}
			SollaRio.ApplicationStorage.MoveFile ( SollaRio.ApplicationStorage.WorldDataPath + activeProject.mWorldName + ".dcdi", SollaRio.ApplicationStorage.WorldDataPath + levelNameInput.label.text + ".dcdi");
		}

		SyncToProject ();
		// mWorldName already holds the new name here, because SyncToProject has just replaced it.
		activeProject.Save ( activeProject.mWorldName );
	}

	public void CheckGenerator()
	{
		// Compares the toggle's label text: material buttons work only for flat terrain and the
		// behaviour toggle only for extended terrain, and any other label disables both.
		bool GeneratorActive = generationToggle.label.text == "Terrain_Flat";
		bool GeneratorBehaviour = generationToggle.label.text == "Terrain_Extended";
		foreach (MaterialButton button in generatorMaterials) {
			button.GetComponent<UIButton> ().isEnabled = GeneratorActive;
		}
		behaviourToggle.GetComponent<UIButton> ().isEnabled = GeneratorBehaviour;
	}

	public void CheckName()
	{
		Debug.Log ( levelNameInput.value);
		// If the typed name matches an existing .dcdi file, a conflict box appears and the input
		// goes back to its defaultText. SetProject and NewProject set that default to the loaded
		// or generated name.
		if (SollaRio.ApplicationStorage.ExistsFile(SollaRio.ApplicationStorage.WorldDataPath + levelNameInput.value + ".dcdi"))
		{
			MessageBox msgBox = Game.instance.menu.msgBox;
			msgBox.OkOnlyMode = true;
			msgBox.caption.text = Localization.Get ("NameConflict");
			msgBox.msgBody.text = string.Format ( Localization.Get("WorldNameExists"), levelNameInput.value);
			// Rerunning OnEnable pauses the game again and rewires the toggle callback before the
			// panel returns from the message box.
			msgBox.okCallback = delegate() {
				OnEnable();
				Game.instance.menu.GoBack ();
			};
			Game.instance.menu.ShowPanel (msgBox.gameObject.GetComponent<UIPanel>());
			levelNameInput.value = levelNameInput.defaultText;
		}
	}

	void SyncToProject()
	{
		// terrain generation
		activeProject.mWorldName = levelNameInput.label.text;
		// The toggle index is cast straight to the enum, so the toggle entries must stay in the
		// enum's order.
		activeProject.ChunkGenerationType = (BlockTerrain.TerrainGenerationType)generationToggle.currentIndex;
		// The behaviour mode comes from its toggle only for extended terrain; every other type
		// stores EM_Static.
		if (activeProject.ChunkGenerationType == BlockTerrain.TerrainGenerationType.TG_Extended) {
			activeProject.EnvironmentMode = (EntityManager.EnvironmentBehaviorMode)behaviourToggle.currentIndex;
		} else {
			activeProject.EnvironmentMode = EntityManager.EnvironmentBehaviorMode.EM_Static;
		}

		// create seed

		int seed = 0;
		// TryParse sets seed to 0 when the text is not a valid int, e.g. "abc", or a number above
		// int.MaxValue.
		int.TryParse( seedInput.label.text, out seed);
		activeProject.mPerlinSeed =  seed;

		// flat terrain materials
		for (int j = 0; j < generatorMaterials.Count; j++) {
			// Copies by position, so the project's material array needs at least as many entries
			// as generatorMaterials.
			activeProject.generatorMaterials [j] = generatorMaterials [j].blockID;
		}
	}
	internal bool SetProject (string projectName)
	{
		// Marks the project as one that already exists on disk, which lets Apply rename its files.
		applyButton.isEnabled = true;
		activeProject = new DiscoveryProject ();
		activeProject.entityManager = tempEntityManager;
		// On a failed load the method shows an error box and returns false, and LoadWorld then
		// stays on the world list.
		if ( activeProject.Load ( projectName) == false)
		{
			MessageBox msgBox = Game.instance.menu.msgBox;
			msgBox.OkOnlyMode = true;
			msgBox.caption.text = Localization.Get ( "CorruptWorld");
			msgBox.msgBody.text = string.Format ( Localization.Get("CorruptWorldBody"));
			msgBox.okCallback = delegate() {
				Game.instance.menu.GoBack ();
			};
			Game.instance.menu.ShowPanel (msgBox.gameObject.GetComponent<UIPanel>());
			return false;
		}
		levelNameInput.value = activeProject.mWorldName;
		// CheckName falls back to this text after a name conflict.
		levelNameInput.defaultText = activeProject.mWorldName;
		
		string seedString = activeProject.mPerlinSeed.ToString ();
		
		seedInput.value = seedString;
		seedInput.defaultText = seedString ;
		generationToggle.SetIndex ( (int)activeProject.ChunkGenerationType);
		behaviourToggle.SetIndex ( (int)activeProject.EnvironmentMode);
		for (int j = 0; j < generatorMaterials.Count; j++) {
			generatorMaterials [j].SetMaterial (activeProject.generatorMaterials [j]);
		}
		// Runs last so that the button states match the loaded generation type.
		CheckGenerator ();
		return true;
	}

	internal void NewProject ()
	{
		// A new world has no files on disk, so Apply must not try to move any.
		applyButton.isEnabled = false;
		activeProject = new DiscoveryProject ();
		activeProject.InitDefaultGeneratorMaterials ();

		activeProject.entityManager = tempEntityManager;
		activeProject.mCurrentGUID = Guid.NewGuid ();

		string projectName = nameGen.NextName;
		
		// Keeps drawing names until one has no matching .dcdi file.
		while ( SollaRio.ApplicationStorage.ExistsFile (SollaRio.ApplicationStorage.WorldDataPath + projectName + ".dcdi")) {
			projectName = nameGen.NextName;
		}

		levelNameInput.value = projectName;
		levelNameInput.defaultText = projectName;

		// The int overload of Random.Range excludes its upper bound, so seeds lie in the range 0
		// to int.MaxValue - 1.
		string seedString = UnityEngine.Random.Range(0,int.MaxValue).ToString();

		seedInput.value =seedString ;
		seedInput.defaultText = seedString ;

		generationToggle.SetIndex(1);
		behaviourToggle.SetIndex( 1);

		generatorMaterials [0].SetMaterial ( 2);
		generatorMaterials [1].SetMaterial ( 3);
		generatorMaterials [2].SetMaterial ( 4);
		// Copies the defaults just placed in the controls into the project, so the project matches
		// the panel before the first Apply.
		SyncToProject ();
		CheckGenerator ();
	}

	public void ShowMaterialSelection ()
	{
		// Captures the clicked button so that the callback, which runs later, updates that same
		// button.
		MaterialButton matButTarget = UIButton.current.gameObject.GetComponent<MaterialButton>();
		Debug.Log ( "ShowMaterialSelection" + matButTarget.name);
		materialSelection.ClickHandler = delegate()
		{
			MaterialButton newMaterial = materialSelection.currentMatBut;
			matButTarget.SetMaterial ( newMaterial.blockID);
			Debug.Log (matButTarget.name);
			materialSelection.Close();

			// Returns UI focus to the edited material button, then records Action1 as not pressed
			// at the tick after its last update.
			UICamera.selectedObject = matButTarget.gameObject;
			InControl.InputDevice activeDevice = InControl.InputManager.ActiveDevice;
			activeDevice.Action1.UpdateWithState(false, 1 + activeDevice.Action1.UpdateTick, 0.001f);	
		};
		
		Game.instance.menu.ShowPanel (materialSelection.GetComponent<UIPanel>());
		// Highlights the button's current material in the selection panel that has just opened.
		materialSelection.SelectMaterial ( matButTarget.blockID);
	}
}
