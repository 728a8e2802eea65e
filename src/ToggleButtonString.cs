using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A button that steps through its entries (label keys) on each click. Callers cast currentIndex
/// to an enum, so the entries are in that enum's order.
/// </summary>
public class ToggleButtonString : MonoBehaviour
{
	public delegate void ToggleCallback();

	public List<string> entries;
	public UILabel label;
	public int currentIndex;
	public ToggleCallback toggleCallback;

	public void SetIndex(int index)
	{
		currentIndex = index;
		label.text = entries[index];
	}

	public void OnClick()
	{
		if (!GetComponent<UIButton>().isEnabled)
			return;
		SetIndex((currentIndex + 1) % entries.Count);
		if (toggleCallback != null)
			toggleCallback();
	}
}
