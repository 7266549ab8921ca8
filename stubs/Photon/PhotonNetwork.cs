// Stand-in for Photon PUN 2's PhotonNetwork client (no Photon server can be reached here): one client, rooms in PhotonServer, callbacks queued and delivered at the end of each frame.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Photon.Realtime;
using UnityEngine;
using UnityEngine.SceneManagement;
using Callback = System.Action<Photon.Pun.MonoBehaviourPunCallbacks>;

namespace Photon.Pun;

public static class PhotonNetwork
{
    static bool connected, offline, inLobby, disconnecting;
    static int lastViewId;
    static readonly List<Callback> queue = new List<Callback>();
    static readonly List<MonoBehaviourPunCallbacks> targets = new List<MonoBehaviourPunCallbacks>();
    static readonly Dictionary<int, PhotonView> views = new Dictionary<int, PhotonView>();
    static readonly Dictionary<string, GameObject> prefabs = new Dictionary<string, GameObject>();

#pragma warning disable CA2255 // hooks into the engine stand-in of this same library
    [ModuleInitializer]
    internal static void Hook()
    {
        EngineLoop.FrameEnded += Deliver;
        EngineLoop.Resetting += Reset;
    }

    public static string GameVersion { get; set; }
    public static Player LocalPlayer { get; } = new Player(true);
    public static Room CurrentRoom { get; private set; }
    public static bool IsConnected => connected || offline;
    /// <summary>
    /// In this stub this is simply IsConnected. In PUN it is true only while the client can accept
    /// operations, so it is false during steps such as joining a room.
    /// </summary>
    public static bool IsConnectedAndReady => IsConnected;
    public static bool InLobby => inLobby;
    public static bool InRoom => CurrentRoom != null;
    public static bool IsMasterClient => LocalPlayer.IsMasterClient;

    // This client (when online) plus everyone in the server's rooms, the local player counted once.
    public static int CountOfPlayers => (connected ? 1 : 0) + PhotonServer.Rooms.Sum(r => r.PlayerCount)
        - (InRoom && PhotonServer.Rooms.Contains(CurrentRoom) ? 1 : 0);

    public static bool OfflineMode
    {
        get => offline;
        set
        {
            if (value && connected)
            {
                Debug.LogError("OfflineMode: can't start while connected to the server");
            }
            else if (value != offline)
            {
                Drop();
                offline = value;
                if (value)
                {
                    Queue(c => c.OnConnectedToMaster());
                }
            }
        }
    }

    /// <summary>
    /// Prefabs have to be registered here in this stub before Instantiate can find them. PUN's
    /// default pool loads them from Resources by name.
    /// </summary>
    public static void RegisterPrefab(string path, GameObject prefab) => prefabs[path] = prefab;

    public static bool ConnectUsingSettings()
    {
        if (IsConnected)
        {
            return Fail("ConnectUsingSettings: already connected");
        }
        connected = true;
        return Queue(c => c.OnConnectedToMaster());
    }

    public static void Disconnect()
    {
        if (IsConnected && !disconnecting)
        {
            // Online, the client stays connected until the server has answered: at the callback.
            disconnecting = connected;
            Drop();
            connected = disconnecting;
            offline = false;
            Queue(c => c.OnDisconnected(DisconnectCause.DisconnectByClientLogic));
        }
    }

    public static bool JoinLobby()
    {
        if (!connected || InRoom || inLobby)
        {
            return Fail("JoinLobby: not connected to the server, or already in a lobby or room");
        }
        inLobby = true;
        Queue(c => c.OnJoinedLobby());
        RoomListChanged();
        return true;
    }

    public static bool LeaveLobby()
    {
        bool was = inLobby;
        inLobby = false;
        return was && Queue(c => c.OnLeftLobby());
    }

    public static bool CreateRoom(string roomName, RoomOptions roomOptions = null, TypedLobby typedLobby = null, string[] expectedUsers = null)
    {
        if (!offline && roomName != null && PhotonServer.Find(roomName) != null)
        {
            return CanMatch("CreateRoom") && Queue(c => c.OnCreateRoomFailed(32766, "A game with the specified id already exist."));
        }
        return CanMatch("CreateRoom") && Create(roomName, roomOptions);
    }

    public static bool JoinRoom(string roomName, string[] expectedUsers = null)
    {
        return CanMatch("JoinRoom") && (offline ? Create(roomName, null) : Join(PhotonServer.Find(roomName)));
    }

    public static bool JoinOrCreateRoom(string roomName, RoomOptions roomOptions, TypedLobby typedLobby, string[] expectedUsers = null)
    {
        Room room = offline || roomName == null ? null : PhotonServer.Find(roomName);
        return CanMatch("JoinOrCreateRoom") && (room == null ? Create(roomName, roomOptions) : Join(room));
    }

    public static bool JoinRandomRoom()
    {
        Room room = PhotonServer.Rooms.Find(r => r.IsOpen && r.IsVisible && r.HasSpace);
        return CanMatch("JoinRandomRoom") && (offline ? Create(null, null)
            : room != null ? Join(room) : Queue(c => c.OnJoinRandomFailed(32760, "No match found")));
    }

    /// <summary>
    /// becomeInactive is ignored in this stub. In PUN it can keep the player inactive in the room
    /// for a later rejoin when the room's PlayerTtl allows it.
    /// </summary>
    public static bool LeaveRoom(bool becomeInactive = true)
    {
        if (!InRoom)
        {
            return Fail("LeaveRoom: not in a room");
        }
        LeaveCurrentRoom();
        return Queue(c => c.OnLeftRoom());
    }

