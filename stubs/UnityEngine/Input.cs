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
		/// Held, pressed and released keys or buttons; a change set between frames is seen in the next frame.
		sealed class Buttons<T>
		{
			readonly HashSet<T> mHeld = new HashSet<T>(), mDown = new HashSet<T>(), mUp = new HashSet<T>();
			readonly HashSet<T> mPendingDown = new HashSet<T>(), mPendingUp = new HashSet<T>();

			public bool Held(T b) { return mHeld.Contains(b); }
			public bool Down(T b) { return mDown.Contains(b); }
			public bool Up(T b) { return mUp.Contains(b); }
			public void Set(T b, bool down)
			{
				if (down ? mHeld.Add(b) : mHeld.Remove(b)) (down ? mPendingDown : mPendingUp).Add(b);
			}
			public void BeginFrame()
			{
				Move(mPendingDown, mDown);
				Move(mPendingUp, mUp);
			}
			static void Move(HashSet<T> from, HashSet<T> to)
			{
				to.Clear();
				to.UnionWith(from);
				from.Clear();
			}
			public void Reset()
			{
				foreach (HashSet<T> s in new[] { mHeld, mDown, mUp, mPendingDown, mPendingUp }) s.Clear();
			}
		}

		static readonly Buttons<KeyCode> sKeys = new Buttons<KeyCode>();
		static readonly Buttons<int> sButtons = new Buttons<int>();
		internal static readonly Dictionary<string, float> sAxes = new Dictionary<string, float>();
		internal static Vector3 sMousePosition;
		static Vector3 sLastMousePosition, sMouseDelta;

		public static bool GetKey(KeyCode key) { return sKeys.Held(key); }
		public static bool GetKeyDown(KeyCode key) { return sKeys.Down(key); }
		public static bool GetKeyUp(KeyCode key) { return sKeys.Up(key); }
		public static bool GetMouseButton(int button) { return sButtons.Held(button); }
		public static bool GetMouseButtonDown(int button) { return sButtons.Down(button); }
		public static bool GetMouseButtonUp(int button) { return sButtons.Up(button); }
		public static Vector3 mousePosition { get { return sMousePosition; } }

		/// "Mouse X"/"Mouse Y": the mouse movement of this frame (pixels * 0.1); other axes as the player set them.
		public static float GetAxisRaw(string axisName)
		{
			if (axisName == "Mouse X") return sMouseDelta.x * 0.1f;
			if (axisName == "Mouse Y") return sMouseDelta.y * 0.1f;
			return sAxes.TryGetValue(axisName, out float v) ? v : 0f;
		}
		/// <summary>
		/// Returns the raw value unchanged, unlike Unity's GetAxis, which smooths keyboard and
		/// joystick axes toward the input using each axis's sensitivity and gravity.
		/// </summary>
		public static float GetAxis(string axisName) { return GetAxisRaw(axisName); }

		internal static void SetKey(KeyCode key, bool down) { sKeys.Set(key, down); }
		internal static void SetMouseButton(int button, bool down) { sButtons.Set(button, down); }

		internal static void BeginFrame()
		{
			sKeys.BeginFrame();
			sButtons.BeginFrame();
			sMouseDelta = sMousePosition - sLastMousePosition;
			sLastMousePosition = sMousePosition;
		}

		internal static void Reset()
		{
			sKeys.Reset();
			sButtons.Reset();
			sAxes.Clear();
			sMousePosition = sLastMousePosition = sMouseDelta = Vector3.zero;
		}
	}

	/// Frames run at a fixed step of 1/60 s.
	public sealed class Time
	{
		const float kStep = 1f / 60f;
		static int sFrames = -1;

		/// <summary>
		/// Always a fixed 1/60 s however long a frame takes, unlike Unity, where deltaTime is the
		/// measured length of the last frame.
		/// </summary>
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
				// A fixed list, unlike Unity, which reports the modes the monitor supports.
				return new[] {
					new Resolution { width = 1024, height = 768 }, new Resolution { width = 1280, height = 720 },
					new Resolution { width = 1366, height = 768 }, new Resolution { width = 1600, height = 900 },
					new Resolution { width = 1920, height = 1080 } };
			}
		}

		/// <summary>
		/// Takes effect at once here, while in Unity the switch happens when the current frame
		/// ends.
		/// </summary>
		public static void SetResolution(int width, int height, bool fullscreen)
		{
			Screen.width = width;
			Screen.height = height;
			fullScreen = fullscreen;
		}
	}
}
