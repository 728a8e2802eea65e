using System;

namespace NWCommon
{
	/// <summary>
	/// Pseudo random numbers (SplitMix64). The same seed always gives the same sequence, which
	/// chunk generation relies on; the parameterless constructor picks a random seed.
	/// </summary>
	public class NWRandom
	{
		ulong mState;

		public NWRandom() : this(Guid.NewGuid().GetHashCode())
		{
		}

		public NWRandom(int seed)
		{
			mState = (uint)seed;
		}

		ulong NextBits()
		{
			ulong z = (mState += 0x9E3779B97F4A7C15UL);
			z = (z ^ (z >> 30)) * 0xBF58476D1CE4E5B9UL;
			z = (z ^ (z >> 27)) * 0x94D049BB133111EBUL;
			return z ^ (z >> 31);
		}

		/// <summary>0 &lt;= r &lt; 1.</summary>
		public double NextDouble()
		{
			return (NextBits() >> 11) * (1.0 / (1UL << 53));
		}

		/// <summary>0 &lt;= r &lt; max.</summary>
		public int Next(int max)
		{
			return (int)(NextDouble() * max);
		}

		/// <summary>min &lt;= r &lt; max.</summary>
		public int Next(int min, int max)
		{
			return min + (int)(NextDouble() * ((long)max - min));
		}
	}
}
