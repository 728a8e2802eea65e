/*
 * Loads every world file as a DiscoveryProject and spreads them across a fixed row of slot
 * buttons, one page at a time. OnEnable rebuilds the list and clears the selection, and
 * RefreshList maps each slot to a project index for the current page. LoadWorld and DeleteWorld
 * act on the name held in levelName, and NewWorld and LoadWorld hand control to the WorldDetails
 * panel.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;

public class WorldMenu : NGUIPanelLogic
{
	public UILabel pageInfo;
	public UILabel levelName;
	public UIButton loadButton;
	public UIButton deleteButton;
	public UITexture previewTexture;
	public List<UIButton> slotList;
	public WorldDetails worldDetails;
	/// <summary>
	/// Holds one label per slot, in slotList order; RefreshList relies on the two lists sharing
	/// indices.
	/// </summary>
	List<UILabel> slotListLabels;
	internal List<DiscoveryProject> projectList;
	List<string> worlds;
	int currentPageIndex;
	int maximumPageIndex;
	int selectedProjectIndex = -1;

	void Awake()
	{
		slotListLabels = new List<UILabel> ();
		foreach (UIButton slot in slotList) {
			UILabel label = slot.gameObject.GetComponentInChildren<UILabel>();
			slotListLabels.Add ( label);
		}
	}
	void Update()
	{
	}
	
	void OnEnable()
	{
		previewTexture.mainTexture = null;
		worlds = new List<string> (Game.instance.GetWorldFiles ());
		projectList = new List<DiscoveryProject> ();

		for (int i = 0; i < worlds.Count; i++) {

			string projectName = Path.GetFileNameWithoutExtension( worlds[i]);
	
			DiscoveryProject project = new DiscoveryProject ();
			project.Load(projectName);
			// These projects only supply names to the list, so none keeps an entity manager.
			project.entityManager = null;

			projectList.Add(project);
		}

		// The slot count is the page size: 11 worlds on 5 slots give (11 - 1) / 5 = 2, so pages 0
		// to 2 exist. With no worlds the result is 0.
		maximumPageIndex = Mathf.Max (0, worlds.Count - 1) / slotListLabels.Count;
		// Keeps the current page in range after deletions have shrunk the list.
		currentPageIndex = Mathf.Min (currentPageIndex, maximumPageIndex);
		
		loadButton.isEnabled = false;
		deleteButton.isEnabled = false;
		selectedProjectIndex = -1;
		levelName.text = string.Empty;
		
		RefreshList ();

		Game.instance.PauseGame (true);
	}


	
	void RefreshList()
	{
		int count = slotListLabels.Count;
		
		for (int i = 0; i < count; i++) {
			// For example, page 2 with 5 slots puts project 13 in slot 3.
			int projectIndex = i + (currentPageIndex * count);
			
			if (projectIndex < projectList.Count) {
				string worldName = projectList[projectIndex].mWorldName;
				
				slotList [i].isEnabled = true;
				slotListLabels [i].text = worldName;
	
				LevelButton slotButton = slotList[i].GetComponent<LevelButton>();
				slotButton.projectIndex = projectIndex;
				slotButton.fileName = worlds[ projectIndex];

			}
			else {
				slotList [i].isEnabled = false;
				slotListLabels [i].text = string.Empty;
			}
		}
		// Page numbers are shown one-based, although they are stored zero-based.
		pageInfo.text = string.Format ( "{0} {1:d} / {2:d}", Localization.Get ( "Page"), currentPageIndex + 1, maximumPageIndex + 1);
	}
	
	public void GoLeft()
	{
		if (this.currentPageIndex > 0) {
			this.currentPageIndex--;
		}
		RefreshList ();
	}
	
	public void GoRight()
	{
		this.currentPageIndex = Mathf.Clamp (this.currentPageIndex + 1, 0, this.maximumPageIndex);
		RefreshList ();
	}
	
	public void LoadWorld()
	{
		// SetProject shows its own error box when a load fails, so the panel changes only on
		// success.
		if (worldDetails.SetProject ( levelName.text)) {
			Game.instance.menu.ShowPanel ( "WorldDetails");
		}
	}

	public void NewWorld()
	{
		worldDetails.NewProject();
		Game.instance.menu.ShowPanel ( "WorldDetails");
	}

	public void DeleteWorld()
	{
		MessageBox msgBox = Game.instance.menu.msgBox;
		string projectName = levelName.text;

		DiscoveryProject project = new DiscoveryProject ();
		// The project is loaded only to read its GUID, which names the preview image deleted along
		// with the world.
		project.Load ( projectName);

		msgBox.OkOnlyMode = false;
		msgBox.caption.text = Localization.Get ( "DeleteWorld");
		msgBox.msgBody.text = string.Format ( Localization.Get ( "ReallyDelete") +" \"{0}\" ?", projectName);
		msgBox.okCallback = delegate() 
		{
			SollaRio.ApplicationStorage.DeleteFile ( SollaRio.ApplicationStorage.WorldDataPath + projectName + ".dcdi");
			SollaRio.ApplicationStorage.DeleteFile ( SollaRio.ApplicationStorage.WorldDataPath + projectName + ".dcda");
			SollaRio.ApplicationStorage.DeleteFile ( SollaRio.ApplicationStorage.WorldDataPath + project.mCurrentGUID.ToString () + ".png");
			// Rebuilding the list afterwards drops the deleted world and pulls the current page
			// back into range.
			OnEnable ();
			Game.instance.menu.GoBack ();
		};
		Game.instance.menu.ShowPanel (msgBox.gameObject.GetComponent<UIPanel>());
	}
}
