// Stand-in for the ColorPicker GUI asset: edits its owner's colour as #RRGGBB text; asks for it with OnGetColor and reports a change with OnSetColor.
using System.Globalization;
using UnityEngine;

public class ColorPicker : MonoBehaviour
{
	/// Height the last _DrawGUI took.
	public float sizeCurr;

	Color mColor = Color.white;

	/// The owner's answer to OnGetColor.
	public void NotifyColor(Color color) { mColor = color; }

	public void _DrawGUI()
	{
		SendMessage("OnGetColor", this);
		string text = ToHex(mColor);
		string typed = GUI.TextField(new Rect(10, 50, 200, 30), text);
		sizeCurr = 30;
		int rgb;
		string digits = typed.Trim().TrimStart('#');
		if (digits.Length != 6 || !int.TryParse(digits, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out rgb)) return;
		Color picked = new Color(((rgb >> 16) & 255) / 255f, ((rgb >> 8) & 255) / 255f, (rgb & 255) / 255f, mColor.a);
		if (ToHex(picked) == text) return;
		mColor = picked;
		SendMessage("OnSetColor", picked);
	}

	static string ToHex(Color c) { return "#" + ToByte(c.r).ToString("X2") + ToByte(c.g).ToString("X2") + ToByte(c.b).ToString("X2"); }

	static int ToByte(float v) { return Mathf.RoundToInt(Mathf.Clamp01(v) * 255f); }
}
