/*
 * Draws one button, sized by widthScale and heightScale, that opens the on-screen keyboard. While
 * the keyboard is active, its text is copied into the button label on each GUI pass.
 */
using UnityEngine;

public class MaterialInit : MonoBehaviour {

	TouchScreenKeyboard keyboard;
	string inputField = string.Empty;
	public float widthScale = 1.0f;
	public float heightScale = 1.0f;

	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	
	}

	void OnGUI()
	{
		if (GUI.Button (new Rect (40 * widthScale, 235 * heightScale, 365 * widthScale, 45 * heightScale), inputField)) {
			keyboard = TouchScreenKeyboard.Open (inputField, TouchScreenKeyboardType.Default);
		}

		if (keyboard != null && keyboard.active) {
			inputField = keyboard.text;
		}
	}
}
