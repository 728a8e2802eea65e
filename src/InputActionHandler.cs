using System;
using InControl;
using UnityEngine;

/// <summary>
/// Raises Clicked at the crosshair (the viewport centre) when the active device's place
/// (LeftBumper) or remove (RightBumper) button is pressed.
/// </summary>
public class InputActionHandler : MonoBehaviour
{
	public event EventHandler<ClickedEventArgs> Clicked;

	void Update()
	{
		InputDevice device = InputManager.ActiveDevice;
		if (device.LeftBumper.WasPressed)
			RaiseClicked(InputControlType.LeftBumper);
		if (device.RightBumper.WasPressed)
			RaiseClicked(InputControlType.RightBumper);
	}

	void RaiseClicked(InputControlType button)
	{
		if (Clicked != null)
			Clicked(this, new ClickedEventArgs { Pos = new Vector3(0.5f, 0.5f, 0f), Button = button });
	}
}

/// <summary>A click in viewport coordinates and the control that made it.</summary>
public class ClickedEventArgs : EventArgs
{
	public Vector3 Pos;
	public InputControlType Button;
}
