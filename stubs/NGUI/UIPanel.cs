// Stand-in for NGUI's UIPanel (a panel root the menus show and hide) and UICamera (the UI's selection and hover state).
using UnityEngine;

public class UIPanel : MonoBehaviour
{
}

public class UICamera : MonoBehaviour
{
	/// The UI object that has the keyboard/controller selection.
	public static GameObject selectedObject { get; set; }

	/// Whether the pointer is over a UI element.
	public static bool isOverUI { get; set; }
}
