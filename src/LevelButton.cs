using System.IO;
using UnityEngine;

/// <summary>
/// A world slot in the world menu: clicking it selects that world (name, Load and Delete,
/// preview image).
/// </summary>
public class LevelButton : MonoBehaviour
{
	public int projectIndex;
	public string fileName;
	public WorldMenu worldMenu;

	public void OnClick()
	{
		// A disabled slot holds no world.
		if (!GetComponent<UIButton>().isEnabled)
			return;

		worldMenu.levelName.text = Path.GetFileNameWithoutExtension(fileName);
		worldMenu.loadButton.isEnabled = true;
		worldMenu.deleteButton.isEnabled = true;

		// The preview is the screenshot that Game.GotoMainMenu writes when leaving the world.
		string preview = SollaRio.ApplicationStorage.WorldDataPath + worldMenu.projectList[projectIndex].mCurrentGUID + ".png";
		worldMenu.previewTexture.mainTexture = SollaRio.ApplicationStorage.ExistsFile(preview) ? new WWW("file:///" + preview).texture : null;
	}
}
