// Stand-in for the engine's screen: the scene shown and used on the console, one line an object.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using TMPro;
using UnityEngine.UI;

namespace UnityEngine
{
	/// <summary>
	/// A blank line prints the scene; "click N" clicks the button on line N, "type N TEXT" fills
	/// the input field on line N. An object under a CanvasGroup whose alpha is below 0.5 is hidden.
	/// </summary>
	public static class ConsoleScreen
	{
		static readonly BlockingCollection<string> input = new BlockingCollection<string>();

		/// <summary>Reads the console on a background thread, so frames go on between commands.</summary>
		public static void ReadConsole() => new Thread(() =>
		{
			for (string line; (line = Console.ReadLine()) != null;) input.Add(line);
			input.CompleteAdding();
		}) { IsBackground = true }.Start();

		public static void Send(string line) => input.Add(line);

		/// <summary>Waits for the next line; null once the input has ended.</summary>
		public static string ReadLine() => input.TryTake(out var line, Timeout.Infinite) ? line : null;

		public static List<string> Lines(PlayerLoop loop) => Objects(loop).Select(line => line.text).ToList();

		internal static void HandleCommands(PlayerLoop loop)
		{
			while (input.TryTake(out var line))
			{
				var words = line.Trim().Split(' ', 3);
				var lines = Objects(loop);
				var target = words.Length > 1 && int.TryParse(words[1], out var n) && n >= 1 && n <= lines.Count ? lines[n - 1].obj : null;
				try
				{
					if (words[0] == "") lines.ForEach(l => Console.WriteLine(l.text));
					else if (words[0] == "click" && target?.GetComponent<Button>() is { } button && Clickable(button)) button.onClick.Invoke();
					else if (words[0] == "type" && target?.GetComponent<TMP_InputField>() is { } field) field.text = words.Length > 2 ? words[2] : "";
					else Console.WriteLine("Commandes : ligne vide (écran), click N (bouton actif), type N TEXTE (champ de saisie)");
				}
				catch (Exception e)
				{
					Debug.LogError(e);
				}
			}
		}

		static List<(GameObject obj, string text)> Objects(PlayerLoop loop)
		{
			var lines = new List<(GameObject, string)>();
			foreach (var root in loop.roots) Walk(root, 0, lines);
			return lines;
		}

		static void Walk(GameObject obj, int depth, List<(GameObject, string)> lines)
		{
			if (obj.GetComponent<CanvasGroup>() is { alpha: < 0.5f }) return;
			var shown = obj.components.Select(component => component switch
			{
				TMP_Text t => $"\"{t.text}\"" + (t.color.Equals(Color.white) ? "" : $" #{Byte(t.color.r)}{Byte(t.color.g)}{Byte(t.color.b)}"),
				Text t => $"\"{t.text}\"",
				TMP_InputField f => $"[saisie : {f.text}]",
				Slider s => $"{s.value:0} %",
				Image i => $"<{i.sprite?.name}>",
				RawImage r => r.texture == null ? "<>" : $"<{r.texture.width}x{r.texture.height}>",
				Button b => Clickable(b) ? "[bouton]" : "[bouton inactif]",
				_ => null
			});
			lines.Add((obj, $"{lines.Count + 1}. {new string(' ', depth * 2)}{obj.name} {string.Join(" ", shown.Where(s => s != null))}".TrimEnd()));
			foreach (Transform child in obj.transform) Walk(child.gameObject, depth + 1, lines);
		}

		static string Byte(float value) => Mathf.RoundToInt(value * 255).ToString("X2");

		/// <summary>The button and every CanvasGroup above it must be interactable.</summary>
		static bool Clickable(Button button)
		{
			for (var t = button.transform; t != null; t = t.parent)
				if (t.GetComponent<CanvasGroup>() is { interactable: false }) return false;
			return button.interactable;
		}
	}
}
