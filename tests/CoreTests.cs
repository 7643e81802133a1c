/*
 * Checks size formatting, the encrypt-and-split round trip of a file, the settings file and popup
 * fading. The first two call Utilities directly; the last two put components on game objects and
 * let a PlayerLoop run frames, so their startup and per-frame code takes effect.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Threading.Tasks;
using UnityEngine;
using Xunit;

public class CoreTests
{
	[Fact]
	public void FormatSizeChangesUnitAtEachPowerOf1024()
	{
		Assert.Equal("1023 octets", Utilities.FormatSize(1023));
		// The expected strings use the current culture's decimal separator, so they match
		// FormatSize under that same culture.
		Assert.Equal($"{1.0:0.0} Ko", Utilities.FormatSize(1024));
		Assert.Equal($"{1.5:0.0} Ko", Utilities.FormatSize(1536));
		// 1 048 575 bytes is still below 1024 × 1024, so the unit stays Ko even though 1023.999
		// rounds to 1024.0.
		Assert.Equal($"{1024.0:0.0} Ko", Utilities.FormatSize(1024 * 1024 - 1));
		Assert.Equal($"{1.0:0.0} Mo", Utilities.FormatSize(1024 * 1024));
		Assert.Equal($"{1.0:0.0} Go", Utilities.FormatSize(1024 * 1024 * 1024));
	}

	[Fact]
	public async Task PartsGiveBackTheFileAndACorruptedTextFails()
	{
		var folder = Directory.CreateTempSubdirectory().FullName;
		var input = Path.Combine(folder, "in.bin");
		var output = Path.Combine(folder, "out.bin");
		var bytes = RandomNumberGenerator.GetBytes(1000);
		File.WriteAllBytes(input, bytes);
		var progress = new List<int?>();

		var parts = await Utilities.FileToPartsAsync(input, (general, task, text) => progress.Add(task), 300);

		// IV (16 bytes) and 1008 bytes of ciphertext make 1368 base64 characters.
		Assert.Equal(new[] { 300, 300, 300, 300, 168 }, parts.Select(part => part.Length));
		// The last task progress reported must be 100, whatever steps came before it.
		Assert.Equal(100, progress.Last());
		Assert.True(await Utilities.PartsToFileAsync(parts, output, null));
		Assert.Equal(bytes, File.ReadAllBytes(output));

		// '*' is not a base64 character, so decoding the third part throws.
		parts[2] = "*" + parts[2].Substring(1);
		await Assert.ThrowsAsync<FormatException>(() => Utilities.PartsToFileAsync(parts, output, null));
	}

	[Fact]
	public void SettingsAreWrittenWithDefaultsWhenMissingAndReadBack()
	{
		// Starting without a settings file makes the manager write one with defaults, and those
		// defaults read highResolutionEnabled as false.
		if (File.Exists(Home.Settings)) File.Delete(Home.Settings);
		var settings = AwakeSettings();
		Assert.True(File.Exists(Home.Settings));
		Assert.False(settings.GetSettingValue<bool>("highResolutionEnabled"));

		File.WriteAllText(Home.Settings, "{\"highResolutionEnabled\": true, \"gamesPerRow\": 4}");
		settings = AwakeSettings();
		Assert.True(settings.GetSettingValue<bool>("highResolutionEnabled"));
		Assert.Equal(4, settings.GetSettingValue<int>("gamesPerRow"));
		// A missing key and a key read as the wrong type both give the type's default instead of
		// an exception.
		Assert.Equal(0, settings.GetSettingValue<int>("noSuchSetting"));
		Assert.Equal(0f, settings.GetSettingValue<float>("gamesPerRow"));
	}

	private static SettingsManager AwakeSettings()
	{
		var canvas = new GameObject("Canvas");
		var settings = canvas.AddComponent<SettingsManager>();
		// One frame is enough for the manager to read the file, or to write it when it is absent,
		// before the assertions run.
		new PlayerLoop(canvas).Frame();
		return settings;
	}

	[Fact]
	public void PopupOpensByNameFadesInAndCloses()
	{
		var root = new GameObject("Popups");
		var manager = root.AddComponent<PopupManager>();
		manager.popups = new[] { AddPopup("Rename", root), AddPopup("Sharelist", root) };
		var rename = manager.popups[0].popupCanvas;
		var loop = new PlayerLoop(root);

		manager.OpenPopup("Rename");
		Assert.True(loop.RunUntil(() => rename.alpha > 0.9f));
		Assert.True(rename.interactable);
		Assert.False(manager.popups[1].popupCanvas.interactable);

		// A name that matches no popup leaves the popup already open interactable.
		manager.OpenPopup("Unknown");
		loop.Frame();
		Assert.True(rename.interactable);

		manager.ClosePopup();
		Assert.True(loop.RunUntil(() => rename.alpha < 0.1f));
		Assert.False(rename.interactable);
	}

	private static Popup AddPopup(string name, GameObject parent)
	{
		var gameObject = new GameObject(name);
		gameObject.transform.parent = parent.transform;
		var popup = gameObject.AddComponent<Popup>();
		popup.popupName = name;
		popup.popupCanvas = gameObject.AddComponent<CanvasGroup>();
		// Starting fully transparent makes the fade-in observable as alpha crossing 0.9.
		popup.popupCanvas.alpha = 0;
		return popup;
	}
}
