/*
 * Runs each job of the main scene end to end. Every test starts the web service on a free loopback
 * port and seeds the accounts' files through its HTTP API. It then writes settings and a
 * credential file into the temporary home, builds the scene, and clicks and types by screen line
 * number, waiting for text to show. Checks read both the screen and the service's own file lists,
 * so a job must reach the server and not only change the display.
 */
using System;
using System.IO;
using System.Net.WebSockets;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// Each job of the main scene, as a user runs it on the console, against the web-service
/// stand-in on a loopback port.
/// </summary>
public class JobsTests : IAsyncLifetime
{
	/// <summary>
	/// Credential hash codes; the tests expect the service to show them as the users alice, bruno
	/// and chloe, the names the sharing rows use.
	/// </summary>
	private const string Alice = "119b5f03ff47da71d8f82e390d4b79c6";
	private const string Bruno = "7dd43ffef0c768ca91efa7b7e54b7b89";
	private const string Chloe = "c61d747643937c69d5d5dca32e5a0cee";
	private static readonly HttpClient client = new HttpClient();
	private WebApplication server;
	private string api;
	private GameObject[] roots;
	private PlayerLoop loop;

	/// <summary>
	/// xUnit calls this before each test and DisposeAsync after it, so every test gets a server of
	/// its own.
	/// </summary>
	public async Task InitializeAsync()
	{
		// Port 0 lets the system pick a free port, so the real address is read back from the
		// started server's Urls.
		server = Server.Service.Build(new[] { "--urls", "http://127.0.0.1:0", "--Logging:LogLevel:Default=Warning" });
		await server.StartAsync();
		api = server.Urls.First() + "/api";
	}

	public async Task DisposeAsync() => await server.DisposeAsync();

	private async Task<string> Post(string path, object body)
	{
		var response = await client.PostAsync(api + path, new StringContent(JsonConvert.SerializeObject(body), Encoding.UTF8, "application/json"));
		return await response.Content.ReadAsStringAsync();
	}

	private async Task<FileData[]> Files(string hashCode) =>
		JsonConvert.DeserializeObject<GetFileResponse>(await Post("/ICSD/get-files", new TokenRequest<string>(hashCode))).files;

	private Task<FileData> Seed(string hashCode, string name, byte[] bytes, params string[] friends) => Seed(hashCode, name, bytes, bytes.Length, friends);

	/// <summary>Uploads bytes as the given account, encrypted as the program does, and shares them.</summary>
	private async Task<FileData> Seed(string hashCode, string name, byte[] bytes, long size, string[] friends)
	{
		var path = Path.Combine(Directory.CreateTempSubdirectory().FullName, name);
		File.WriteAllBytes(path, bytes);
		// The bytes are encrypted and split as an upload from the program would be, so the scene
		// can later download and decrypt them.
		var parts = await Utilities.FileToPartsAsync(path, (general, task, text) => { });
		using var socket = new ClientWebSocket();
		// Replacing the leading "http" with "ws" gives the socket address; the socket stays open
		// under client id "seed", the id the upload request names, while the upload is posted.
		await socket.ConnectAsync(new Uri("ws" + api.Substring(4) + "/ICSD/ws/seed"), default);
		await Post("/ICSD/upload", new UploadRequest<string, long, object, string, string>(name, size, parts, "seed", hashCode));
		await socket.CloseAsync(WebSocketCloseStatus.NormalClosure, null, default);
		// The last listed file is taken as the one just uploaded, and its id is what the sharelist
		// update targets.
		var file = (await Files(hashCode)).Last();
		await Post("/ICSD/update-friends", new SharelistRequest<string, string[], string>(file.id, friends, hashCode));
		return file;
	}

	private void SignIn(string hashCode, string shown, bool highResolution = false)
	{
		// The home folder is new for the run, so the settings folder may not exist yet; the
		// settings point the scene at this test's server.
		Directory.CreateDirectory(Path.GetDirectoryName(Home.Settings));
		File.WriteAllText(Home.Settings, JsonUtility.ToJson(new SettingsData { apiBaseUrl = api, highResolutionEnabled = highResolution }, true));
		File.WriteAllText(AccountManager.HashCodeFilePath, hashCode);
		roots = Program.BuildMainScene();
		loop = new PlayerLoop(roots);
		Wait(shown);
	}

	/// <summary>Clicks the button on the first line that holds text, once it shows.</summary>
	private void Click(string text, params string[] answers)
	{
		// The click goes first and the answers follow it in the same input, so a file dialog
		// opened by the click reads them as the lines of its prompt.
		Wait(text);
		Home.Send(loop, answers.Prepend("click " + Home.Line(loop, text)).ToArray());
	}

	private void Type(string field, string text)
	{
		Wait(field);
		Home.Send(loop, $"type {Home.Line(loop, field)} {text}");
	}

