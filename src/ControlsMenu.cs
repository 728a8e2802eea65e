/*
 * Sets player mouse sensitivity to slider value * 3 + 1; 0.5 gives 2.5.
 */
using UnityEngine;

using BlockEngine;

public class ControlsMenu : NGUIPanelLogic
{

	public UISlider sensitivitySlider;

	public void OnSensitivityChanged()
	{
	
		Game.instance.player.MOUSE_SENSITIVITY = ( sensitivitySlider.value * 3 ) + 1;
		Debug.Log( "sensitivity : " + sensitivitySlider.value );
	}
}
