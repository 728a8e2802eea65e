using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using UnityEngine;
using InControl;

/// <summary>
/// The player's typed commands (listed in README.md), one a line. Objects are found by name (Scene.Find),
/// components and types by class name; members may be dotted paths with [index] steps.
/// </summary>
public static class Commands
{
	const BindingFlags cAll = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static | BindingFlags.DeclaredOnly;
	static readonly CultureInfo sInvariant = CultureInfo.InvariantCulture;
	static Dictionary<string, Type> sTypes = new Dictionary<string, Type>();

	/// <summary>Runs one command line; false when the run ends (quit, or Application.Quit was requested).</summary>
	public static bool Run(string line)
	{
		List<string> a = Split(line);
		if (a.Count == 0)
			return true;
		try
		{
			if (!Execute(a))
				return false;
		}
		catch (Exception e)
		{
			while (e is TargetInvocationException && e.InnerException != null)
				e = e.InnerException;
			Console.WriteLine("Error: " + (e is ArgumentException || e is FormatException ? e.Message : e.GetType().Name + ": " + e.Message));
		}
		return !StandIn.quitRequested;
	}

	static bool Execute(List<string> a)
	{
		switch (a[0])
		{
			case "frames":
				for (int i = int.Parse(Arg(a, 1)); i > 0 && !StandIn.quitRequested; i--)
					StandIn.Frame();
				break;
			case "key":
				KeyCode key = Parse<KeyCode>(Arg(a, 1));
				StandIn.SetKey(key, true);
				StandIn.Frame();
				StandIn.SetKey(key, false);
				break;
			case "hold":
			case "release":
				StandIn.SetKey(Parse<KeyCode>(Arg(a, 1)), a[0] == "hold");
				break;
			case "mouse":
				StandIn.SetMousePosition(new Vector3(float.Parse(Arg(a, 1), sInvariant), float.Parse(Arg(a, 2), sInvariant), 0));
				break;
			case "button":
				StandIn.SetMouseButton(int.Parse(Arg(a, 1)), Arg(a, 2) == "down");
				break;
			case "device":
				Device(Arg(a, 1), Arg(a, 2));
				break;
			case "call":
				Call(Arg(a, 1), Arg(a, 2), Arg(a, 3), a.Skip(4).ToArray());
				break;
			case "set":
				Set(Arg(a, 1), Arg(a, 2), Arg(a, 3), Arg(a, 4));
				break;
			case "get":
				string got = Get(Arg(a, 1), Arg(a, 2), Arg(a, 3));
				Console.WriteLine(a[1] + "." + a[2] + "." + a[3] + " = " + got);
				break;
			case "add":
				GameObject go = Scene.Find(Arg(a, 1));
				if (go == null)
				{
					go = new GameObject(a[1]);
					Scene.Register(go);
				}
				if (Arg(a, 2) != "GameObject")
					go.AddComponent(FindType(a[2]));
				break;
			case "gui":
				StandIn.ClickGuiButton(Arg(a, 1));
				break;
			case "guitext":
				StandIn.SetGuiTextField(Arg(a, 1), Arg(a, 2));
				break;
			case "keyboard":
				StandIn.TypeKeyboard(Arg(a, 1));
				break;
			case "quit":
				return false;
			default:
				throw new ArgumentException("unknown command " + a[0]);
		}
		return true;
	}

	#region commands

	/// <summary>Sets an InControl control; LeftStick and RightStick take "x,y".</summary>
	static void Device(string control, string value)
	{
		InputDevice device = InputManager.ActiveDevice;
		if (control == "LeftStick" || control == "RightStick")
		{
			Vector2 v = (Vector2)Parse(value, typeof(Vector2));
			device.SetControlValue(Parse<InputControlType>(control + "X"), v.x);
			device.SetControlValue(Parse<InputControlType>(control + "Y"), v.y);
		}
		else
			device.SetControlValue(Parse<InputControlType>(control), float.Parse(value, sInvariant));
	}

