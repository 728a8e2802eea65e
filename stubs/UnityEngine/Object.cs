// Stand-in for Unity's Object, GameObject, Component, Behaviour, MonoBehaviour and attributes (UnityEngine): objects and their life cycle.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	public class Object
	{
		internal bool mDestroyed;
		string mName = "";

		public string name
		{
			get { return this is Component c && c.gameObject != null ? c.gameObject.name : mName; }
			set { if (this is Component c && c.gameObject != null) c.gameObject.name = value; else mName = value; }
		}

		static bool IsNull(Object o) { return (object)o == null || o.mDestroyed; }
		public static bool operator ==(Object a, Object b)
		{
			bool an = IsNull(a), bn = IsNull(b);
			return an || bn ? an && bn : ReferenceEquals(a, b);
		}
		public static bool operator !=(Object a, Object b) { return !(a == b); }
		public static implicit operator bool(Object o) { return !IsNull(o); }
		public override bool Equals(object o) { return o is Object other ? this == other : o == null && mDestroyed; }
		public override int GetHashCode() { return System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(this); }
		public override string ToString() { return name + " (" + GetType().FullName + ")"; }

		/// Destroyed at the end of the frame (or after t seconds).
		public static void Destroy(Object obj) { Destroy(obj, 0f); }
		public static void Destroy(Object obj, float t)
		{
			if ((object)obj != null) Engine.sPendingDestroy.Add(new KeyValuePair<Object, float>(obj, Time.time + t));
		}
		public static void DestroyImmediate(Object obj) { Engine.DestroyNow(obj); }

		public static Object Instantiate(Object original) { return Engine.Clone(original, null); }
		public static T Instantiate<T>(T original) where T : Object { return (T)Engine.Clone(original, null); }
		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
		{
			return Engine.Clone(original, t => { t.position = position; t.rotation = rotation; });
		}

		public static Object FindObjectOfType(Type type) { return Live(type).FirstOrDefault(); }
		public static T FindObjectOfType<T>() where T : Object { return (T)FindObjectOfType(typeof(T)); }
		public static T[] FindObjectsOfType<T>() where T : Object { return Live(typeof(T)).Cast<T>().ToArray(); }
		public static Object[] FindObjectsOfType(Type type) { return Live(type).ToArray(); }

		/// Live (active, in-scene) objects of the type.
		internal static IEnumerable<Object> Live(Type type)
		{
			if (type.IsAssignableFrom(typeof(GameObject)))
				foreach (GameObject go in Engine.sObjects)
					if (go.mLive) yield return go;
			foreach (Component c in Engine.sComponents)
				if (c.IsLive && type.IsInstanceOfType(c)) yield return c;
		}
	}

	public sealed class GameObject : Object
	{
		internal readonly List<Component> mComponents = new List<Component>();
		internal bool mActiveSelf = true, mLive, mAsset;
		readonly Transform mTransform;

		public GameObject() : this("New Game Object") { }
		public GameObject(string name) : this(name, false) { }
		public GameObject(string name, params Type[] components) : this(name, false)
		{
			foreach (Type t in components) AddComponent(t);
		}
		internal GameObject(string name, bool asset)
		{
			this.name = name;
			mAsset = asset;
			Engine.sObjects.Add(this);
			mTransform = (Transform)AddComponentCore(typeof(Transform), false);
			mLive = !asset;
		}

		public Transform transform { get { return mTransform; } }
		public string tag { get; set; } = "Untagged";
		public int layer { get; set; }
		public bool activeSelf { get { return mActiveSelf; } }
		public bool activeInHierarchy
		{
			get { return mActiveSelf && (mTransform.mParent == null || mTransform.mParent.gameObject.activeInHierarchy); }
		}

		public void SetActive(bool value)
		{
			if (value == mActiveSelf) return;
			mActiveSelf = value;
			RefreshLive();
		}

		/// Runs Awake/OnEnable or OnDisable on this object and its children whose "live" state changed.
		/// Live: active, not destroyed, under a live parent or, at the root, not an asset.
		internal void RefreshLive()
		{
			Transform p = mTransform.mParent;
			bool live = !mDestroyed && mActiveSelf && (p == null ? !mAsset : p.gameObject.mLive);
			if (live != mLive)
			{
				mLive = live;
				foreach (Component c in mComponents.ToArray())
				{
					if (mLive != live) break;
					if (live) c.Activate(); else c.Deactivate();
				}
			}
			foreach (Transform child in mTransform.mChildren.ToArray())
				child.gameObject.RefreshLive();
		}

		public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }
		public Component AddComponent(Type type) { return AddComponentCore(type, true); }

		internal Component AddComponentCore(Type type, bool setup)
		{
			if (setup)
				foreach (RequireComponent req in type.GetCustomAttributes(typeof(RequireComponent), true))
					foreach (Type t in new[] { req.m_Type0, req.m_Type1 })
						if (t != null && GetComponent(t) == null) AddComponent(t);
			Component c = Engine.Construct(type, this);
			mComponents.Add(c);
			Engine.sComponents.Add(c);
			if (setup)
			{
				Engine.FillSerializedDefaults(c, 0);
				if (mLive) c.Activate();
			}
			return c;
		}

		public Component GetComponent(Type type)
		{
			foreach (Component c in mComponents)
				if (type.IsInstanceOfType(c)) return c;
			return null;
		}
		public T GetComponent<T>() where T : Component
		{
			foreach (Component c in mComponents)
				if (c is T t) return t;
			return null;
		}
		public T GetComponentInChildren<T>() where T : Component { return GetComponentInChildren<T>(false); }
		public T GetComponentInChildren<T>(bool includeInactive) where T : Component
		{
			if (!includeInactive && !activeInHierarchy) return null;
			T found = GetComponent<T>();
			if (found != null) return found;
			foreach (Transform child in mTransform.mChildren)
			{
				found = child.gameObject.GetComponentInChildren<T>(includeInactive);
				if (found != null) return found;
			}
			return null;
		}
		public T[] GetComponentsInChildren<T>() where T : Component { return GetComponentsInChildren<T>(false); }
		public T[] GetComponentsInChildren<T>(bool includeInactive) where T : Component
		{
			List<T> found = new List<T>();
			CollectInChildren(found, includeInactive);
			return found.ToArray();
		}
		void CollectInChildren<T>(List<T> found, bool includeInactive) where T : Component
		{
			if (!includeInactive && !activeInHierarchy) return;
			foreach (Component c in mComponents)
				if (c is T t) found.Add(t);
			foreach (Transform child in mTransform.mChildren)
				child.gameObject.CollectInChildren(found, includeInactive);
		}

		/// Calls the method of that name on every component of this object (any access level).
		public void SendMessage(string methodName, object value)
		{
			// Every component gets the call, whether or not it or its object is active, and a
			// method missing from every component is passed over in silence. Unity differs on
			// both: it sends no messages to inactive objects, and by default it logs an error when
			// no component has the method.
			foreach (Component c in mComponents.ToArray())
				Engine.Call(c, methodName, value, true);
		}

		/// The first live object of that name.
		public static GameObject Find(string name)
		{
			// The name must match an object's whole name. Unlike Unity, a name containing '/' is
			// not read as a path through the hierarchy, so such a search finds nothing unless some
			// object has that exact name.
			return (GameObject)Live(typeof(GameObject)).FirstOrDefault(o => o.name == name);
		}
	}

	public class Component : Object
	{
		internal GameObject mGameObject;
		internal bool mAwoken;

		public Component() { mGameObject = Engine.sAttaching; }

		/// Not destroyed, on a live object.
		internal bool IsLive { get { return !mDestroyed && mGameObject != null && mGameObject.mLive; } }

		public GameObject gameObject { get { return mGameObject; } }
		public Transform transform { get { return mGameObject?.transform; } }
		public Camera camera { get { return GetComponent<Camera>(); } }

		public Component GetComponent(Type type) { return mGameObject.GetComponent(type); }
		public T GetComponent<T>() where T : Component { return mGameObject.GetComponent<T>(); }
		public T GetComponentInChildren<T>() where T : Component { return mGameObject.GetComponentInChildren<T>(false); }
		public T GetComponentInChildren<T>(bool includeInactive) where T : Component { return mGameObject.GetComponentInChildren<T>(includeInactive); }
		public T[] GetComponentsInChildren<T>() where T : Component { return mGameObject.GetComponentsInChildren<T>(false); }
		public T[] GetComponentsInChildren<T>(bool includeInactive) where T : Component { return mGameObject.GetComponentsInChildren<T>(includeInactive); }
		public void SendMessage(string methodName, object value) { mGameObject.SendMessage(methodName, value); }

		/// Copies an engine component's state into this clone (MonoBehaviours are copied by the serializer rules).
		internal virtual void CopyFrom(Component source, Dictionary<Object, Object> map) { Engine.CopyEngineFields(source, this, map); }

		internal virtual void Activate()
		{
			if (mAwoken) return;
			mAwoken = true;
			Engine.Call(this, "Awake");
		}
		internal virtual void Deactivate() { }
	}

	public class Behaviour : Component
	{
		internal bool mEnabled = true, mEnableCalled;

		public bool enabled
		{
			get { return mEnabled; }
			set
			{
				if (mEnabled == value) return;
				mEnabled = value;
				if (!IsLive) return;
				if (value) Activate(); else Deactivate();
			}
		}

		internal override void Activate()
		{
			base.Activate();
			if (mEnabled && !mEnableCalled && IsLive)
			{
				mEnableCalled = true;
				Engine.Call(this, "OnEnable");
			}
		}
		internal override void Deactivate()
		{
			if (!mEnableCalled) return;
			mEnableCalled = false;
			Engine.Call(this, "OnDisable");
		}
	}

	public class MonoBehaviour : Behaviour
	{
		internal bool mStarted;

		internal bool IsRunning { get { return mEnabled && IsLive; } }

		public Coroutine StartCoroutine(IEnumerator routine)
		{
			if (!IsLive)
			{
				Debug.LogError("Coroutine couldn't be started because the game object '" + name + "' is inactive!");
				return null;
			}
			return Engine.StartCoroutine(this, routine);
		}

		/// Starts the coroutine method of that name (any access level) with the argument.
		public Coroutine StartCoroutine(string methodName, object value)
		{
			if (!(Engine.Call(this, methodName, value, true) is IEnumerator routine))
			{
				Debug.LogError("Coroutine '" + methodName + "' couldn't be started!");
				return null;
			}
			return StartCoroutine(routine);
		}
	}

	/// A running coroutine; yield it to wait for its end.
	public sealed class Coroutine
	{
		internal MonoBehaviour mOwner;
		internal readonly Stack<IEnumerator> mStack = new Stack<IEnumerator>();
		internal Coroutine mWaitFor;
		internal int mStartFrame;
		internal bool mDone;
	}

	#region Attributes
	[AttributeUsage(AttributeTargets.Class)]
	public sealed class AddComponentMenu : Attribute
	{
		public AddComponentMenu(string menuName) { componentMenu = menuName; }
		public string componentMenu { get; }
	}

	[AttributeUsage(AttributeTargets.Class)]
	public sealed class ExecuteInEditMode : Attribute { }

	[AttributeUsage(AttributeTargets.Field)]
	public sealed class HideInInspector : Attribute { }

	[AttributeUsage(AttributeTargets.Field)]
	public sealed class SerializeField : Attribute { }

	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
	public sealed class RequireComponent : Attribute
	{
		public Type m_Type0, m_Type1;
		public RequireComponent(Type requiredComponent) { m_Type0 = requiredComponent; }
		public RequireComponent(Type requiredComponent, Type requiredComponent2) { m_Type0 = requiredComponent; m_Type1 = requiredComponent2; }
	}
	#endregion
}
