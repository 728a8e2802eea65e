// Stand-in for Unity's Input, KeyCode, Time, Screen and Resolution (UnityEngine): state the player sets through StandIn.
using System.Collections.Generic;

namespace UnityEngine
{
	public enum KeyCode
	{
		Space = 32, Keypad0 = 256, Keypad1 = 257, Keypad2 = 258, Keypad3 = 259, Keypad4 = 260, Keypad5 = 261,
		Keypad6 = 262, Keypad7 = 263, KeypadMinus = 269, KeypadPlus = 270,
		A = 97, C = 99, D = 100, E = 101, F = 102, M = 109, O = 111, P = 112, Q = 113, R = 114, S = 115, U = 117, W = 119,
		F1 = 282, F2 = 283, F3 = 284, F5 = 286, F7 = 288, F12 = 293,
		RightShift = 303, LeftShift = 304, RightControl = 305, LeftControl = 306, RightAlt = 307, LeftAlt = 308
	}

	/// Keys and buttons: GetXDown/GetXUp are true in the first frame after the change.
	public sealed class Input
	{
		static readonly HashSet<KeyCode> sKeys = new HashSet<KeyCode>(), sKeysDown = new HashSet<KeyCode>(), sKeysUp = new HashSet<KeyCode>();
		static readonly HashSet<KeyCode> sPendingDown = new HashSet<KeyCode>(), sPendingUp = new HashSet<KeyCode>();
		static readonly HashSet<int> sButtons = new HashSet<int>(), sButtonsDown = new HashSet<int>(), sButtonsUp = new HashSet<int>();
		static readonly HashSet<int> sPendingButtonsDown = new HashSet<int>(), sPendingButtonsUp = new HashSet<int>();
		internal static readonly Dictionary<string, float> sAxes = new Dictionary<string, float>();
		internal static Vector3 sMousePosition;
		static Vector3 sLastMousePosition, sMouseDelta;

		public static bool GetKey(KeyCode key) { return sKeys.Contains(key); }
		public static bool GetKeyDown(KeyCode key) { return sKeysDown.Contains(key); }
		public static bool GetKeyUp(KeyCode key) { return sKeysUp.Contains(key); }
		public static bool GetMouseButton(int button) { return sButtons.Contains(button); }
		public static bool GetMouseButtonDown(int button) { return sButtonsDown.Contains(button); }
		public static bool GetMouseButtonUp(int button) { return sButtonsUp.Contains(button); }
		public static Vector3 mousePosition { get { return sMousePosition; } }

		/// "Mouse X"/"Mouse Y": the mouse movement of this frame (pixels * 0.1); other axes as the player set them.
		public static float GetAxisRaw(string axisName)
		{
			if (axisName == "Mouse X") return sMouseDelta.x * 0.1f;
			if (axisName == "Mouse Y") return sMouseDelta.y * 0.1f;
			return sAxes.TryGetValue(axisName, out float v) ? v : 0f;
		}
		public static float GetAxis(string axisName) { return GetAxisRaw(axisName); }

		internal static void SetKey(KeyCode key, bool down)
		{
			if (down == sKeys.Contains(key)) return;
			if (down) { sKeys.Add(key); sPendingDown.Add(key); }
			else { sKeys.Remove(key); sPendingUp.Add(key); }
		}
		internal static void SetMouseButton(int button, bool down)
		{
			if (down == sButtons.Contains(button)) return;
			if (down) { sButtons.Add(button); sPendingButtonsDown.Add(button); }
			else { sButtons.Remove(button); sPendingButtonsUp.Add(button); }
		}

		internal static void BeginFrame()
		{
			Move(sPendingDown, sKeysDown);
			Move(sPendingUp, sKeysUp);
			Move(sPendingButtonsDown, sButtonsDown);
			Move(sPendingButtonsUp, sButtonsUp);
			sMouseDelta = sMousePosition - sLastMousePosition;
			sLastMousePosition = sMousePosition;
		}
		static void Move<T>(HashSet<T> from, HashSet<T> to)
		{
			to.Clear();
			to.UnionWith(from);
			from.Clear();
		}

		internal static void Reset()
		{
			foreach (HashSet<KeyCode> s in new[] { sKeys, sKeysDown, sKeysUp, sPendingDown, sPendingUp }) s.Clear();
			foreach (HashSet<int> s in new[] { sButtons, sButtonsDown, sButtonsUp, sPendingButtonsDown, sPendingButtonsUp }) s.Clear();
			sAxes.Clear();
			sMousePosition = sLastMousePosition = sMouseDelta = Vector3.zero;
		}
	}

	/// Frames run at a fixed step of 1/60 s.
	public sealed class Time
	{
		const float kStep = 1f / 60f;
		static int sFrames = -1;

		public static float deltaTime { get { return kStep; } }
		public static float fixedDeltaTime { get { return kStep; } }
		/// Seconds at the start of this frame.
		public static float time { get { return sFrames < 0 ? 0f : (float)(sFrames * (double)kStep); } }
		public static int frameCount { get { return sFrames + 1; } }

		internal static void BeginFrame() { sFrames++; }
		internal static void Reset() { sFrames = -1; }
	}

	public struct Resolution
	{
		public int width { get; set; }
		public int height { get; set; }
	}

	/// A fixed window of 1280x720 until SetResolution.
	public sealed class Screen
	{
		public static int width { get; private set; } = 1280;
		public static int height { get; private set; } = 720;
		public static bool fullScreen { get; private set; }
		public static bool lockCursor { get; set; }

		public static Resolution[] resolutions
		{
			get
			{
				return new[] {
					new Resolution { width = 1024, height = 768 }, new Resolution { width = 1280, height = 720 },
					new Resolution { width = 1366, height = 768 }, new Resolution { width = 1600, height = 900 },
					new Resolution { width = 1920, height = 1080 } };
			}
		}

		public static void SetResolution(int width, int height, bool fullscreen)
		{
			Screen.width = width;
			Screen.height = height;
			fullScreen = fullscreen;
		}
	}
}
