/*
 * Quits the application when the exit button calls ExitGame.
 */
using UnityEngine;

public class ExitMenu : NGUIPanelLogic
{

	public void ExitGame()
	{
		Application.Quit();
	}

}
