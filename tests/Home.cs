using System;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using UnityEngine;
using Xunit;

// The scripts keep their state in statics, as they do in the engine: one scene at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>HOME in a temporary folder for the whole run: settings, credentials and downloads go there.</summary>
static class Home
{
	public static readonly string Folder = Directory.CreateTempSubdirectory("home").FullName;
	public static string Settings => Path.Combine(Folder, "Appdata", "LocalLow", "ZendeRen", "DarkLauncher", "darklauncher", "settings.json");

	[ModuleInitializer]
	internal static void Init() => Environment.SetEnvironmentVariable("HOME", Folder);

	/// <summary>The number of the first screen line that holds text, as the console shows it.</summary>
	public static int Line(PlayerLoop loop, string text) => ConsoleScreen.Lines(loop).FindIndex(line => line.Contains(text)) + 1;

	public static bool Shows(PlayerLoop loop, string text) => ConsoleScreen.Lines(loop).Any(line => line.Contains(text));

	/// <summary>Types the commands as a user would and lets the loop run them.</summary>
	public static void Send(PlayerLoop loop, params string[] lines)
	{
		foreach (var line in lines) ConsoleScreen.Send(line);
		loop.Frame();
	}
}
