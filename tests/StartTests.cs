/*
 * Drives the samples scene and the main scene through the console. Each test gets a fresh scene
 * and temporary folder, one frame puts the buttons on screen, and each click is sent with the
 * lines the file dialog then reads as its answers.
 */
using System.IO;
using System.Linq;
using StbImageSharp;
using UnityEngine;
using Xunit;

/// <summary>The scenes that Main builds, used through the console screen and the dialogs' prompts.</summary>
public class StartTests
{
	private readonly string folder = Directory.CreateTempSubdirectory().FullName;
	private readonly PlayerLoop loop = new PlayerLoop(Program.BuildSamplesScene());

	public StartTests() => loop.Frame();

	/// <summary>
	/// No wait is needed here, because the constructor's frame has already shown the buttons.
	/// </summary>
	private void Click(string button, params string[] answers) => Home.Send(loop, answers.Prepend("click " + Home.Line(loop, button)).ToArray());

	[Fact]
	public void SavedImageIsRedAndOpensIntoTheRawImage()
	{
		var png = Path.Combine(folder, "sample.png");
		Click("Save File Image", png);
		var image = ImageResult.FromMemory(File.ReadAllBytes(png), ColorComponents.RedGreenBlueAlpha);
		Assert.Equal((100, 100), (image.Width, image.Height));
		// Each pixel, taken as four RGBA bytes, must be opaque red.
		Assert.All(image.Data.Chunk(4), pixel => Assert.Equal(new byte[] { 255, 0, 0, 255 }, pixel));

		Click("Open File Image", png);
		Assert.True(loop.RunUntil(() => Home.Shows(loop, "RawImage <100x100>")));
	}

	[Fact]
	public void SavedTextOpensIntoTheText()
	{
		var text = Path.Combine(folder, "sample.txt");
		Click("Save File Text", text);
		Assert.Equal("Example text created by StandaloneFileBrowser", File.ReadAllText(text));

		Click("Open File Text", text);
		Assert.True(loop.RunUntil(() => Home.Shows(loop, "Text \"Example text created by StandaloneFileBrowser\"")));
	}

	[Fact]
	public void SeveralFilesOpenJoinedIntoTheText()
	{
		File.WriteAllText(Path.Combine(folder, "a.txt"), "un");
		File.WriteAllText(Path.Combine(folder, "b.txt"), "deux");
		// The empty line ends the multiple selection, and the two texts are joined with nothing
		// between them.
		Click("Open File Text Multiple", Path.Combine(folder, "a.txt"), Path.Combine(folder, "b.txt"), "");
		Assert.True(loop.RunUntil(() => Home.Shows(loop, "Text \"undeux\"")));
	}

	[Fact]
	public void CancelledDialogsChangeNothing()
	{
		// An empty answer cancels each dialog, so no file is written and both targets stay empty.
		Click("Save File Image", "");
		Click("Open File Text Multiple", "");
		Click("Open File Image", "");
		loop.Frame();
		Assert.Empty(Directory.GetFiles(folder));
		Assert.True(Home.Shows(loop, "RawImage <>"));
		Assert.True(Home.Shows(loop, "Text \"\""));
	}

	[Fact]
	public void MainSceneWithoutCredentialsQuits()
	{
		// With the credential file gone, the main scene quits on its own.
		File.Delete(AccountManager.HashCodeFilePath);
		var main = new PlayerLoop(Program.BuildMainScene());
		Assert.True(main.RunUntil(() => main.quit));
	}
}
