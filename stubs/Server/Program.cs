// Stand-in for the game's REST backend (http://localhost:5000) and WebSocket game server
// (ws://localhost:8181): accounts from --account EMAIL:PASSWORD, state in memory, loopback only,
// one printed line per request.
using System.Collections.Concurrent;
using System.Net.WebSockets;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;

using var server = StubServer.Create(args);
server.App.Run();

public sealed class StubServer : IDisposable
{
    private readonly Dictionary<string, (string Password, Guid Id)> accounts = new();
    private readonly ConcurrentDictionary<string, string> tokens = new();
    private readonly List<Character> characters = new();
    private readonly ConcurrentDictionary<Guid, Player> players = new();

    public WebApplication App { get; private set; }

    // Each printed line: method, path, status, Accept-Language.
    public List<string> Log { get; } = new();

    public static StubServer Create(string[] args)
    {
        var server = new StubServer();
        for (int i = 0; i + 1 < args.Length; i++)
        {
            if (args[i] == "--account" && args[i + 1].Split(':', 2) is [var email, var password]) server.accounts[email] = (password, Guid.NewGuid());
        }
        var builder = WebApplication.CreateSlimBuilder();
        builder.Logging.ClearProviders();
        builder.WebHost.UseUrls("http://localhost:5000", "http://localhost:8181");
        server.App = builder.Build();
        server.Map(server.App);
        return server;
    }

    public void Dispose()
    {
        foreach (var player in players.Values) player.Abort();
        App.DisposeAsync().AsTask().Wait();
    }

    private void Map(WebApplication app)
    {
        app.Use(async (context, next) =>
        {
            await next();
            var request = context.Request;
            var line = $"{request.Method} {request.Path} {context.Response.StatusCode} {request.Headers.AcceptLanguage}";
            lock (Log) Log.Add(line);
            Console.WriteLine(line);
        });
        app.UseWebSockets();
        app.Use(async (context, next) =>
        {
            if (!context.WebSockets.IsWebSocketRequest) await next();
            else await Play(await context.WebSockets.AcceptWebSocketAsync());
        });

        app.MapPost("/api/auth/login", (HttpContext context, LoginBody body) =>
        {
            if (body.Email == null || !accounts.TryGetValue(body.Email, out var account) || account.Password != body.Password)
            {
                return Results.Json(new { statusCode = 401, errorCode = "error_invalid_credentials", traceId = context.TraceIdentifier }, statusCode: 401);
            }
            var token = Guid.NewGuid().ToString("N");
            tokens[token] = body.Email;
            return Results.Json(new { token, userId = account.Id, expiresAt = DateTimeOffset.UtcNow.AddHours(1) });
        });
        app.MapGet("/api/characters", (HttpContext context) =>
        {
            if (AccountOf(context) is not Guid account) return Results.StatusCode(401);
            lock (characters) return Results.Json(characters.Where(c => c.accountId == account).ToList());
        });
        app.MapPost("/api/characters", (HttpContext context, CharacterBody body) =>
        {
            if (AccountOf(context) is not Guid account) return Results.StatusCode(401);
            var character = new Character(Guid.NewGuid(), account, body.Name, body.Server, DateTimeOffset.UtcNow);
            lock (characters) characters.Add(character);
            return Results.Json(character);
        });
        app.MapDelete("/api/characters/{id:guid}", (HttpContext context, Guid id) =>
        {
            if (AccountOf(context) is not Guid account) return Results.StatusCode(401);
            lock (characters)
            {
                return characters.RemoveAll(c => c.characterId == id && c.accountId == account) > 0
                    ? Results.NoContent()
                    : Results.Json(new { statusCode = 404, errorCode = "error_not_found", traceId = context.TraceIdentifier }, statusCode: 404);
            }
        });
    }

    private Guid? AccountOf(string token) => token != null && tokens.TryGetValue(token, out var email) ? accounts[email].Id : null;

    private Guid? AccountOf(HttpContext context) =>
        context.Request.Headers.Authorization.ToString() is var header && header.StartsWith("Bearer ") ? AccountOf(header[7..]) : null;

    // A game connection: a join with a known token and that account's character, then moves until it closes.
    private async Task Play(WebSocket socket)
    {
        Player me = null;
        try
        {
            var join = await Receive(socket);
            var account = AccountOf((string)join?["jwt"]);
            Character character;
            lock (characters) character = characters.FirstOrDefault(c => c.accountId == account && c.characterId.ToString() == (string)join?["characterId"]);
            if ((string)join?["type"] != "join" || character == null)
            {
                await socket.CloseOutputAsync(WebSocketCloseStatus.PolicyViolation, "bad join", CancellationToken.None);
                return;
            }
            me = new Player(Guid.NewGuid(), character.name, socket);
            await me.Send(new { type = "connected", id = me.Id, x = me.X, y = me.Y });
            foreach (var other in players.Values) await me.Send(Spawn(other));
            players[me.Id] = me;
            await Broadcast(Spawn(me));
            while (await Receive(socket) is JsonNode message)
            {
                if ((string)message["type"] != "move") continue;
                me.X = (int)message["x"];
                me.Y = (int)message["y"];
                await Broadcast(new { type = "player-moved", id = me.Id, x = me.X, y = me.Y });
            }
            await socket.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, "", CancellationToken.None);
        }
        catch (Exception e) when (e is WebSocketException || e is JsonException || e is InvalidOperationException || e is FormatException)
        {
        }
        if (me != null && players.TryRemove(me.Id, out _)) await Broadcast(new { type = "player-disconnected", id = me.Id });
    }

    private static object Spawn(Player p) => new { type = "player-spawn", id = p.Id, name = p.Name, x = p.X, y = p.Y };

    private async Task Broadcast(object message)
    {
        foreach (var player in players.Values) await player.Send(message);
    }

    private static async Task<JsonNode> Receive(WebSocket socket)
    {
        var buffer = new byte[4096];
        var message = new MemoryStream();
        while (true)
        {
            var received = await socket.ReceiveAsync(buffer, CancellationToken.None);
            if (received.MessageType == WebSocketMessageType.Close) return null;
            message.Write(buffer, 0, received.Count);
            if (received.EndOfMessage) return JsonNode.Parse(message.ToArray());
        }
    }

    private record LoginBody(string Email, string Password);

    private record CharacterBody(string Name, string Server);

    private record Character(Guid characterId, Guid accountId, string name, string server, DateTimeOffset createdAt);

    private sealed class Player(Guid id, string name, WebSocket socket)
    {
        private readonly SemaphoreSlim sending = new(1);

        public Guid Id => id;
        public string Name => name;
        public int X, Y;

        public void Abort() => socket.Abort();

        public async Task Send(object message)
        {
            await sending.WaitAsync();
            try
            {
                await socket.SendAsync(JsonSerializer.SerializeToUtf8Bytes(message), WebSocketMessageType.Text, true, CancellationToken.None);
            }
            catch (WebSocketException)
            {
            }
            finally
            {
                sending.Release();
            }
        }
    }
}
