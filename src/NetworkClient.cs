/*
 * Connects a WebSocket to the configured URL, or a localhost default, and sends a join carrying
 * the bootstrap token and character id once the socket opens. Server messages create, retarget or
 * destroy one prefab instance per player Guid, tracked in two dictionaries with shared keys.
 * Update first dispatches queued socket messages, then eases every player toward its latest target
 * and turns it along the motion. While the left mouse button is held, it raycasts the cursor and
 * sends the rounded hit point as a move, at most once per cooldown.
 */
using System;
using System.Collections.Generic;
using Assets.Scripts.Configuration;
using Assets.Scripts.Core;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using NativeWebSocket;
using UnityEngine;
using UnityEngine.InputSystem;

public class NetworkClient : MonoBehaviour
{
    public GameObject playerPrefab;
    private WebSocket websocket;
    private const string DEFAULT_WS_URL = "ws://localhost:8181";

    public float moveSpeed = 5f;
    public float rotationSpeed = 10f;
    public float moveSendCooldown = 0.2f; // seconds between sends

    /// <summary>
    /// Both maps gain and lose an id together, and player-moved only writes a target for an id
    /// already present here, so every target has an object.
    /// </summary>
    private readonly Dictionary<Guid, GameObject> playersById = new Dictionary<Guid, GameObject>();
    private readonly Dictionary<Guid, Vector3> targetPositionsById = new Dictionary<Guid, Vector3>();
    /// <summary>
    /// Stays Guid.Empty until a connected message arrives, so the mouse check in Update fails
    /// before then.
    /// </summary>
    private Guid localPlayerId;
    private float lastSentMoveTime = 0f;

    [System.Serializable]
    private class MovePayload
    {
        public string type = "move";
        public int x;
        public int y;
    }

    [System.Serializable]
    private class JoinPayload
    {
        public string type = "join";
        public string jwt;
        public string characterId;
    }

    /// <summary>
    /// Reused for every send: SendMove overwrites x and y and serializes at once.
    /// </summary>
    private readonly MovePayload _movePayload = new MovePayload();

    private void SendMove(int x, int y)
    {
        _movePayload.x = x;
        _movePayload.y = y;
        websocket?.SendText(JsonConvert.SerializeObject(_movePayload));
    }

    private void SendJoin(string jwt, string characterId)
    {
        var join = new JoinPayload { jwt = jwt, characterId = characterId };
        websocket?.SendText(JsonConvert.SerializeObject(join));
    }

    private async void Start()
    {
        ApplicationConfiguration.Load();
        // Initialize WebSocket connection
        var wsUrl = ApplicationConfiguration.WebSocketUrlIscaroth;
        // An empty or whitespace configured URL falls back to the default.
        if (string.IsNullOrWhiteSpace(wsUrl))
        {
            wsUrl = DEFAULT_WS_URL;
        }
        websocket = new WebSocket(wsUrl);

        // The join waits for OnOpen, so it is sent only over an open connection.
        websocket.OnOpen += () =>
        {
            // Send authenticated join once connected
            SendJoin(GameBootstrap.Jwt, GameBootstrap.SelectedCharacterId);
        };

        websocket.OnError += (errorMessage) =>
        {
            Debug.Log("WebSocket Error: " + errorMessage);
        };

        websocket.OnClose += (closeCode) =>
        {
            Debug.Log("WebSocket closed");
        };

        websocket.OnMessage += (bytes) =>
        {
            string jsonMessage = System.Text.Encoding.UTF8.GetString(bytes);
            JObject msg = JObject.Parse(jsonMessage);

            // A missing type yields null, matches no branch, and the message is ignored.
            string type = msg["type"]?.ToString();
            if (type == "connected")
            {
                // Initial connected message provides assigned player id
                localPlayerId = Guid.Parse(msg["id"]?.ToString());
                // A missing x or y becomes 0; server y maps to world z at height 0, so x=3, y=7
                // gives (3, 0, 7).
                var connectedPos = new Vector3((int)(msg["x"] ?? 0), 0, (int)(msg["y"] ?? 0));
                // A repeated connected message for a known id creates no second object and leaves
                // the camera target alone.
                if (!playersById.ContainsKey(localPlayerId))
                {
                    var connectedPlayerObj = Instantiate(playerPrefab, connectedPos, Quaternion.identity);
                    playersById[localPlayerId] = connectedPlayerObj;
                    targetPositionsById[localPlayerId] = connectedPos;

                    // Assign camera target to the local player if camera has CameraFollow
                    var cam = Camera.main;
                    if (cam != null && cam.TryGetComponent<CameraFollow>(out var follow))
                    {
                        follow.SetTarget(connectedPlayerObj.transform);
                    }
                }
            }
            else if (type == "player-spawn")
            {
                Guid id = Guid.Parse(msg["id"]?.ToString());
                string name = msg["name"]?.ToString() ?? "Player";
                int posX = (int)(msg["x"] ?? 0);
                int posY = (int)(msg["y"] ?? 0);
                Vector3 spawnPos = new Vector3(posX, 0, posY);
                // A spawn for a known id keeps the existing object and its target; only the
                // nickname is refreshed.
                if (!playersById.TryGetValue(id, out GameObject playerObj))
                {
                    playerObj = Instantiate(playerPrefab, spawnPos, Quaternion.identity);
                    playersById[id] = playerObj;
                    targetPositionsById[id] = spawnPos;
                }
                // Update nickname if we have one
                var nameTag = playerObj.GetComponentInChildren<NameTag>();
                if (nameTag != null)
                {
                    nameTag.SetNickname(name);
                }
            }
            else if (type == "player-moved")
            {
                Guid id = Guid.Parse(msg["id"]?.ToString());
                if (playersById.ContainsKey(id))
                {
                    // Only the target changes here; Update moves the object toward it over later
                    // frames.
                    targetPositionsById[id] = new Vector3((int)(msg["x"] ?? 0), 0, (int)(msg["y"] ?? 0));
                }
            }
            else if (type == "player-disconnected")
            {
                Guid id = Guid.Parse(msg["id"]?.ToString());
                if (playersById.ContainsKey(id))
                {
                    // The object is destroyed and both maps drop the id, so Update stops touching
                    // it.
                    Destroy(playersById[id]);
                    playersById.Remove(id);
                    targetPositionsById.Remove(id);
                }
            }
        };

        // Connect
        await websocket.Connect();
    }

