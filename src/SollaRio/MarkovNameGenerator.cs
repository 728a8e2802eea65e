/*
 * Learns which letter follows each run of order letters in the samples, then walks that table at
 * random, retrying until a name fits the length bounds and is not yet used. The constructor builds
 * the chain once; NextName only reads it and grows the used set.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace SollaRio
{
	/// <summary>
	/// Makes up names from the letter statistics of sample names: an order-n Markov chain over
	/// letters, with start and end marks. Each NextName is new (never a sample, never repeated)
	/// and at least minLength letters long.
	/// </summary>
	public class MarkovNameGenerator
	{
		public static string[] data
		{
			get
			{
				// A new array on every get, so a caller's changes never reach later reads.
				return new string[] {
					"Aldenmoor", "Brisaval", "Corvantis", "Dellamere", "Eskarun", "Falmirra", "Gorvendal",
					"Halvessa", "Irrandor", "Jessamar", "Kelvaran", "Lorimast", "Marvenhal", "Nestorin",
					"Olmaris", "Pellandra", "Quorvel", "Ravensholt", "Selmarin", "Tavrenna", "Ulvadore",
					"Vesperhal", "Wendarok", "Yllanthe", "Zarvenic", "Amberlune", "Brightmaw", "Calderin",
					"Dunsevar", "Elmoravia", "Fenlowe", "Grimsandel", "Hollowmere", "Istavel", "Karnoven",
					"Lunavard", "Mirelund", "Norvastra", "Orsinmoor", "Tessaloria",
				};
			}
		}

		const char Start = '^', End = '$';
		int mOrder, mMinLength, mMaxLength;
		Dictionary<string, List<char>> mChain = new Dictionary<string, List<char>>();
		HashSet<string> mUsed = new HashSet<string>();
		Random mRandom = new Random(Guid.NewGuid().GetHashCode());

		public MarkovNameGenerator(IEnumerable<string> sampleNames, int order, int minLength)
		{
			mOrder = order;
			mMinLength = minLength;
			foreach (string name in sampleNames)
			{
				// With order 2, "Olmaris" becomes "^^olmaris$", giving keys "^^"→'o', "^o"→'l', up
				// to "is"→'$'.
				string s = new string(Start, order) + name.ToLowerInvariant() + End;
				mUsed.Add(name.ToLowerInvariant());
				mMaxLength = Math.Max(mMaxLength, name.Length);
				for (int i = 0; i + order < s.Length; i++)
				{
					string key = s.Substring(i, order);
					List<char> next;
					if (!mChain.TryGetValue(key, out next))
						mChain[key] = next = new List<char>();
					// Duplicates are kept, so a frequent follower is picked more often.
					next.Add(s[i + order]);
				}
			}
			mMaxLength = Math.Max(mMaxLength, minLength);
		}

		public string NextName
		{
			get
			{
				while (true)
				{
					StringBuilder sb = new StringBuilder(new string(Start, mOrder));
					while (sb.Length - mOrder <= mMaxLength)
					{
						// The key always exists because only recorded followers are appended, so
						// each window also occurs in some sample.
						List<char> next = mChain[sb.ToString(sb.Length - mOrder, mOrder)];
						char c = next[mRandom.Next(next.Count)];
						if (c == End) break;
						sb.Append(c);
					}
					string name = sb.ToString(mOrder, sb.Length - mOrder);
					// A run cut off at mMaxLength+1 letters fails the length check; mUsed.Add both
					// rejects repeats of samples or earlier results and records the accepted name.
					if (name.Length < mMinLength || name.Length > mMaxLength || !mUsed.Add(name))
						continue;
					return char.ToUpperInvariant(name[0]) + name.Substring(1);
				}
			}
		}
	}
}
