/*
 * Graphics options panel. Awake hides the visibility slider and the shadow and fog toggles;
 * visibility changes only log, light does nothing, fog is always switched off, and bloom is the
 * one setting that takes a value.
 */
using UnityEngine;

using BlockEngine;

public class GraphicsMenu : NGUIPanelLogic
{
	public UISlider visibilitySlider;
	public UISlider bloomSlider;
	public UIToggle shadowToggle;
	public UIToggle fogToggle;
	
	void Awake()
	{
		visibilitySlider.numberOfSteps = 3;
		shadowToggle.gameObject.SetActive( false );
		fogToggle.gameObject.SetActive( false );
		visibilitySlider.gameObject.SetActive( false );
	}

	public void OnVisibilityChanged()
	{
		Debug.Log( "VisibilityRange : " + Game.instance.terrain.VisibilityRange );

	}
	
	public void OnBloomChanged()
	{
		Camera c = Game.instance.mainCam;
		// The slider value becomes a truncated step number: with 5 steps, 0.75 gives 3 and
		// intensity 0.6 + 0.9 = 1.5; step 0 disables bloom.
		int val = (int)( bloomSlider.value * ( bloomSlider.numberOfSteps - 1 ));
		Debug.Log ( "Bloomvalue : " + val );
		
		BloomComponent bC = c.GetComponent<BloomComponent>();
		
		if ( val > 0 )
		{
			bC.enabled = true;

			bC.bloomIntensity = 0.6f + ( 0.3f * val );
		}
		else
			bC.enabled = false; 
	}
	
	public void OnLightChanged(){}
	
	public void OnFogChanged()
	{
		RenderSettings.fog = false;
	}
}