    private void Update()
    {
        // The message handlers run during this call, before the loop below, so they never add or
        // remove dictionary entries mid-enumeration, which would throw.
        websocket.DispatchMessageQueue();

        // Move players towards target positions
        foreach (var kvp in playersById)
        {
            Vector3 currentPos = kvp.Value.transform.position;

            if (targetPositionsById.TryGetValue(kvp.Key, out Vector3 targetPos))
            {
                // Move towards target
                kvp.Value.transform.position = Vector3.MoveTowards(currentPos, targetPos, moveSpeed * Time.deltaTime);

                // Rotate towards movement direction
                Vector3 direction = targetPos - currentPos;
                // Flattening keeps rotation to yaw; the threshold skips LookRotation on a
                // near-zero vector, under about 0.032 units.
                direction.y = 0;

                if (direction.sqrMagnitude > 0.001f)
                {
                    Quaternion toRotation = Quaternion.LookRotation(direction);
                    // Covers a fraction rotationSpeed * deltaTime of the remaining turn, about
                    // 0.16 at 10 and 0.016 s.
                    kvp.Value.transform.rotation = Quaternion.Slerp(
                        kvp.Value.transform.rotation,
                        toRotation,
                        rotationSpeed * Time.deltaTime
                    );
                }
            }
        }
        
        // --- Test: Send movement when left mouse button is clicked ---
        if (Mouse.current != null && Mouse.current.leftButton.isPressed && playersById.ContainsKey(localPlayerId))
        {
            // At a cooldown of 0.2 s, holding the button sends at most five moves per second.
            if (Time.time - lastSentMoveTime >= moveSendCooldown)
            {
                // Stamped before the raycast, so a miss still spends the cooldown.
                lastSentMoveTime = Time.time;

                // Get mouse position
                Vector2 mousePos = Mouse.current.position.ReadValue();

                // Convert mouse position to world space using raycast
                if (Physics.Raycast(Camera.main.ScreenPointToRay(mousePos), out RaycastHit hit))
                {
                    // Round float to int
                    int x = Mathf.RoundToInt(hit.point.x);
                    // World z goes out as y, mirroring the incoming mapping; RoundToInt rounds
                    // halves to even, so 2.5 gives 2 and 3.5 gives 4.
                    int y = Mathf.RoundToInt(hit.point.z);

                    SendMove(x, y);
                }
            }
        }
    }
    
    private async void OnApplicationQuit()
    {
        await websocket.Close();
    }

    private async void OnDestroy()
    {
        // Skips closing when no socket was created.
        if (websocket != null) await websocket.Close();
    }
}
