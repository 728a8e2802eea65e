// Stand-in for the MeasureIt profiling helper: times named sections with a Stopwatch and lists the last times on screen.
using System.Collections.Generic;
using System.Diagnostics;
using UnityEngine;

public class MeasureIt : MonoBehaviour
{
	static MeasureIt sInstance;
	static readonly Dictionary<string, Stopwatch> sWatches = new Dictionary<string, Stopwatch>();
	static readonly Dictionary<string, double> sLastMilliseconds = new Dictionary<string, double>();

	/// Creates the on-screen instance once.
	public static void InitInstance()
	{
		if (sInstance == null) sInstance = new GameObject("MeasureIt").AddComponent<MeasureIt>();
	}

	public static void Begin(string name)
	{
		Stopwatch watch;
		if (!sWatches.TryGetValue(name, out watch)) sWatches[name] = watch = new Stopwatch();
		watch.Restart();
	}

	public static void End(string name)
	{
		Stopwatch watch;
		if (!sWatches.TryGetValue(name, out watch)) return;
		watch.Stop();
		sLastMilliseconds[name] = watch.Elapsed.TotalMilliseconds;
	}

	void OnGUI()
	{
		float y = 10;
		foreach (KeyValuePair<string, double> entry in sLastMilliseconds)
		{
			GUI.Label(new Rect(10, y, 300, 20), entry.Key + ": " + entry.Value.ToString("0.000") + " ms");
			y += 20;
		}
	}
}
