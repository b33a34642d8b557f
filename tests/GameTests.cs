/*
 * Plays the game scene end to end against a served backend. Enter creates Bob's account, then logs
 * in as the default account, hands Ala's character and token to GameBootstrap as the lobby would,
 * loads the game scene and waits until Ala's player exists. The nested Other class is a second
 * client on the game WebSocket, so a test can see the moves the game sends and make Bob join, move
 * and leave. Tests drive input through Mouse.current's position, button and scroll, step frames
 * with Frame or Until, then check camera, player and name tag transforms.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Net.WebSockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Assets.Scripts.Common;
using Assets.Scripts.Configuration;
using Assets.Scripts.Core;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;
using Object = UnityEngine.Object;

public class GameTests : Run
{
    /// <summary>
    /// Bob's token and character id, kept by Enter so a test can connect an Other client as Bob.
    /// </summary>
    private string otherToken;
    private Guid otherCharacter;

    // In the game scene as the lobby's Play leaves it, with Ala joined; Bob's account is ready.
    private GameObject Enter()
    {
        Serve();
        Login("b@x.io");
        otherCharacter = Create("Bob").CharacterId;
        // Read before the next Login, because TokenStorage holds only the latest login's token.
        otherToken = TokenStorage.Get();
        Login();
        GameBootstrap.SelectedCharacterId = Create("Ala").CharacterId.ToString();
        GameBootstrap.Jwt = TokenStorage.Get();
        // A fresh Mouse per test, so position, button and scroll all start at zero.
        Mouse.current = new Mouse();
        Load(SceneNames.Game);
        Until(() => Player("Ala"));
        return Player("Ala");
    }

    /// <summary>
    /// The parent check keeps the root object: the name tag's own object would also match through
    /// GetComponentInChildren.
    /// </summary>
    private static GameObject Player(string name) =>
        Engine.Objects.FirstOrDefault(o => o.transform.parent == null && o.GetComponentInChildren<NameTag>()?.label.text == name);

    [Fact]
    public void JoinSpawnsTheLocalPlayerAndTheCameraFollowsIt()
    {
        var player = Enter();
        Assert.Same(player.transform, Camera.main.GetComponent<CameraFollow>().target);
        Frame(300);
        // Compared as text with two decimals each, so float noise below that precision does not
        // fail the test after the camera has settled for 300 frames.
        Assert.Equal(new Vector3(0, 22.63f, -22.63f).ToString(), Camera.main.transform.position.ToString());
    }

    [Fact]
    public void ClickSendsOneMovePerCooldownAndThePlayerWalksThere()
    {
        var player = Enter();
        using var other = new Other(otherToken, otherCharacter);
        Frame(300);
        // Aims at the horizontal centre, 80 percent up the screen, so the ray meets the ground
        // ahead of the player, where z is positive.
        Mouse.current.position.value = new Vector2(Screen.width / 2f, Screen.height * 0.8f);
        Mouse.current.leftButton.isPressed = true;
        // The button is held for six frames, yet the checks below expect a single move message,
        // and still only one after a further 100 ms.
        Frame(6);
        Mouse.current.leftButton.isPressed = false;
        Until(() => other.Moves() == 1);
        // Exact equality holds only once the player has reached the move target.
        Until(() => player.transform.position.Equals(other.LastMove));
        Assert.True(other.LastMove.z > 0);
        Assert.True(player.transform.forward.z > 0.99f);
        Thread.Sleep(100);
        Assert.Equal(1, other.Moves());
    }

    [Fact]
    public void OtherPlayersSpawnMoveAndLeave()
    {
        Enter();
        // Not in a using block, because Dispose is called mid-test to make Bob leave.
        var other = new Other(otherToken, otherCharacter);
        Until(() => Player("Bob"));
        // The message's y is the world z: x 3, y -4 should put Bob at (3, 0, -4).
        other.Send(new { type = "move", x = 3, y = -4 });
        Until(() => Player("Bob").transform.position.Equals(new Vector3(3, 0, -4)));
        other.Dispose();
        Until(() => !Player("Bob"));
    }

    [Fact]
    public void WheelZoomStaysWithinTheFieldOfViewLimits()
    {
        Enter();
        var camera = Camera.main;
        Assert.Equal(40f, camera.fieldOfView);
        Mouse.current.scroll.value = new Vector2(0, 2);
        Frame();
        // One degree per unit of scroll: 40 minus 2 gives 38; 38 minus 100 stops at 35, and 35
        // plus 100 stops at 45, so the field of view stays between 35 and 45.
        Assert.Equal(38f, camera.fieldOfView);
        Mouse.current.scroll.value = new Vector2(0, 100);
        Frame();
        Assert.Equal(35f, camera.fieldOfView);
        Mouse.current.scroll.value = new Vector2(0, -100);
        Frame();
        Assert.Equal(45f, camera.fieldOfView);
    }

    [Fact]
    public void NameTagStaysAboveItsTargetFacingTheCameraWay()
    {
        var player = Enter();
        player.transform.position = new Vector3(7, 0, 7);
        Frame();
        var tag = player.GetComponentInChildren<NameTag>().transform;
        Assert.True(player.transform.position.x > 6);
        // The tag sits two units above its target and faces the same way as the camera after one
        // frame.
        Assert.Equal(player.transform.position + new Vector3(0, 2, 0), tag.position);
        Assert.Equal(Camera.main.transform.forward, tag.forward);
    }

    // Another player's client, straight on the game server.
    private sealed class Other : IDisposable
    {
        private readonly ClientWebSocket socket = new ClientWebSocket();
        private readonly ConcurrentQueue<JObject> received = new ConcurrentQueue<JObject>();

        public Other(string token, Guid character)
        {
            // Joins with Bob's token on the same server URL the game uses, so the game sees Bob as
            // another player.
            socket.ConnectAsync(new Uri(ApplicationConfiguration.WebSocketUrlIscaroth), default).Wait();
            Send(new { type = "join", jwt = token, characterId = character });
            Task.Run(async () =>
            {
                var buffer = new byte[8192];
                // Reads on a background task until a frame that is not text, such as a close,
                // arrives; each text frame is parsed from a single receive.
                for (var r = await socket.ReceiveAsync(buffer, default); r.MessageType == WebSocketMessageType.Text; r = await socket.ReceiveAsync(buffer, default))
                {
                    received.Enqueue(JObject.Parse(Encoding.UTF8.GetString(buffer, 0, r.Count)));
                }
            });
        }

        public int Moves() => received.Count(m => (string)m["type"] == "player-moved");

        /// <summary>
        /// The last player-moved message as a world point, its y becoming z, so it can be compared
        /// with a player's position.
        /// </summary>
        public Vector3 LastMove => received.Where(m => (string)m["type"] == "player-moved").Select(m => new Vector3((int)m["x"], 0, (int)m["y"])).Last();

        public void Send(object message) =>
            socket.SendAsync(Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(message)), WebSocketMessageType.Text, true, default).Wait();

        /// <summary>
        /// Aborts the connection with no close handshake; the test above then expects Bob's player
        /// to be gone.
        /// </summary>
        public void Dispose() => socket.Abort();
    }
}
