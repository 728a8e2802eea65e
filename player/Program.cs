using System;
using System.Globalization;
using System.IO;
using UnityEngine;

/// <summary>
/// The start: a console stand-in for the Unity player. Builds the scene, then runs the commands read from
/// standard input (or the file named on the command line) until quit or the end of the input.
/// </summary>
public static class Program
{
	public static int Main(string[] args)
	{
		CultureInfo.DefaultThreadCurrentCulture = CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
		TextReader input = args.Length > 0 ? File.OpenText(args[0]) : Console.In;
		Scene.Build();
		string line;
		while ((line = input.ReadLine()) != null && Commands.Run(line))
		{
		}
		StandIn.Quit();
		// The terrain's worker threads are stopped at quit; exiting here also ends any left by a failure.
		Environment.Exit(0);
		return 0;
	}
}
