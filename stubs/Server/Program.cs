// Stand-in for the file-sharing web service that the program talks to: everything in memory, the
// accounts read from accounts.json beside it. Start: dotnet run --project stubs/Server -- --urls URL
using System.Net.WebSockets;
using System.Text;
using System.Text.Json;

namespace Server;

public record Account(string username, string hash_code, string[] friends);

/// <summary>A request body, with the keys of the program's request classes.</summary>
public record Body(string hash_code, string id, string name, long size, List<string> parts, string client_id, string new_name, string[] friends, string username);

public class StoredFile
{
	public string id, name, size, owner;
	public List<string> friends = new(), parts;
}

public static class Service
{
	public static void Main(string[] args) => Build(args).Run();

	public static WebApplication Build(string[] args)
	{
		var app = WebApplication.CreateBuilder(args).Build();
		app.UseWebSockets();
		var accounts = JsonSerializer.Deserialize<Account[]>(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "accounts.json")));
		var files = new List<StoredFile>();
		var sockets = new Dictionary<string, WebSocket>();
		Account Caller(Body body) => accounts.FirstOrDefault(account => account.hash_code == body.hash_code);

		// Null when the caller may act on the file: its owner, or a shared user where shared is true.
		IResult Check(Body body, bool shared, out StoredFile file)
		{
			lock (files) file = files.FirstOrDefault(f => f.id == body.id);
			var caller = Caller(body);
			if (caller == null) return Results.Unauthorized();
			if (file == null) return Results.NotFound();
			return file.owner == caller.username || shared && file.friends.Contains(caller.username) ? null : Results.StatusCode(403);
		}

		IResult Change(Action change)
		{
			lock (files) change();
			return Results.Ok();
		}

		// Sends "i/N" for each part over the client's socket, then "complete"; waits 5 s at most
		// for the socket, which the program opens just before its request.
		async Task Progress(string clientId, int count)
		{
			WebSocket socket = null;
			for (var waited = 0; waited < 5000; waited += 50)
			{
				lock (sockets) socket = sockets.GetValueOrDefault(clientId ?? "");
				if (socket?.State == WebSocketState.Open) break;
				await Task.Delay(50);
			}
			if (socket?.State != WebSocketState.Open) return;
			lock (sockets) sockets.Remove(clientId);
			for (var i = 1; i <= count; i++) await Send(socket, $"{i}/{count}");
			await Send(socket, "complete");
		}

		app.MapGet("/api/Accounts/get/{hash}", (string hash) =>
			accounts.FirstOrDefault(a => a.hash_code == hash) is { } account ? Results.Json(new { data = new { account.username, account.hash_code } }) : Results.NotFound());
		app.MapGet("/api/Friends/get/{username}", (string username) =>
			accounts.FirstOrDefault(a => a.username == username) is { } account ? Results.Json(new { data = account.friends }) : Results.NotFound());
		app.MapPost("/api/Accounts/check", (Body body) => Results.Json(new { exists = accounts.Any(a => a.username == body.username) }));

		app.MapPost("/api/ICSD/get-files", (Body body) =>
		{
			if (Caller(body) is not { } caller) return Results.Unauthorized();
			lock (files)
				return Results.Json(new { files = files.Where(f => f.owner == caller.username || f.friends.Contains(caller.username))
					.Select(f => new { f.id, f.name, f.size, f.owner, friends = f.friends.ToArray() }).ToArray() });
		});
		app.MapPost("/api/ICSD/upload", async (Body body) =>
		{
			if (Caller(body) is not { } caller) return Results.Unauthorized();
			await Progress(body.client_id, body.parts.Count);
			var file = new StoredFile { id = Guid.NewGuid().ToString("N"), name = body.name, size = body.size.ToString(), owner = caller.username, parts = body.parts };
			return Change(() => files.Add(file));
		});
		app.MapPost("/api/ICSD/download", async (Body body) =>
		{
			if (Check(body, true, out var file) is { } refused) return refused;
			await Progress(body.client_id, file.parts.Count);
			return Results.Json(new { file.parts });
		});
		app.MapPost("/api/ICSD/rename", (Body body) => Check(body, false, out var file) ?? Change(() => file.name = body.new_name));
		app.MapPost("/api/ICSD/update-friends", (Body body) => Check(body, false, out var file) ?? Change(() => file.friends = body.friends.ToList()));
		app.MapPost("/api/ICSD/delete", (Body body) => Check(body, false, out var file) ?? Change(() => files.Remove(file)));

		app.Map("/api/ICSD/ws/{clientId}", async (HttpContext context, string clientId) =>
		{
			using var socket = await context.WebSockets.AcceptWebSocketAsync();
			lock (sockets) sockets[clientId] = socket;
			var buffer = new byte[256];
			while ((await socket.ReceiveAsync(buffer, context.RequestAborted)).MessageType != WebSocketMessageType.Close) { }
			await socket.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, null, default);
		});
		return app;
	}

	private static Task Send(WebSocket socket, string text) =>
		socket.SendAsync(Encoding.UTF8.GetBytes(text), WebSocketMessageType.Text, true, default);
}
