// Stand-in for NGUI's UIToggle: an on/off value with its onChange list.
using System.Collections.Generic;
using UnityEngine;

public class UIToggle : MonoBehaviour
{
	public List<EventDelegate> onChange = new List<EventDelegate>();

	[SerializeField] bool mValue;

	public bool value
	{
		get { return mValue; }
		set
		{
			if (value == mValue) return;
			mValue = value;
			EventDelegate.Execute(onChange);
		}
	}
}
