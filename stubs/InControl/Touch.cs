// Stand-in for InControl's touch types: Touch, its TouchPhase, and the on-screen TouchStickControl.
using UnityEngine;

namespace InControl
{
	public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

	public class Touch
	{
		public Vector2 position;
		public TouchPhase phase;
		public int tapCount;
	}

	/// An on-screen stick; the scene only holds a reference to it.
	public class TouchStickControl : MonoBehaviour
	{
	}
}