	/// <summary>
	/// Calls the method with as many parameters as there are arguments whose arguments all parse; a static one
	/// needs no object. Prints what a non-void method returns; a returned coroutine is started on the component.
	/// </summary>
	public static void Call(string objectName, string component, string method, string[] args)
	{
		Type type = FindType(component);
		IEnumerable<MethodInfo> methods = Hierarchy(type).SelectMany(t => t.GetMethods(cAll))
			.Where(m => m.Name == method && m.GetParameters().Length == args.Length)
			.OrderBy(m => m.GetParameters().Count(p => !IsSimple(p.ParameterType)));
		foreach (MethodInfo m in methods)
		{
			object[] values;
			try { values = m.GetParameters().Select((p, i) => Parse(args[i], p.ParameterType)).ToArray(); }
			catch (Exception) { continue; }
			object target = m.IsStatic ? null : Target(objectName, component);
			object result = m.Invoke(target, values);
			if (result is IEnumerator && target is MonoBehaviour)
				((MonoBehaviour)target).StartCoroutine((IEnumerator)result);
			else if (m.ReturnType != typeof(void))
				Console.WriteLine(objectName + "." + component + "." + method + " = " + Format(result));
			return;
		}
		throw new ArgumentException("no method " + component + "." + method + " taking " + args.Length + " argument(s) like " + string.Join(" ", args));
	}

	/// <summary>The value of a member path, formatted as get prints it.</summary>
	public static string Get(string objectName, string component, string member)
	{
		Type type = FindType(component);
		object value = IsStaticPath(type, member) ? null : Target(objectName, component);
		foreach (string step in member.Split('.'))
		{
			value = GetStep(value, type, step);
			type = value != null ? value.GetType() : null;
		}
		return Format(value);
	}

	public static void Set(string objectName, string component, string member, string value)
	{
		Type type = FindType(component);
		SetPath(IsStaticPath(type, member) ? null : Target(objectName, component), type, member.Split('.'), 0, value);
	}

	#endregion

	#region members

	/// <summary>Sets the last step of the path; on the way back, struct values are written into their owners.</summary>
	static object SetPath(object owner, Type type, string[] steps, int index, string value)
	{
		object child;
		if (index == steps.Length - 1)
			child = Parse(value, StepType(owner, type, steps[index]));
		else
		{
			child = GetStep(owner, type, steps[index]);
			if (child == null)
				throw new ArgumentException(steps[index] + " is null");
			child = SetPath(child, child.GetType(), steps, index + 1, value);
			if (!child.GetType().IsValueType)
				return owner;
		}
		SetStep(owner, type, steps[index], child);
		return owner;
	}

	/// <summary>One step "name" or "name[key]".</summary>
	static object GetStep(object owner, Type type, string step)
	{
		if (type == null)
			throw new ArgumentException("null has no member " + step);
		string key;
		object value = GetMember(owner, type, Name(step, out key));
		if (key == null)
			return value;
		if (value is IDictionary)
			return ((IDictionary)value)[Parse(key, DictionaryKey(value))];
		return ((IList)value)[int.Parse(key)];
	}

	/// <summary>Stores value at one step "name" or "name[key]".</summary>
	static void SetStep(object owner, Type type, string step, object value)
	{
		string key;
		string name = Name(step, out key);
		if (key == null)
		{
			SetMember(owner, type, name, value);
			return;
		}
		object collection = GetMember(owner, type, name);
		if (collection is IDictionary)
			((IDictionary)collection)[Parse(key, DictionaryKey(collection))] = value;
		else
			((IList)collection)[int.Parse(key)] = value;
	}

	/// <summary>The type one step holds: the member's, or its collection's element (or dictionary value) type.</summary>
	static Type StepType(object owner, Type type, string step)
	{
		string key;
		string name = Name(step, out key);
		return key == null ? Member(type, name, owner == null).Item2 : ElementType(GetMember(owner, type, name).GetType());
	}