    /// <summary>
    /// In this stub the scene is loaded directly. PUN also pauses its message queue while loading
    /// and, with AutomaticallySyncScene on, makes other clients load the same level.
    /// </summary>
    public static void LoadLevel(int levelNumber) => SceneManager.LoadScene(levelNumber);

    /// <summary>
    /// group and data are ignored in this stub. PUN sends data along so that it appears as the new
    /// views' InstantiationData on every client.
    /// </summary>
    public static GameObject Instantiate(string prefabName, Vector3 position, Quaternion rotation, byte group = 0, object[] data = null)
        => Spawn(prefabName, position, rotation, LocalPlayer);

    // Room objects have no owner: whoever is master client controls them.
    public static GameObject InstantiateRoomObject(string prefabName, Vector3 position, Quaternion rotation, byte group = 0, object[] data = null)
        => IsMasterClient ? Spawn(prefabName, position, rotation, null) : Error("InstantiateRoomObject: only the master client can");

    public static PhotonView GetPhotonView(int viewID) => views.TryGetValue(viewID, out PhotonView view) && view != null ? view : null;

    // The prefab is cloned while inactive, so the clone's Awake/OnEnable see its views set up.
    static GameObject Spawn(string path, Vector3 position, Quaternion rotation, Player owner)
    {
        if (!InRoom || !prefabs.TryGetValue(path, out GameObject prefab) || prefab == null)
        {
            return Error($"PhotonNetwork.Instantiate '{path}': " + (InRoom ? "no prefab registered under that path" : "not in a room"));
        }
        bool active = prefab.activeSelf;
        prefab.SetActive(false);
        GameObject clone = UnityEngine.Object.Instantiate(prefab, position, rotation);
        prefab.SetActive(active);
        foreach (PhotonView view in clone.GetComponentsInChildren<PhotonView>(true))
        {
            view.SetUp(owner);
        }
        clone.SetActive(active);
        return clone;
    }

    static bool CanMatch(string operation) => IsConnected && !disconnecting && !InRoom || Fail(operation + ": not connected, or already in a room");

    static bool Fail(string message) => Error(message) != null;

    static GameObject Error(string message)
    {
        Debug.LogError(message);
        return null;
    }

    static bool Create(string name, RoomOptions options)
    {
        var room = new Room(name ?? Guid.NewGuid().ToString("N"), options ?? new RoomOptions(), 1);
        if (!offline)
        {
            PhotonServer.Rooms.Add(room);
        }
        Queue(c => c.OnCreatedRoom());
        return Enter(room, 1);
    }

    static bool Join(Room room)
    {
        string refusal = room == null ? "Game does not exist" : !room.IsOpen ? "Game closed" : !room.HasSpace ? "Game full" : null;
        if (refusal != null)
        {
            short code = (short)(room == null ? 32758 : !room.IsOpen ? 32764 : 32765);
            return Queue(c => c.OnJoinRoomFailed(code, refusal));
        }
        room.PlayerCount++;
        return Enter(room, ++room.LastActor);
    }

    // Entering a room leaves the lobby (with no callback for that, as in Photon).
    static bool Enter(Room room, int actor)
    {
        inLobby = false;
        CurrentRoom = room;
        LocalPlayer.ActorNumber = actor;
        return Queue(c => c.OnJoinedRoom());
    }

    static void LeaveCurrentRoom()
    {
        PhotonServer.Leave(CurrentRoom, LocalPlayer.ActorNumber);
        CurrentRoom = null;
        LocalPlayer.ActorNumber = -1;
    }

    // Quietly out of room, lobby and connection; the caller queues what it must.
    static void Drop()
    {
        if (InRoom)
        {
            LeaveCurrentRoom();
        }
        connected = inLobby = false;
    }

    // On joining the lobby the whole list comes; after that, only the room that changed.
    internal static void RoomListChanged(Room changed = null)
    {
        if (inLobby)
        {
            List<RoomInfo> list = (changed != null ? new List<Room> { changed } : PhotonServer.Rooms.Where(r => r.IsVisible))
                .Select(r => r.Listing()).ToList();
            Queue(c => c.OnRoomListUpdate(list));
        }
    }

    internal static int Register(PhotonView view)
    {
        views[++lastViewId] = view;
        return lastViewId;
    }

    internal static void Unregister(int viewID) => views.Remove(viewID);

    internal static void AddTarget(MonoBehaviourPunCallbacks target)
    {
        RemoveTarget(target);
        targets.Add(target);
    }

    internal static void RemoveTarget(MonoBehaviourPunCallbacks target) => targets.Remove(target);

    static bool Queue(Callback callback)
    {
        queue.Add(callback);
        return true;
    }

    // Callbacks queued while delivering wait for the next frame's end.
    static void Deliver()
    {
        connected &= !disconnecting;
        disconnecting = false;
        Callback[] due = queue.ToArray();
        queue.Clear();
        foreach (Callback callback in due)
        {
            foreach (MonoBehaviourPunCallbacks target in targets.ToArray())
            {
                if (target != null && targets.Contains(target) && target.enabled && target.gameObject.activeInHierarchy)
                {
                    try
                    {
                        callback(target);
                    }
                    catch (Exception e)
                    {
                        Debug.LogException(e);
                    }
                }
            }
        }
    }

    static void Reset()
    {
        connected = offline = inLobby = disconnecting = false;
        CurrentRoom = null;
        LocalPlayer.ActorNumber = -1;
        PhotonServer.Rooms.Clear();
        views.Clear();
        queue.Clear();
        targets.Clear();
        lastViewId = 0;
    }
}
