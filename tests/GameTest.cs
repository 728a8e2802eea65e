using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Base of the tests: a fresh data folder (DISCOVERY_DATA) and a reset engine per test; the game is built and driven
/// as the start does (Scene.Build, Commands.Run). At the end the game quits (terrain closed, settings written), the
/// engine (with its input device) is reset and the folder removed.
/// </summary>
public abstract class GameTest : IDisposable
{
	static readonly Regex sCommandFailed = new Regex(@"^Error: (no |unknown command|\w+Exception: )|: missing argument", RegexOptions.Multiline);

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
		if (game != null)
			StandIn.Quit();
		StandIn.Reset();
		try { Directory.Delete(Data, true); } catch (IOException) { }
	}

	protected string WorldData { get { return Path.Combine(Data, "WorldData"); } }
	protected BlockTerrain Terrain { get { return game.terrain; } }

	#region driving

	/// <summary>Builds the scene as the start does and runs its first frames (main menu over the background world).</summary>
	protected Game Start(int frames = 2)
	{
		game = Scene.Build();
		Run("frames " + frames);
		return game;
	}

	/// <summary>Runs player command lines; a line the player cannot run (or whose call throws) fails the test.</summary>
	protected void Run(params string[] lines)
	{
		TextWriter console = Console.Out;
		foreach (string line in lines)
		{
			StringWriter output = new StringWriter();
			Console.SetOut(output);
			try { Commands.Run(line); }
			finally { Console.SetOut(console); }
			console.Write(output.ToString());
			Assert.False(sCommandFailed.IsMatch(output.ToString()), "'" + line + "' failed: " + output);
		}
	}

	protected void Click(string button) { Run("call " + button + " UIButton OnClick"); }

	/// <summary>Presses and releases a device control (LeftBumper places, RightBumper removes).</summary>
	protected void Press(string control) { Run("device " + control + " 1", "frames 1", "device " + control + " 0", "frames 1"); }

	/// <summary>Moves the mouse down so the player looks down by that many degrees (at sensitivity 1).</summary>
	protected void LookDown(int degrees) { Run("mouse 0 0", "frames 1", "mouse 0 " + (-10 * degrees), "frames 1"); }

	/// <summary>
	/// Enters a new world through the menus as a player does: world list, new world, name, seed, generator
	/// (Terrain_Basic, Terrain_Extended or Terrain_Flat), start. forceCompletion makes the load finish the chunks
	/// around the player at once.
	/// </summary>
	protected void EnterNewWorld(string name, int seed = 1, string generator = "Terrain_Flat")
	{
		if (game == null)
			Start();
		Click("PlayButton");
		Click("NewWorldButton");
		Run("set NameInput UIInput value " + name, "set SeedInput UIInput value " + seed);
		while (Find<UILabel>("GenerationToggleLabel").text != generator)
			Click("GenerationToggle");
		Run("set Game Game forceCompletion true");
		Click("StartButton");
		Run("frames 2");
	}

	/// <summary>Runs frames until the terrain has no chunk work left (at most 300).</summary>
	protected void Settle()
	{
		for (int i = 0; i < 300 && Terrain.Loading; i++)
			Run("frames 1");
	}

	/// <summary>From the main menu: picks the world in the list, opens its details and starts it.</summary>
	protected void EnterSavedWorld(string name)
	{
		Click("PlayButton");
		Click(SlotOf(name));
		Click("LoadButton");
		Run("set Game Game forceCompletion true");
		Click("StartButton");
		Run("frames 2");
	}

	/// <summary>The world-list slot button showing that world's name.</summary>
	protected string SlotOf(string world)
	{
		for (int i = 0; i < 6; i++)
			if (Find<LevelButton>("Slot" + i).fileName.EndsWith(world + ".dcdi") && Find<UIButton>("Slot" + i).isEnabled)
				return "Slot" + i;
		throw new ArgumentException("no slot shows " + world);
	}

	#endregion

	#region reading

	protected int Block(float x, float y, float z) { return Terrain.GetBlock(new Vector3(x, y, z)); }

	protected static void Near(Vector3 expected, Vector3 actual, float tolerance = 0.01f)
	{
		Assert.True(Vector3.Distance(expected, actual) <= tolerance, "expected " + expected + " but was " + actual);
	}

	protected static bool Active(string name) { return Scene.Find(name).activeInHierarchy; }

	protected static T Find<T>(string name) where T : Component { return Scene.Find(name).GetComponent<T>(); }

	/// <summary>A field or property of any access (the game keeps much of its state internal).</summary>
	protected static T Member<T>(object owner, string name) { return (T)Commands.GetMember(owner, owner.GetType(), name); }

	protected Dictionary<long, Chunk> Chunks { get { return Member<Dictionary<long, Chunk>>(Terrain, "mChunkHashMap"); } }

	/// <summary>The saved project of a world, read by the game's own loader.</summary>
	protected static DiscoveryProject LoadProject(string world)
	{
		DiscoveryProject project = new DiscoveryProject();
		Assert.True(project.Load(world), "cannot load " + world);
		return project;
	}

	#endregion
}
