// Stand-in for the SFB file-dialog plug-in: a prompt on the console that reads the answer from the
// same input as the console screen's commands. An empty answer cancels.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace SFB
{
	public static class StandaloneFileBrowser
	{
		public static string[] OpenFilePanel(string title, string directory, string extension, bool multiselect)
		{
			Console.WriteLine($"{title} ({(extension == "" ? "tous les fichiers" : extension)}) : " +
				(multiselect ? "un chemin par ligne, puis une ligne vide" : "chemin, ou ligne vide pour annuler"));
			var paths = new List<string>();
			for (string line; (line = ConsoleScreen.ReadLine()) is { Length: > 0 };)
			{
				paths.Add(line);
				if (!multiselect) break;
			}
			return paths.ToArray();
		}

		public static void OpenFilePanelAsync(string title, string directory, string extension, bool multiselect, Action<string[]> cb) =>
			cb(OpenFilePanel(title, directory, extension, multiselect));

		public static string SaveFilePanel(string title, string directory, string defaultName, string extension)
		{
			Console.WriteLine($"{title} ({defaultName}.{extension}) : chemin, ou ligne vide pour annuler");
			return ConsoleScreen.ReadLine() ?? "";
		}
	}
}
