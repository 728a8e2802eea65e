// Stand-in for the audio toolkit's ObjectPoolController: keeps destroyed instances of a prefab inactive and hands them out again.
using System.Collections.Generic;
using UnityEngine;

public static class ObjectPoolController
{
	static readonly Dictionary<GameObject, Stack<GameObject>> sPools = new Dictionary<GameObject, Stack<GameObject>>(ReferenceEqualityComparer.Instance);
	static readonly Dictionary<GameObject, GameObject> sPrefabOf = new Dictionary<GameObject, GameObject>(ReferenceEqualityComparer.Instance);

	/// Reuses a kept instance of prefab (running its Awake and Start again) or clones a new one.
	public static GameObject Instantiate(GameObject prefab)
	{
		Stack<GameObject> pool;
		if (sPools.TryGetValue(prefab, out pool))
		{
			while (pool.Count > 0)
			{
				GameObject kept = pool.Pop();
				if (kept == null) continue; // destroyed for real meanwhile
				kept.SetActive(true);
				kept.SendMessage("Awake", null);
				kept.SendMessage("Start", null);
				return kept;
			}
		}
		GameObject clone = Object.Instantiate(prefab);
		sPrefabOf[clone] = prefab;
		return clone;
	}

	/// Deactivates and keeps an instance made here; other objects are destroyed as usual.
	public static void Destroy(GameObject go)
	{
		GameObject prefab;
		if (!sPrefabOf.TryGetValue(go, out prefab))
		{
			Object.Destroy(go);
			return;
		}
		Stack<GameObject> pool;
		if (!sPools.TryGetValue(prefab, out pool)) sPools[prefab] = pool = new Stack<GameObject>();
		if (pool.Contains(go)) return;
		go.SetActive(false);
		pool.Push(go);
	}
}
