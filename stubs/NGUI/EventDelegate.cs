// Stand-in for NGUI's EventDelegate: a callback that a widget event list (onClick, onChange, ...) runs.
using System;
using System.Collections.Generic;

public class EventDelegate
{
	readonly Action mCallback;

	public EventDelegate(Action callback) { mCallback = callback; }

	public void Execute() { if (mCallback != null) mCallback(); }

	/// Runs every delegate of the list in order.
	public static void Execute(List<EventDelegate> list)
	{
		if (list == null) return;
		for (int i = 0; i < list.Count; i++) list[i].Execute();
	}
}