	static Type ElementType(Type collection)
	{
		return collection.IsArray ? collection.GetElementType() : collection.GetGenericArguments().Last();
	}

	static string Name(string step, out string key)
	{
		int open = step.IndexOf('[');
		key = open < 0 ? null : step.Substring(open + 1, step.Length - open - 2);
		return open < 0 ? step : step.Substring(0, open);
	}

	static Type DictionaryKey(object dictionary)
	{
		return dictionary.GetType().GetGenericArguments()[0];
	}

	/// <summary>A field or property of any access, here or in a base type (static when owner is null).</summary>
	public static object GetMember(object owner, Type type, string name)
	{
		MemberInfo m = Member(type, name, owner == null).Item1;
		return m is FieldInfo ? ((FieldInfo)m).GetValue(owner) : ((PropertyInfo)m).GetValue(owner);
	}

	static void SetMember(object owner, Type type, string name, object value)
	{
		MemberInfo m = Member(type, name, owner == null).Item1;
		if (m is FieldInfo)
			((FieldInfo)m).SetValue(owner, value);
		else
			((PropertyInfo)m).SetValue(owner, value);
	}

	/// <summary>The field or property (of any access, here or in a base type) and its type.</summary>
	static Tuple<MemberInfo, Type> Member(Type type, string name, bool isStatic)
	{
		Tuple<MemberInfo, Type> member = TryMember(type, name, isStatic);
		if (member == null)
			throw new ArgumentException("no " + (isStatic ? "static " : "") + "member " + name + " in " + type.Name);
		return member;
	}

	static Tuple<MemberInfo, Type> TryMember(Type type, string name, bool isStatic)
	{
		foreach (Type t in Hierarchy(type))
		{
			FieldInfo f = t.GetField(name, cAll);
			if (f != null && f.IsStatic == isStatic)
				return Tuple.Create((MemberInfo)f, f.FieldType);
			PropertyInfo p = t.GetProperty(name, cAll);
			if (p != null && p.GetIndexParameters().Length == 0 && (p.GetMethod ?? p.SetMethod).IsStatic == isStatic)
				return Tuple.Create((MemberInfo)p, p.PropertyType);
		}
		return null;
	}

	static bool IsStaticPath(Type type, string member)
	{
		string key;
		return TryMember(type, Name(member.Split('.')[0], out key), true) != null;
	}

	static IEnumerable<Type> Hierarchy(Type type)
	{
		for (Type t = type; t != null; t = t.BaseType)
			yield return t;
	}

	#endregion

	#region objects and types

	/// <summary>The component (or, for "GameObject", the object itself) of the named scene object.</summary>
	static object Target(string objectName, string component)
	{
		GameObject go = Scene.Find(objectName);
		if (go == null)
			throw new ArgumentException("no object named " + objectName);
		if (component == "GameObject")
			return go;
		Component c = go.GetComponent(FindType(component));
		if (c == null)
			throw new ArgumentException(objectName + " has no " + component);
		return c;
	}

	/// <summary>A type by full or simple name, from the game, the stand-ins and .NET; components first.</summary>
	public static Type FindType(string name)
	{
		Type type;
		if (!sTypes.TryGetValue(name, out type))
		{
			type = AppDomain.CurrentDomain.GetAssemblies()
				.SelectMany(asm => { try { return asm.GetTypes(); } catch (ReflectionTypeLoadException e) { return e.Types.Where(t => t != null).ToArray(); } })
				.Where(t => t.FullName == name || t.Name == name)
				.OrderBy(t => t.FullName == name ? 0 : 1).ThenBy(t => typeof(Component).IsAssignableFrom(t) ? 0 : 1)
				.FirstOrDefault();
			if (type == null)
				throw new ArgumentException("no type named " + name);
			sTypes[name] = type;
		}
		return type;
	}

	#endregion

	#region values

