using System;

namespace NWCommon
{
	/// <summary>2D gradient (Perlin) noise with a seeded permutation; Noise2 lies in about -1..1.</summary>
	public class Perlin
	{
		int[] mPerm;

		public void Initialize(int seed)
		{
			mPerm = Permutation(seed);
		}

		public float Noise2(float x, float y)
		{
			int[] p = mPerm;
			int xi = (int)Math.Floor(x), yi = (int)Math.Floor(y);
			float xf = x - xi, yf = y - yi;
			int X = xi & 255, Y = yi & 255;
			float u = Fade(xf), v = Fade(yf);
			float a = Lerp(u, Grad(p[p[X] + Y], xf, yf), Grad(p[p[X + 1] + Y], xf - 1, yf));
			float b = Lerp(u, Grad(p[p[X] + Y + 1], xf, yf - 1), Grad(p[p[X + 1] + Y + 1], xf - 1, yf - 1));
			return Lerp(v, a, b);
		}

		static float Fade(float t) { return t * t * t * (t * (t * 6 - 15) + 10); }
		static float Lerp(float t, float a, float b) { return a + t * (b - a); }

		// One of eight directions: the four diagonals and the four axes.
		static float Grad(int hash, float x, float y)
		{
			switch (hash & 7)
			{
				case 0: return x + y;
				case 1: return -x + y;
				case 2: return x - y;
				case 3: return -x - y;
				case 4: return x;
				case 5: return -x;
				case 6: return y;
				default: return -y;
			}
		}

		/// <summary>0..255 shuffled by the seed, repeated twice so lookups need no wrap.</summary>
		internal static int[] Permutation(int seed)
		{
			NWRandom rand = new NWRandom(seed);
			int[] p = new int[512];
			for (int i = 0; i < 256; i++) p[i] = i;
			for (int i = 255; i > 0; i--)
			{
				int j = rand.Next(i + 1);
				int t = p[i]; p[i] = p[j]; p[j] = t;
			}
			Array.Copy(p, 0, p, 256, 256);
			return p;
		}
	}
}
