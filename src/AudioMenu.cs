/*
 * Copies each slider's value into the volume of the matching AudioController category, "Music" or
 * "Sounds", whenever the slider reports a change, and logs the new value.
 */
using UnityEngine;

using BlockEngine;

public class AudioMenu : NGUIPanelLogic {

	public UISlider musicSlider;
	public UISlider soundSlider;

	public void OnMusicChanged()
	{
		
		AudioCategory aC = AudioController.Instance._GetCategory( "Music" );
		
		aC.Volume = musicSlider.value;

		
		
		Debug.Log( "Music : " +  musicSlider.value );
	}

	public void OnSoundChanged()
	{
		
		AudioCategory aC = AudioController.Instance._GetCategory( "Sounds" );
		
		aC.Volume = soundSlider.value;


		Debug.Log( "Sound : " +  soundSlider.value );
		
	}
}
