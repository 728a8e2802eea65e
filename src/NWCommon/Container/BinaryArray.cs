using System.Collections.Generic;

namespace NWCommon.Container
{
	/// <summary>
	/// Key/value pairs kept sorted by key, ascending. Equal keys are kept, a new one after the
	/// existing ones. KeyList and ValueList are the live, index-aligned lists.
	/// </summary>
	public class BinaryArray<TKey, TValue>
	{
		List<TKey> mKeys = new List<TKey>();
		List<TValue> mValues = new List<TValue>();

		public List<TKey> KeyList { get { return mKeys; } }
		public List<TValue> ValueList { get { return mValues; } }

		public void Add(TKey key, TValue value)
		{
			int i = UpperBound(key);
			mKeys.Insert(i, key);
			mValues.Insert(i, value);
		}

		public void Clear()
		{
			mKeys.Clear();
			mValues.Clear();
		}

		/// <summary>The value of the greatest key not above key; default when every key is above it.</summary>
		public TValue Search(TKey key)
		{
			int i = UpperBound(key) - 1;
			return i < 0 ? default(TValue) : mValues[i];
		}

		// Index of the first key greater than key.
		int UpperBound(TKey key)
		{
			Comparer<TKey> cmp = Comparer<TKey>.Default;
			int lo = 0, hi = mKeys.Count;
			while (lo < hi)
			{
				int mid = (lo + hi) >> 1;
				if (cmp.Compare(mKeys[mid], key) <= 0) lo = mid + 1;
				else hi = mid;
			}
			return lo;
		}
	}
}
