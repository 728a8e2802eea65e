/*
 * Holds a triangle as three corner positions given to the constructor.
 */
using UnityEngine;

namespace NWCommon
{
	/// <summary>Three corner points.</summary>
	public class Triangle
	{
		public Vector3 mA, mB, mC;

		public Triangle(Vector3 a, Vector3 b, Vector3 c)
		{
			mA = a;
			mB = b;
			mC = c;
		}
	}
}
