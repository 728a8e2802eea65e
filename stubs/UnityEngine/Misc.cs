// Stand-in for Unity's colliders, animation, audio clip, WWW, GUI, Debug, Application and small services (UnityEngine).
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
	[Flags] public enum CollisionFlags { None = 0, Sides = 1, Above = 2, Below = 4 }

	public class Collider : Component
	{
		public bool enabled { get; set; } = true;
	}
	public class MeshCollider : Collider
	{
		public Mesh sharedMesh { get; set; }
	}
	/// No physics world: Move moves the transform by the motion and collides with nothing.
	public class CharacterController : Collider
	{
		/// <summary>
		/// Always false, unlike Unity, where it tells whether the controller touched the ground
		/// during the last Move.
		/// </summary>
		public bool isGrounded { get { return false; } }
		public CollisionFlags Move(Vector3 motion)
		{
			transform.position += motion;
			return CollisionFlags.None;
		}
	}
	public class Rigidbody : Component { }

	public sealed class Physics
	{
		public static Vector3 gravity { get; set; } = new Vector3(0f, -9.81f, 0f);
	}

	/// Keeps its parameters; it has no controller to evaluate.
	public class Animator : Behaviour
	{
		readonly Dictionary<string, int> mInts = new Dictionary<string, int>();

		public float speed { get; set; } = 1f;
		public int GetInteger(string name) { return mInts.TryGetValue(name, out int v) ? v : 0; }
		/// <summary>
		/// Stores any name, unlike Unity, which accepts only parameters defined in the controller
		/// and warns about others.
		/// </summary>
		public void SetInteger(string name, int value) { mInts[name] = value; }
		/// No controller, so there is nothing to evaluate.
		public void Update(float deltaTime) { }

		internal override void CopyFrom(Component source, Dictionary<Object, Object> map)
		{
			base.CopyFrom(source, map);
			foreach (KeyValuePair<string, int> p in ((Animator)source).mInts) mInts[p.Key] = p.Value;
		}
	}

	public sealed class AnimationState
	{
		public string name { get; internal set; }
		internal AnimationClip clip;
		public float speed { get; set; } = 1f;
		public bool enabled { get; set; }
	}

	public class AnimationClip : Object { }

	/// Legacy animation: one state per added clip.
	public class Animation : Behaviour
	{
		readonly Dictionary<string, AnimationState> mStates = new Dictionary<string, AnimationState>();

		/// The state of the clip of that name; null when there is no such clip.
		public AnimationState this[string name] { get { return mStates.TryGetValue(name, out AnimationState s) ? s : null; } }
		public void AddClip(AnimationClip clip, string newName) { mStates[newName] = new AnimationState { name = newName, clip = clip }; }
		public bool Play(string animation)
		{
			AnimationState state = this[animation];
			if (state == null)
			{
				Debug.LogWarning("The animation state " + animation + " could not be played because it couldn't be found!");
				return false;
			}
			Stop();
			state.enabled = true;
			return true;
		}
		public void Stop()
		{
			foreach (AnimationState s in mStates.Values) s.enabled = false;
		}

		internal override void CopyFrom(Component source, Dictionary<Object, Object> map)
		{
			foreach (AnimationState s in ((Animation)source).mStates.Values)
				mStates[s.name] = new AnimationState { name = s.name, clip = s.clip, speed = s.speed, enabled = s.enabled };
		}
	}

	public class AudioClip : Object
	{
		int mSamples, mFrequency;

		public float length { get { return mFrequency > 0 ? mSamples / (float)mFrequency : 0f; } }
		public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
		{
			// Ignores channels and stream and keeps no sample data, so length comes only from the
			// sample count and the frequency.
			return new AudioClip { name = name, mSamples = lengthSamples, mFrequency = frequency };
		}
	}

	/// Reads file:// URLs at once; yielding it waits one frame.
	public class WWW
	{
		/// <summary>
		/// Reads the file synchronously in the constructor, unlike Unity's WWW, which downloads any
		/// supported URL in the background.
		/// </summary>
		public WWW(string url)
		{
			if (!url.StartsWith("file://")) { error = "The stand-in reads only file:// URLs: " + url; return; }
			string path = url.Substring(7);
			if (path.StartsWith("/")) path = "/" + path.TrimStart('/');
			if (path.Length > 2 && path[2] == ':') path = path.Substring(1);
			byte[] bytes;
			try { bytes = File.ReadAllBytes(path); }
			catch (Exception) { error = "Couldn't open file " + path; return; }
			texture = Texture2D.Decode(bytes);
			if (texture == null) error = "Couldn't decode the image " + path;
		}

		public string error { get; }
		public Texture2D texture { get; }
	}

	/// Immediate-mode GUI: draws nothing; Button and TextField answer what StandIn queued for this frame.
	public sealed class GUI
	{
		internal static readonly List<string> sPendingClicks = new List<string>();
		internal static readonly Dictionary<string, string> sPendingText = new Dictionary<string, string>();
		static readonly List<string> sClicks = new List<string>();
		static readonly Dictionary<string, string> sText = new Dictionary<string, string>();

		public static Color backgroundColor { get; set; } = Color.white;

		public static bool Button(Rect position, string text) { return text != null && sClicks.Remove(text); }
		public static bool Button(Rect position, Texture image) { return image != null && sClicks.Remove(image.name); }
		public static void Label(Rect position, string text) { }
		public static void Label(Rect position, Texture image) { }
		public static string TextField(Rect position, string text)
		{
			return text != null && sText.Remove(text, out string typed) ? typed : text;
		}
		public static Vector2 BeginScrollView(Rect position, Vector2 scrollPosition, Rect viewRect) { return scrollPosition; }
		public static void EndScrollView() { }

		internal static void BeginFrame()
		{
			sClicks.Clear();
			sClicks.AddRange(sPendingClicks);
			sPendingClicks.Clear();
			sText.Clear();
			foreach (KeyValuePair<string, string> p in sPendingText) sText[p.Key] = p.Value;
			sPendingText.Clear();
		}
		internal static void EndFrame()
		{
			sClicks.Clear();
			sText.Clear();
		}
		internal static void Reset()
		{
			EndFrame();
			sPendingClicks.Clear();
			sPendingText.Clear();
		}
	}

	/// One line per message on standard output, level first; thread-safe.
	public sealed class Debug
	{
		static readonly object sLock = new object();

		static void Write(string level, object message)
		{
			lock (sLock) Console.Out.WriteLine(level + ": " + (message ?? "Null"));
		}
		public static void Log(object message) { Write("Log", message); }
		public static void LogWarning(object message) { Write("Warning", message); }
		public static void LogError(object message) { Write("Error", message); }
		/// <summary>
		/// Writes only the type name and message, without the stack trace Unity logs.
		/// </summary>
		public static void LogException(Exception exception) { Write("Exception", exception.GetType().Name + ": " + exception.Message); }
		/// <summary>
		/// Draws nothing, unlike Unity, which draws the line in the Scene view.
		/// </summary>
		public static void DrawLine(Vector3 start, Vector3 end) { }
		public static void DrawLine(Vector3 start, Vector3 end, Color color) { }
	}

	public sealed class Application
	{
		/// $DISCOVERY_DATA, else ~/.local/share/Discovery; created if missing.
		public static string persistentDataPath
		{
			get
			{
				string path = Environment.GetEnvironmentVariable("DISCOVERY_DATA");
				if (string.IsNullOrEmpty(path))
					path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".local", "share", "Discovery");
				Directory.CreateDirectory(path);
				return path;
			}
		}
		/// <summary>
		/// Only sets StandIn.quitRequested, unlike Unity's Quit, which shuts the player down.
		/// </summary>
		public static void Quit() { StandIn.quitRequested = true; }
	}

	public struct LayerMask
	{
		static readonly Dictionary<string, int> sLayers = new Dictionary<string, int> {
			{ "Default", 0 }, { "TransparentFX", 1 }, { "Ignore Raycast", 2 }, { "Water", 4 }, { "UI", 5 }, { "Icon", 8 } };

		public static int NameToLayer(string layerName) { return sLayers.TryGetValue(layerName, out int l) ? l : -1; }
	}

	public enum TouchScreenKeyboardType { Default = 0 }

	/// The on-screen keyboard; StandIn.TypeKeyboard types into the open one and closes it.
	public class TouchScreenKeyboard
	{
		internal static TouchScreenKeyboard sOpen;

		public string text { get; set; }
		public bool active { get; set; }
		public static TouchScreenKeyboard Open(string text, TouchScreenKeyboardType keyboardType)
		{
			return sOpen = new TouchScreenKeyboard { text = text ?? "", active = true };
		}
	}
}

// Imported by the game but unused: the namespaces only need to exist.
namespace UnityEngine.SceneManagement { internal static class NamespaceAnchor { } }
namespace UnityEngine.UI { internal static class NamespaceAnchor { } }
