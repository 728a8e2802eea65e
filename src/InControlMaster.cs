using UnityEngine;

/// <summary>
/// Says how the player looks around: with the mouse (Desktop) or the right stick (Touch).
/// </summary>
public class InControlMaster : MonoBehaviour
{
	public enum InputMethod
	{
		Desktop,
		Touch
	}

	public static InControlMaster instance { get; private set; }

	public InputMethod ActiveInput = InputMethod.Desktop;

	void Awake()
	{
		instance = this;
	}
}
