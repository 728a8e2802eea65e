// Stand-in for InControl's TwoAxisInputControl: a stick read from its X and Y controls.
using UnityEngine;

namespace InControl
{
	public class TwoAxisInputControl
	{
		readonly InputControl mX;
		readonly InputControl mY;

		public TwoAxisInputControl(InputControl x, InputControl y) { mX = x; mY = y; }

		public float X { get { return mX.Value; } }
		public float Y { get { return mY.Value; } }
		public Vector2 Vector { get { return new Vector2(X, Y); } }
	}
}