	/// <summary>A file row's button is two lines above its name, the info panel's name one level up.</summary>
	private void Select(string name)
	{
		Home.Send(loop, "click " + (Home.Line(loop, $"Nom \"{name}\"") - 2));
		// Waiting for the info panel's indented copy of the name ensures later steps see the
		// selection.
		Wait($".     Nom \"{name}\"");
	}

	private void Wait(string text) => Assert.True(loop.RunUntil(() => Home.Shows(loop, text)), text + "\n" + string.Join("\n", ConsoleScreen.Lines(loop)));

	[Fact]
	public async Task SignInShowsTheUsernameAndTheRowsThenQuit()
	{
		await Seed(Alice, "rapport.pdf", new byte[2048]);
		await Seed(Bruno, "photo.png", new byte[10], "alice");
		await Seed(Chloe, "secret.txt", new byte[10]);

		// High resolution is expected to give a reference height of 1440; Chloe's unshared file
		// must stay hidden from Alice, while Bruno's shared one shows with its owner in another
		// colour.
		SignIn(Alice, "Compte \"alice\"", highResolution: true);
		Wait("Nom \"photo.png\"");
		var lines = string.Join("\n", ConsoleScreen.Lines(loop));
		Assert.Contains("Nom \"rapport.pdf\"\n", lines);
		Assert.Contains("Propriétaire \"Vous\" #4CCC4C\n", lines);
		Assert.Contains($"Taille \"{2.0:0.0} Ko\"", lines);
		Assert.Contains("Propriétaire \"bruno\" #4C99FF\n", lines);
		Assert.DoesNotContain("secret.txt", lines);
		Assert.Equal(1440, roots[0].GetComponent<CanvasScaler>().referenceResolution.y);

		Click("Quit [bouton]");
		Assert.True(loop.RunUntil(() => loop.quit));
	}

	[Fact]
	public async Task DetailsEnableRenameShareAndDeleteOnlyForTheOwner()
	{
		// 3L << 30 is 3 221 225 472 bytes, sent as the size while only ten bytes go up, so the row
		// shows 3.0 Go.
		await Seed(Alice, "mien.txt", new byte[10], 3L << 30, new string[0]);
		await Seed(Bruno, "sien.txt", new byte[10], "alice", "chloe");
		SignIn(Alice, "Nom \"sien.txt\"");
		Wait($"Taille \"{3.0:0.0} Go\"");

		Select("sien.txt");
		Wait("Partage \"alice\" #4CCC4C");
		Wait("Partage \"chloe\" #CC8033");
		Wait("Download [bouton]");
		// Alice can view Bruno's file but not change it, so only Download stays active.
		Assert.True(Home.Shows(loop, "Rename [bouton inactif]") && Home.Shows(loop, "Share [bouton inactif]") && Home.Shows(loop, "Delete [bouton inactif]"));

		Select("mien.txt");
		// A file shared with no one lists "Aucun" in grey.
		Wait("Partage \"Aucun\" #808080");
		Assert.True(Home.Shows(loop, $".     Taille \"{3.0:0.0} Go\""));
		Assert.True(Home.Shows(loop, "Rename [bouton]") && Home.Shows(loop, "Share [bouton]") && Home.Shows(loop, "Delete [bouton]"));
	}

	[Fact]
	public async Task UploadSendsTheFileWithProgress()
	{
		var path = Path.Combine(Directory.CreateTempSubdirectory().FullName, "envoi.txt");
		File.WriteAllText(path, "Bonjour");
		SignIn(Alice, "Compte \"alice\"");

		Click("Upload [bouton]", path);
		Wait("Nom \"envoi.txt\"");
		Wait("Paquets \"1/1 paquets\"");
		Assert.Equal("alice", (await Files(Alice)).Single().owner);

		// A file that cannot be read ends the upload and frees the buttons.
		Select("envoi.txt");
		Click("Upload [bouton]", path + ".absent");
		Wait("Delete [bouton]");
	}

