/*
 * Gives fixed opaque gizmo colours; the three-argument Color constructor sets alpha to 1.
 */
using UnityEngine;

namespace NWCommon
{
	/// <summary>Named colours for gizmos.</summary>
	public static class ColorExt
	{
		public static Color Red { get { return new Color(1f, 0f, 0f); } }
		/// <summary>
		/// Orange is full red plus half green, with no blue.
		/// </summary>
		public static Color Orange { get { return new Color(1f, 0.5f, 0f); } }
		public static Color Yellow { get { return new Color(1f, 1f, 0f); } }
		public static Color Green { get { return new Color(0f, 1f, 0f); } }
		public static Color White { get { return new Color(1f, 1f, 1f); } }
	}
}
