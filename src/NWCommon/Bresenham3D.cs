using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace NWCommon
{
	/// <summary>
	/// The integer cells of a 3D line from start to end, both included; just the start cell when
	/// they are equal.
	/// </summary>
	public class Bresenham3D : IEnumerable<Vector3>
	{
		Vector3 mStart, mEnd;

		public Bresenham3D(Vector3 start, Vector3 end)
		{
			mStart = start;
			mEnd = end;
		}

		public IEnumerator<Vector3> GetEnumerator()
		{
			int[] p = { (int)Math.Floor(mStart.x), (int)Math.Floor(mStart.y), (int)Math.Floor(mStart.z) };
			int[] e = { (int)Math.Floor(mEnd.x), (int)Math.Floor(mEnd.y), (int)Math.Floor(mEnd.z) };
			int[] d = new int[3], step = new int[3], err = new int[3];
			int n = 0;
			for (int a = 0; a < 3; a++)
			{
				d[a] = Math.Abs(e[a] - p[a]);
				step[a] = Math.Sign(e[a] - p[a]);
				n = Math.Max(n, d[a]);
			}
			for (int a = 0; a < 3; a++) err[a] = n / 2;
			yield return new Vector3(p[0], p[1], p[2]);
			// Every step moves the longest axis; each other axis moves when its error runs out.
			for (int i = 0; i < n; i++)
			{
				for (int a = 0; a < 3; a++)
				{
					err[a] -= d[a];
					if (err[a] < 0)
					{
						err[a] += n;
						p[a] += step[a];
					}
				}
				yield return new Vector3(p[0], p[1], p[2]);
			}
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}
	}
}