	static bool IsSimple(Type t)
	{
		return t.IsPrimitive || t.IsEnum || t == typeof(string) || t == typeof(Vector2) || t == typeof(Vector3) || t == typeof(Color);
	}

	static T Parse<T>(string text)
	{
		return (T)Parse(text, typeof(T));
	}

	/// <summary>Text as a value of type t: numbers, true/false, enum names, strings, x,y[,z] vectors, r,g,b[,a]
	/// colours, scene objects and their components by name, null; lists and arrays as items split by ';'.</summary>
	public static object Parse(string text, Type t)
	{
		if (t == typeof(string) || t == typeof(object))
			return text;
		if (text == "null" && !t.IsValueType)
			return null;
		if (t.IsEnum)
			return Enum.Parse(t, text, true);
		if (t.IsArray || (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)))
		{
			Type element = ElementType(t);
			string[] parts = text.Length == 0 ? new string[0] : text.Split(';');
			IList list = (IList)Activator.CreateInstance(t.IsArray ? typeof(List<>).MakeGenericType(element) : t);
			foreach (string part in parts)
				list.Add(Parse(part, element));
			if (!t.IsArray)
				return list;
			Array array = Array.CreateInstance(element, list.Count);
			list.CopyTo(array, 0);
			return array;
		}
		if (t == typeof(Vector3) || t == typeof(Vector2) || t == typeof(Color))
		{
			float[] f = text.Split(',').Select(s => float.Parse(s, sInvariant)).ToArray();
			if (t == typeof(Vector2))
				return new Vector2(f[0], f[1]);
			if (t == typeof(Vector3))
				return new Vector3(f[0], f[1], f.Length > 2 ? f[2] : 0);
			return new Color(f[0], f[1], f[2], f.Length > 3 ? f[3] : 1);
		}
		if (typeof(GameObject) == t || typeof(Component).IsAssignableFrom(t))
		{
			GameObject go = Scene.Find(text);
			if (go == null)
				throw new ArgumentException("no object named " + text);
			object value = t == typeof(GameObject) ? (object)go : go.GetComponent(t);
			if (value == null)
				throw new ArgumentException(text + " has no " + t.Name);
			return value;
		}
		return Convert.ChangeType(text, t, sInvariant);
	}

	/// <summary>A value as get prints it: collections as their items (up to 20) or their count.</summary>
	public static string Format(object value)
	{
		if (value == null || (value is UnityEngine.Object && (UnityEngine.Object)value == null))
			return "null";
		if (value is bool)
			return (bool)value ? "true" : "false";
		if (value is string || value is UnityEngine.Object)
			return value.ToString();
		if (value is IEnumerable)
		{
			List<object> items = ((IEnumerable)value).Cast<object>().ToList();
			return items.Count > 20 ? items.Count + " items" : "[" + string.Join(", ", items.Select(Format)) + "]";
		}
		return value is IFormattable ? ((IFormattable)value).ToString(null, sInvariant) : value.ToString();
	}

	/// <summary>Words split at blanks; double quotes keep blanks inside one word; a word starting with # ends the line.</summary>
	static List<string> Split(string line)
	{
		List<string> words = new List<string>();
		StringBuilder word = null;
		bool quoted = false;
		foreach (char c in line)
		{
			if (c == '#' && !quoted && word == null)
				break;
			if (c == '"')
			{
				quoted = !quoted;
				word = word ?? new StringBuilder();
			}
			else if (char.IsWhiteSpace(c) && !quoted)
			{
				if (word != null)
					words.Add(word.ToString());
				word = null;
			}
			else
				(word = word ?? new StringBuilder()).Append(c);
		}
		if (word != null)
			words.Add(word.ToString());
		return words;
	}

	static string Arg(List<string> a, int index)
	{
		if (index >= a.Count)
			throw new ArgumentException(a[0] + ": missing argument " + index);
		return a[index];
	}

	#endregion
}