	[Fact]
	public async Task TimeLeftCountsTheHours()
	{
		// One packet, then a second 0.3 s later: 40 000 more at that pace take over an hour.
		await using var socketServer = WebApplication.Create(new[] { "--urls", "http://127.0.0.1:0", "--Logging:LogLevel:Default=Warning" });
		socketServer.UseWebSockets();
		// The socket only plays the progress messages, 300 ms apart, and ends with "complete".
		socketServer.Map("/api/ICSD/ws/{clientId}", async (HttpContext context) =>
		{
			using var socket = await context.WebSockets.AcceptWebSocketAsync();
			foreach (var text in new[] { "1/40001", "2/40001", "complete" })
			{
				await socket.SendAsync(Encoding.UTF8.GetBytes(text), WebSocketMessageType.Text, true, default);
				await Task.Delay(300);
			}
		});
		await socketServer.StartAsync();
		// With no scene or settings file, the base address is set directly on AccountManager.
		AccountManager.ApiBaseUrl = socketServer.Urls.First() + "/api";
		var manager = new GameObject("Progress").AddComponent<WebSocketManager>();
		loop = new PlayerLoop(manager.gameObject);
		var eta = "";
		manager.StartWebSocketProgress("eta", 67, (general, task, text) => { }, (packets, left, speed) => eta = left);

		Assert.True(loop.RunUntil(() => eta.Length > 0), "no time left shown");
		// The text before the first 'm' is read as minutes, so a wait of an hour or more must show
		// as at least 60.
		Assert.True(int.Parse(eta.Split('m')[0]) >= 60, eta);
	}

	[Fact]
	public async Task DownloadWritesTheDecryptedFileToDownloads()
	{
		var bytes = Encoding.UTF8.GetBytes("contenu partagé");
		await Seed(Bruno, "partage.txt", bytes, "alice");
		var downloaded = Path.Combine(Home.Folder, "Downloads", "partage.txt");
		Directory.CreateDirectory(Path.GetDirectoryName(downloaded));
		// Any copy already in Downloads is removed so that the wait below sees a new file.
		File.Delete(downloaded);
		SignIn(Alice, "Nom \"partage.txt\"");

		Select("partage.txt");
		Click("Download [bouton]");
		// Also waiting for the active Download button delays the read until the job has ended.
		Assert.True(loop.RunUntil(() => File.Exists(downloaded) && Home.Shows(loop, "Download [bouton]")));
		Assert.Equal(bytes, File.ReadAllBytes(downloaded));
	}

	[Fact]
	public async Task RenameDropsAForbiddenNameAndRenamesAValidOne()
	{
		var file = await Seed(Alice, "ancien.txt", new byte[10]);
		SignIn(Alice, "Nom \"ancien.txt\"");
		Select("ancien.txt");

		Click("Rename [bouton]");
		Type("Nouveau nom", "a/b.txt");
		Click("OK [bouton]");
		// With a condition that is never true, RunUntil just runs frames for 0.3 seconds, which
		// gives a refused rename time to reach the server if it were sent.
		loop.RunUntil(() => false, 0.3);
		Assert.Equal("ancien.txt", (await Files(Alice)).Single().name);

		Click("Rename [bouton]");
		Type("Nouveau nom", "nouveau.txt");
		Click("OK [bouton]");
		Wait("Nom \"nouveau.txt\"");
		// Renaming keeps the file id, so the row is the same file under a new name.
		Assert.Equal(file.id, (await Files(Alice)).Single(f => f.name == "nouveau.txt").id);
	}

	[Fact]
	public async Task SharelistAddsFriendsAndKnownUsernamesAndRemoves()
	{
		await Seed(Alice, "commun.txt", new byte[10]);
		SignIn(Alice, "Nom \"commun.txt\"");
		Select("commun.txt");

		Click("Share [bouton]");
		// bruno is offered as a ready "Ajouter" row, while chloe must be typed in; an unknown
		// username is not added.
		Click("Ajouter \"bruno\"");
		Wait("Retirer \"bruno\"");
		Type("Nom d'utilisateur", "chloe");
		Click("Add [bouton]");
		Wait("Retirer \"chloe\"");
		Type("Nom d'utilisateur", "personne");
		Click("Add [bouton]");
		loop.RunUntil(() => false, 0.3);
		Assert.False(Home.Shows(loop, "Retirer \"personne\""));
		Click("Retirer \"bruno\"");
		Wait("Ajouter \"bruno\"");
		// OK sends the sharelist: afterwards Chloe's list holds the file and Bruno's is empty.
		Click("OK [bouton]");

		Wait("Partage \"chloe\"");
		Assert.Equal("commun.txt", (await Files(Chloe)).Single().name);
		Assert.Empty(await Files(Bruno));
	}

	[Fact]
	public async Task DeleteRemovesTheRowAndResetsTheInfoPanel()
	{
		await Seed(Alice, "jeter.txt", new byte[10]);
		SignIn(Alice, "Nom \"jeter.txt\"");
		Select("jeter.txt");

		Click("Delete [bouton]");
		Assert.True(loop.RunUntil(() => !Home.Shows(loop, "jeter.txt")));
		Assert.True(Home.Shows(loop, ".     Nom \"-\""));
		Assert.Empty(await Files(Alice));
	}

	[Fact]
	public void UnknownAccountQuits()
	{
		// An account the service does not know still shows the "Compte" label before the scene
		// quits.
		SignIn("inconnu", "Compte");
		Assert.True(loop.RunUntil(() => loop.quit));
	}
}
