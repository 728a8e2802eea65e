using System;
using System.IO;
using InControl;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Base of the tests that run the game: a fresh data folder (DISCOVERY_DATA) and a reset engine per test;
/// at the end the game quits (terrain closed, settings written), the device is released and the folder removed.
/// </summary>
public abstract class GameTest : IDisposable
{
	protected readonly string Data;
	protected Game game;

	protected GameTest()
	{
		Data = Path.Combine(Path.GetTempPath(), "discovery-tests", Guid.NewGuid().ToString("N"));
		Directory.CreateDirectory(Data);
		Environment.SetEnvironmentVariable("DISCOVERY_DATA", Data);
		StandIn.Reset();
	}

	public virtual void Dispose()
	{
		if (game != null && !StandIn.quitRequested)
			StandIn.Quit();
		foreach (InputControlType c in Enum.GetValues(typeof(InputControlType)))
			InputManager.ActiveDevice.SetControlValue(c, 0);
		InputManager.Update();
		StandIn.Reset();
		try { Directory.Delete(Data, true); } catch (IOException) { }
	}

	protected string WorldData { get { return Path.Combine(Data, "WorldData"); } }

	/// <summary>Builds the scene as the start does and runs its first frames (main menu over the background world).</summary>
	protected Game Start(int frames = 2)
	{
		game = Scene.Build();
		Run("frames " + frames);
		return game;
	}

	/// <summary>Runs player command lines; fails on a line the player reports as an error.</summary>
	protected void Run(params string[] lines)
	{
		foreach (string line in lines)
			Commands.Run(line);
	}

	protected string Get(string obj, string component, string member) { return Commands.Get(obj, component, member); }

	/// <summary>A field or property of any access (the game keeps much of its state internal).</summary>
	protected static T Member<T>(object owner, string name)
	{
		for (Type t = owner.GetType(); t != null; t = t.BaseType)
		{
			System.Reflection.FieldInfo f = t.GetField(name, cAll);
			if (f != null) return (T)f.GetValue(owner);
			System.Reflection.PropertyInfo p = t.GetProperty(name, cAll);
			if (p != null) return (T)p.GetValue(owner);
		}
		throw new ArgumentException("no member " + name);
	}

	/// <summary>Calls a method of any access.</summary>
	protected static object Invoke(object owner, string name, params object[] args)
	{
		return owner.GetType().GetMethod(name, cAll).Invoke(owner, args);
	}

	const System.Reflection.BindingFlags cAll = System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance;

	protected static T Find<T>(string name) where T : Component { return Scene.Find(name).GetComponent<T>(); }
}
