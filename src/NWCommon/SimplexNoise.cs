using System;

namespace NWCommon
{
	/// <summary>
	/// 2D simplex noise shared by the whole program, centred on 0 in about -1..1. After Init the
	/// tables are only read, so worker threads may call GetNoise at the same time.
	/// </summary>
	public static class SimplexNoise
	{
		static int[] sPerm = Perlin.Permutation(0);
		static readonly float[] sGradX = { 1, -1, 1, -1, 1, -1, 1, -1, 0, 0, 0, 0 };
		static readonly float[] sGradY = { 1, 1, -1, -1, 0, 0, 0, 0, 1, -1, 1, -1 };
		static readonly float F2 = 0.5f * ((float)Math.Sqrt(3) - 1);
		static readonly float G2 = (3 - (float)Math.Sqrt(3)) / 6;

		public static void Init(int seed)
		{
			sPerm = Perlin.Permutation(seed);
		}

		public static float GetNoise(float x, float y)
		{
			int[] p = sPerm;
			// Skew to find the simplex cell, then unskew to get the offsets from its corners.
			float s = (x + y) * F2;
			int i = (int)Math.Floor(x + s), j = (int)Math.Floor(y + s);
			float t = (i + j) * G2;
			float x0 = x - (i - t), y0 = y - (j - t);
			int i1 = x0 > y0 ? 1 : 0, j1 = 1 - i1;
			float x1 = x0 - i1 + G2, y1 = y0 - j1 + G2;
			float x2 = x0 - 1 + 2 * G2, y2 = y0 - 1 + 2 * G2;
			int ii = i & 255, jj = j & 255;
			float n = Corner(p[ii + p[jj]] % 12, x0, y0)
				+ Corner(p[ii + i1 + p[jj + j1]] % 12, x1, y1)
				+ Corner(p[ii + 1 + p[jj + 1]] % 12, x2, y2);
			return 70f * n;
		}

		static float Corner(int g, float x, float y)
		{
			float t = 0.5f - x * x - y * y;
			if (t < 0) return 0;
			t *= t;
			return t * t * (sGradX[g] * x + sGradY[g] * y);
		}
	}
}
