using UnityEngine;

/// <summary>
/// The in-game HUD panel: play resumes when it is shown; it owns the material slot selection,
/// the fly mode switch and the way back to the main menu.
/// </summary>
public class HUDLogic : NGUIPanelLogic
{
	public static HUDLogic Instance { get; private set; }

	int mSelectedMaterialSlot;

	/// <summary>Selects one of the active project's material slots as the block the player places.</summary>
	public int SelectedMaterialSlot
	{
		get { return mSelectedMaterialSlot; }
		set
		{
			mSelectedMaterialSlot = value;
			Game.instance.player.GetComponent<PlayerLogic>().selectedMaterial = Game.instance.activeProject.mMaterials[value];
		}
	}

	void Awake()
	{
		Instance = this;
	}

	public override void OnFocus()
	{
		Game.instance.PauseGame(false);
	}

	public void SetFlyMode(bool flyMode)
	{
		Game.instance.player.flyMode = flyMode;
	}

	public void ToggleFlyMode()
	{
		SetFlyMode(!Game.instance.player.flyMode);
	}

	/// <summary>Saves the world and returns to the main menu.</summary>
	public void BackToMainMenu()
	{
		Game.instance.GotoMainMenu();
	}
}
