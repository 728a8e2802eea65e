// Stand-in for the Unity player loop (UnityEngine): StandIn is stand-in-only API (not Unity's) for the player and tests; Engine keeps the objects.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	/// Stand-in-only API (not Unity's): drives frames, input and the GUI queue.
	public static class StandIn
	{
		public static bool quitRequested { get; internal set; }

		/// Runs one frame of 1/60 s: Start, FixedUpdate, Update, coroutines, LateUpdate, OnGUI, then pending Destroys.
		public static void Frame()
		{
			Engine.sComponents.RemoveAll(c => c.mDestroyed);
			Engine.sObjects.RemoveAll(o => o.mDestroyed);
			Time.BeginFrame();
			Input.BeginFrame();
			GUI.BeginFrame();
			Component[] all = Engine.sComponents.ToArray();
			foreach (Component c in all)
				if (c is MonoBehaviour mb && !mb.mStarted && mb.IsRunning)
				{
					mb.mStarted = true;
					if (Engine.Call(mb, "Start") is IEnumerator routine) mb.StartCoroutine(routine);
				}
			// FixedUpdate runs exactly once per frame, just before Update. Unity instead runs it
			// zero or more times per frame to keep pace with its fixed time step.
			Engine.RunAll(all, "FixedUpdate");
			Engine.RunAll(all, "Update");
			Engine.StepCoroutines();
			Engine.RunAll(all, "LateUpdate");
			// OnGUI is called once per frame here. Unity calls it once for each GUI event, which
			// includes a layout and a repaint event every frame.
			Engine.RunAll(Engine.sComponents.ToArray(), "OnGUI");
			GUI.EndFrame();
			// Typed text is read while the keyboard is open in this frame; then it is done.
			if (sTyped != null) { sTyped.active = false; sTyped = null; TouchScreenKeyboard.sOpen = null; }
			Engine.ProcessDestroys();
		}

		public static void SetKey(KeyCode key, bool down) { Input.SetKey(key, down); }
		public static void SetMouseButton(int button, bool down) { Input.SetMouseButton(button, down); }
		public static void SetMousePosition(Vector3 position) { Input.sMousePosition = position; }
		public static void SetAxis(string name, float value) { Input.sAxes[name] = value; }
		/// GUI.Button(rect, text) (or a texture button whose texture has that name) returns true once in the next frame's OnGUI.
		public static void ClickGuiButton(string text) { GUI.sPendingClicks.Add(text); }
		public static void SetGuiTextField(string oldText, string newText) { GUI.sPendingText[oldText] = newText; }
		public static void TypeKeyboard(string text)
		{
			TouchScreenKeyboard kb = TouchScreenKeyboard.sOpen;
			if (kb == null) return;
			kb.text = text;
			sTyped = kb;
		}
		static TouchScreenKeyboard sTyped;

		/// An asset GameObject: not in the scene, no life-cycle calls; Instantiate it for a live copy.
		public static GameObject NewPrefab(string name) { return new GameObject(name, true); }

		/// OnApplicationQuit to every live component.
		public static void Quit()
		{
			quitRequested = true;
			foreach (Component c in Engine.sComponents.ToArray())
				if (c.IsLive) Engine.Call(c, "OnApplicationQuit");
		}

		/// Forgets every object, coroutine, input (the InControl device too), GUI queue and the time.
		public static void Reset()
		{
			foreach (GameObject go in Engine.sObjects) go.mDestroyed = true;
			foreach (Component c in Engine.sComponents) c.mDestroyed = true;
			Engine.sObjects.Clear();
			Engine.sComponents.Clear();
			Engine.sCoroutines.Clear();
			Engine.sPendingDestroy.Clear();
			Camera.sCameras.Clear();
			Input.Reset();
			InControl.InputManager.Reset();
			GUI.Reset();
			Time.Reset();
			TouchScreenKeyboard.sOpen = null;
			sTyped = null;
			RenderTexture.active = null;
			quitRequested = false;
		}
	}

	/// The stand-in engine's object registry, message calls, serializer rules and cloning.
	internal static class Engine
	{
		internal static readonly List<GameObject> sObjects = new List<GameObject>();
		internal static readonly List<Component> sComponents = new List<Component>();
		internal static readonly List<Coroutine> sCoroutines = new List<Coroutine>();
		internal static readonly List<KeyValuePair<Object, float>> sPendingDestroy = new List<KeyValuePair<Object, float>>();
		[ThreadStatic] internal static GameObject sAttaching;

		static readonly Dictionary<(Type, string, bool), MethodInfo> sMethods = new Dictionary<(Type, string, bool), MethodInfo>();
		static readonly Dictionary<Type, FieldInfo[]> sFields = new Dictionary<Type, FieldInfo[]>();

		#region Messages
		/// The instance method of that name (any access level, base classes too) taking no argument, or one when allowArg.
		internal static MethodInfo FindMethod(Type type, string name, bool allowArg)
		{
			lock (sMethods)
			{
				if (sMethods.TryGetValue((type, name, allowArg), out MethodInfo m)) return m;
				const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
				for (Type t = type; t != null && m == null; t = t.BaseType)
					foreach (MethodInfo mi in t.GetMethods(flags))
					{
						int n = mi.GetParameters().Length;
						if (mi.Name == name && !mi.IsGenericMethodDefinition && (n == 0 || (n == 1 && allowArg)) && (m == null || n == 0)) m = mi;
					}
				sMethods[(type, name, allowArg)] = m;
				return m;
			}
		}

		/// Calls the message method of that name if the component has one; exceptions are logged, as Unity does.
		internal static object Call(Component c, string name, object arg = null, bool hasArg = false)
		{
			MethodInfo m = FindMethod(c.GetType(), name, hasArg);
			if (m == null) return null;
			try
			{
				return m.Invoke(c, m.GetParameters().Length == 0 ? null : new[] { arg });
			}
			catch (TargetInvocationException e)
			{
				Debug.LogException(e.InnerException);
				return null;
			}
		}

		internal static void RunAll(Component[] all, string message)
		{
			foreach (Component c in all)
				if (c is MonoBehaviour mb && mb.mStarted && mb.IsRunning) Call(mb, message);
		}
		#endregion

		#region Coroutines
		internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
		{
			Coroutine co = new Coroutine { mOwner = owner, mStartFrame = Time.frameCount };
			co.mStack.Push(routine);
			if (Step(co)) sCoroutines.Add(co);
			return co;
		}

		/// Runs the coroutine to its next wait; false when it has ended.
		static bool Step(Coroutine co)
		{
			while (true)
			{
				if (co.mWaitFor != null)
				{
					if (!co.mWaitFor.mDone) return true;
					co.mWaitFor = null;
				}
				IEnumerator top = co.mStack.Peek();
				bool more;
				try { more = top.MoveNext(); }
				catch (Exception e) { Debug.LogException(e); more = false; co.mStack.Clear(); }
				if (!more)
				{
					if (co.mStack.Count > 0) co.mStack.Pop();
					if (co.mStack.Count == 0) { co.mDone = true; return false; }
					continue;
				}
				object cur = top.Current;
				if (cur is IEnumerator sub) { co.mStack.Push(sub); continue; }
				if (cur is Coroutine other) co.mWaitFor = other;
				return true;
			}
		}

		internal static void StepCoroutines()
		{
			foreach (Coroutine co in sCoroutines.ToArray())
			{
				if (co.mDone) continue;
				if (!co.mOwner.IsLive) co.mDone = true;
				else if (co.mStartFrame < Time.frameCount && !Step(co)) co.mDone = true;
			}
			sCoroutines.RemoveAll(co => co.mDone);
		}
		#endregion

		#region Destroy
		internal static void ProcessDestroys()
		{
			float now = Time.time;
			List<KeyValuePair<Object, float>> due = sPendingDestroy.FindAll(p => p.Value <= now);
			sPendingDestroy.RemoveAll(p => p.Value <= now);
			foreach (KeyValuePair<Object, float> p in due) DestroyNow(p.Key);
		}

		internal static void DestroyNow(Object obj)
		{
			if ((object)obj == null || obj.mDestroyed) return;
			if (obj is GameObject go)
			{
				if (go.mLive)
				{
					go.mLive = false;
					foreach (Component c in go.mComponents.ToArray()) c.Deactivate();
				}
				foreach (Transform child in go.transform.mChildren.ToArray()) DestroyNow(child.gameObject);
				foreach (Component c in go.mComponents.ToArray()) DestroyComponent(c);
				go.transform.mParent?.mChildren.Remove(go.transform);
				go.transform.mParent = null;
				go.mDestroyed = true;
			}
			else if (obj is Component comp)
			{
				if (comp is Transform) { Debug.LogError("Can't destroy Transform component of '" + comp.name + "'."); return; }
				comp.Deactivate();
				DestroyComponent(comp);
				comp.gameObject.mComponents.Remove(comp);
			}
			else
				obj.mDestroyed = true;
		}

		static void DestroyComponent(Component c)
		{
			if (c.mAwoken) Call(c, "OnDestroy");
			c.mDestroyed = true;
			foreach (Coroutine co in sCoroutines)
				if (co.mOwner == (object)c) co.mDone = true;
		}
		#endregion

		#region Serializer
		/// Creates a component of the type attached to the object (its field initializers and constructor run).
		internal static Component Construct(Type type, GameObject go)
		{
			GameObject previous = sAttaching;
			sAttaching = go;
			try { return (Component)Activator.CreateInstance(type, true); }
			catch (TargetInvocationException e) { throw e.InnerException; }
			finally { sAttaching = previous; }
		}

		/// The fields Unity serializes: public or [SerializeField], not static, readonly or [NonSerialized], of a serializable type.
		internal static FieldInfo[] SerializedFields(Type type)
		{
			lock (sFields)
			{
				if (sFields.TryGetValue(type, out FieldInfo[] cached)) return cached;
				List<FieldInfo> list = new List<FieldInfo>();
				for (Type t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(object); t = t.BaseType)
				{
					if (t.Assembly == typeof(Engine).Assembly && t.Namespace == "UnityEngine") continue;
					foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
						if (!f.IsInitOnly && !f.IsNotSerialized && (f.IsPublic || f.IsDefined(typeof(SerializeField), true)) && IsSerializable(f.FieldType, true))
							list.Add(f);
				}
				return sFields[type] = list.ToArray();
			}
		}

		static bool IsSerializable(Type t, bool allowCollection)
		{
			if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)) return true;
			if (t.IsArray) return allowCollection && t.GetArrayRank() == 1 && IsSerializable(t.GetElementType(), false);
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return allowCollection && IsSerializable(t.GetGenericArguments()[0], false);
			if (t.IsValueType && t.Namespace == "UnityEngine" && t.Assembly == typeof(Engine).Assembly) return true;
			return IsSerializableClass(t) || (t.IsValueType && t.IsSerializable && t.Assembly != typeof(object).Assembly);
		}
		static bool IsSerializableClass(Type t)
		{
			return t.IsClass && !t.IsAbstract && !t.IsGenericType && t.IsSerializable && t.Assembly != typeof(object).Assembly
				&& !typeof(Delegate).IsAssignableFrom(t) && t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null;
		}

		/// Null serialized strings, lists, arrays and [Serializable] class instances become empty ones.
		internal static void FillSerializedDefaults(object obj, int depth)
		{
			foreach (FieldInfo f in SerializedFields(obj.GetType()))
			{
				Type t = f.FieldType;
				if (t.IsValueType || typeof(Object).IsAssignableFrom(t) || f.GetValue(obj) != null) continue;
				if (t == typeof(string)) f.SetValue(obj, "");
				else if (t.IsArray) f.SetValue(obj, Array.CreateInstance(t.GetElementType(), 0));
				else if (t.IsGenericType) f.SetValue(obj, Activator.CreateInstance(t));
				else if (depth < 7)
				{
					object inst = Activator.CreateInstance(t, true);
					FillSerializedDefaults(inst, depth + 1);
					f.SetValue(obj, inst);
				}
			}
		}
		#endregion

		#region Instantiate
		/// Clones the whole hierarchy of the original; references inside it point at the clones.
		internal static Object Clone(Object original, Action<Transform> pose)
		{
			if ((object)original == null || original.mDestroyed) throw new ArgumentException("The Object you want to instantiate is null.");
			// Only GameObjects and Components can be cloned here. Unity's Instantiate also clones
			// other Object types such as materials and meshes, which throw an ArgumentException in
			// this stub.
			if (!(original is GameObject) && !(original is Component))
				throw new ArgumentException("The stand-in instantiates GameObjects and Components only, not " + original.GetType().Name + ".");
			GameObject srcRoot = original as GameObject ?? ((Component)original).gameObject;
			Dictionary<Object, Object> map = new Dictionary<Object, Object>();
			GameObject root = CloneObject(srcRoot, null, map);
			root.name = srcRoot.name + "(Clone)";
			root.transform.mLocalPosition = srcRoot.transform.position;
			root.transform.mLocalRotation = srcRoot.transform.rotation;
			foreach (KeyValuePair<Object, Object> pair in map)
				if (pair.Key is Component c) CopyFields(c, (Component)pair.Value, map);
			pose?.Invoke(root.transform);
			root.mAsset = false;
			root.RefreshLive();
			return map[original];
		}

		static GameObject CloneObject(GameObject src, Transform parent, Dictionary<Object, Object> map)
		{
			GameObject go = new GameObject(src.name, true);
			map[src] = go;
			map[src.transform] = go.transform;
			go.tag = src.tag;
			go.layer = src.layer;
			go.mActiveSelf = src.mActiveSelf;
			Transform t = go.transform, st = src.transform;
			if (parent != null) { t.mParent = parent; parent.mChildren.Add(t); go.mAsset = false; }
			t.mLocalPosition = st.mLocalPosition;
			t.mLocalRotation = st.mLocalRotation;
			t.mLocalScale = st.mLocalScale;
			foreach (Component c in src.mComponents)
				if (!(c is Transform)) map[c] = go.AddComponentCore(c.GetType(), false);
			foreach (Transform child in st.mChildren) CloneObject(child.gameObject, t, map);
			return go;
		}

		static void CopyFields(Component src, Component dst, Dictionary<Object, Object> map)
		{
			if (src is Transform) return;
			if (src is Behaviour sb) ((Behaviour)dst).mEnabled = sb.mEnabled;
			if (src is MonoBehaviour || src.GetType().Namespace != "UnityEngine")
			{
				foreach (FieldInfo f in SerializedFields(src.GetType()))
					f.SetValue(dst, CopyValue(f.GetValue(src), map, 0));
				return;
			}
			dst.CopyFrom(src, map);
		}

		/// The engine's own components: every writable field below Behaviour/Component.
		internal static void CopyEngineFields(Component src, Component dst, Dictionary<Object, Object> map)
		{
			for (Type t = src.GetType(); t != typeof(Behaviour) && t != typeof(Component); t = t.BaseType)
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					if (!f.IsInitOnly) f.SetValue(dst, CopyValue(f.GetValue(src), map, 0));
		}

		/// Lists and arrays get new containers, [Serializable] class instances are copied as Unity's serializer does, references are remapped.
		static object CopyValue(object v, Dictionary<Object, Object> map, int depth)
		{
			if (v == null) return null;
			if (v is Object o) return map.TryGetValue(o, out Object clone) ? clone : o;
			Type t = v.GetType();
			if (v is Array arr)
			{
				Array copy = Array.CreateInstance(t.GetElementType(), arr.Length);
				for (int i = 0; i < arr.Length; i++) copy.SetValue(CopyValue(arr.GetValue(i), map, depth), i);
				return copy;
			}
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
			{
				IList copy = (IList)Activator.CreateInstance(t);
				foreach (object e in (IList)v) copy.Add(CopyValue(e, map, depth));
				return copy;
			}
			if (depth < 7 && IsSerializableClass(t))
			{
				object copy = Activator.CreateInstance(t, true);
				foreach (FieldInfo f in SerializedFields(t)) f.SetValue(copy, CopyValue(f.GetValue(v), map, depth + 1));
				return copy;
			}
			return v;
		}

		#endregion
	}
}
