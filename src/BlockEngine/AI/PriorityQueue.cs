using System.Collections.Generic;

namespace BlockEngine.AI
{
	/// <summary>
	/// Values ordered by priority, smallest first; equal priorities leave in the order added.
	/// Declared here rather than beside .NET's PriorityQueue so the A* code's name stays unambiguous.
	/// </summary>
	public class PriorityQueue<TPriority, TValue>
	{
		SortedDictionary<TPriority, List<TValue>> mBuckets = new SortedDictionary<TPriority, List<TValue>>();
		int mCount;

		public int Count { get { return mCount; } }

		public void Add(KeyValuePair<TPriority, TValue> item)
		{
			List<TValue> bucket;
			if (!mBuckets.TryGetValue(item.Key, out bucket))
				mBuckets[item.Key] = bucket = new List<TValue>();
			bucket.Add(item.Value);
			mCount++;
		}

		/// <summary>Removes and returns the value with the smallest priority.</summary>
		public TValue DequeueValue()
		{
			foreach (KeyValuePair<TPriority, List<TValue>> first in mBuckets)
			{
				TValue value = first.Value[0];
				first.Value.RemoveAt(0);
				if (first.Value.Count == 0)
					mBuckets.Remove(first.Key);
				mCount--;
				return value;
			}
			throw new System.InvalidOperationException("The queue is empty.");
		}

		/// <summary>Removes that exact entry; false when it is not (or no longer) queued.</summary>
		public bool Remove(KeyValuePair<TPriority, TValue> item)
		{
			List<TValue> bucket;
			if (!mBuckets.TryGetValue(item.Key, out bucket) || !bucket.Remove(item.Value))
				return false;
			if (bucket.Count == 0)
				mBuckets.Remove(item.Key);
			mCount--;
			return true;
		}
	}
}
