using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The material picking panel: picking one of its buttons sets currentMatBut and runs ClickHandler.
/// </summary>
public class MaterialSelection : MonoBehaviour
{
	public delegate void ClickCallback();

	public List<MaterialButton> buttons;
	public ClickCallback ClickHandler;
	public MaterialButton currentMatBut;

	/// <summary>Preselects the button of this block, if there is one, for keyboard and pad navigation.</summary>
	public void SelectMaterial(int blockID)
	{
		currentMatBut = buttons.Find(b => b.blockID == blockID);
		if (currentMatBut != null)
			UICamera.selectedObject = currentMatBut.gameObject;
	}

	public void Pick(MaterialButton button)
	{
		currentMatBut = button;
		if (ClickHandler != null)
			ClickHandler();
	}

	public void Close()
	{
		Game.instance.menu.GoBack();
	}
}
