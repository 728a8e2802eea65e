// Stand-in for NGUI's UIInput: a text value shown in its label (defaultText while empty), with its onSubmit list.
using System.Collections.Generic;
using UnityEngine;

public class UIInput : MonoBehaviour
{
	public UILabel label;
	public List<EventDelegate> onSubmit = new List<EventDelegate>();

	[SerializeField] string mValue = "";
	[SerializeField] string mDefaultText = "";

	public string value
	{
		get { return mValue; }
		set { mValue = value ?? ""; UpdateLabel(); }
	}

	public string defaultText
	{
		get { return mDefaultText; }
		set { mDefaultText = value ?? ""; UpdateLabel(); }
	}

	/// Enter in the field: runs onSubmit.
	public void Submit() { EventDelegate.Execute(onSubmit); }

	void UpdateLabel()
	{
		if (label != null) label.text = mValue.Length > 0 ? mValue : mDefaultText;
	}
}
