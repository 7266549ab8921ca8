// Stand-in for Photon Realtime's rooms, players and lobby types, plus the Photon server (none can be reached here: rooms live in the process).
using System;
using System.Collections.Generic;
using System.Linq;
using ExitGames.Client.Photon;
using Photon.Pun;

namespace Photon.Realtime;

public enum DisconnectCause
{
    None,
    DisconnectByClientLogic
}

public interface ILobbyCallbacks
{
    void OnJoinedLobby();
    void OnLeftLobby();
    void OnRoomListUpdate(List<RoomInfo> roomList);
}

public class TypedLobby
{
    public static readonly TypedLobby Default = new TypedLobby();
}

public class RoomOptions
{
    public bool IsOpen = true;
    public bool IsVisible = true;
    public int MaxPlayers;
    public Hashtable CustomRoomProperties;
    public string[] CustomRoomPropertiesForLobby;
}

// A room as the lobby lists it (read-only).
public class RoomInfo
{
    protected bool isOpen, isVisible;

    internal RoomInfo(string name, bool open, bool visible, int players, int maxPlayers, Hashtable properties)
    {
        Name = name;
        isOpen = open;
        isVisible = visible;
        PlayerCount = players;
        MaxPlayers = maxPlayers;
        CustomProperties = properties;
    }

    public string Name { get; }
    public bool IsOpen => isOpen;
    public bool IsVisible => isVisible;
    public int PlayerCount { get; internal set; }
    public int MaxPlayers { get; }
    public Hashtable CustomProperties { get; }
    public bool RemovedFromList { get; internal set; }
}

public class Room : RoomInfo
{
    internal readonly string[] LobbyProperties;
    internal int MasterActor = 1, LastActor;

    internal Room(string name, RoomOptions o, int players)
        : base(name, o.IsOpen, o.IsVisible, players, o.MaxPlayers, Copy(o.CustomRoomProperties, null))
    {
        LastActor = players;
        LobbyProperties = o.CustomRoomPropertiesForLobby ?? new string[0];
    }

    public new bool IsOpen
    {
        get => isOpen;
        set { isOpen = value; PhotonServer.Changed(this); }
    }

    public new bool IsVisible
    {
        get => isVisible;
        set { isVisible = value; PhotonServer.Changed(this); }
    }

    internal bool HasSpace => MaxPlayers <= 0 || PlayerCount < MaxPlayers;

    // What the lobby sees: a snapshot with only the properties listed for the lobby, marked removed once
    // the room is hidden or gone.
    internal RoomInfo Listing() => new RoomInfo(Name, isOpen, isVisible, PlayerCount, MaxPlayers, Copy(CustomProperties, LobbyProperties))
        { RemovedFromList = !isVisible || !PhotonServer.Rooms.Contains(this) };

    static Hashtable Copy(Hashtable source, string[] keys)
    {
        var copy = new Hashtable();
        foreach (var pair in source ?? copy)
        {
            if (keys == null || keys.Contains(pair.Key as string))
            {
                copy[pair.Key] = pair.Value;
            }
        }
        return copy;
    }
}

public class Player
{
    internal Player(bool isLocal)
    {
        IsLocal = isLocal;
    }

    public int ActorNumber { get; internal set; } = -1;
    public bool IsLocal { get; }
    public bool IsMasterClient => PhotonNetwork.OfflineMode
        || (PhotonNetwork.CurrentRoom != null && PhotonNetwork.CurrentRoom.MasterActor == ActorNumber);
}

// The in-process server: the rooms every client (this one and those the host makes up) can see.
public static class PhotonServer
{
    public static List<Room> Rooms { get; } = new List<Room>();

    // A room another client made, with that many players in it.
    public static Room AddRoom(string name, RoomOptions options, int players)
    {
        if (players <= 0 || Find(name) != null)
        {
            throw new ArgumentException($"AddRoom '{name}': needs players > 0 and a name not taken");
        }
        var room = new Room(name, options ?? new RoomOptions(), players);
        Rooms.Add(room);
        PhotonNetwork.RoomListChanged(room);
        return room;
    }

    internal static Room Find(string name) => Rooms.Find(r => r.Name == name);

    internal static void Changed(Room room)
    {
        if (Rooms.Contains(room))
        {
            PhotonNetwork.RoomListChanged(room);
        }
    }

    // A player left: the room goes with its last player; the master role passes on.
    internal static void Leave(Room room, int actor)
    {
        bool listed = Rooms.Contains(room);
        room.PlayerCount--;
        if (room.MasterActor == actor)
        {
            room.MasterActor = 0;
        }
        if (room.PlayerCount <= 0)
        {
            Rooms.Remove(room);
        }
        if (listed)
        {
            PhotonNetwork.RoomListChanged(room);
        }
    }
}
