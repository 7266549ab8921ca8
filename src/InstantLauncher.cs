using Photon.Pun;
using Photon.Realtime;
using UnityEngine;

/// <summary>
/// Puts the player in a room of the open scene: connects when needed, then joins a random room,
/// making one for four players when none is free.
/// </summary>
public class InstantLauncher : MonoBehaviourPunCallbacks
{
    void Start()
    {
        if (PhotonNetwork.IsConnected)
        {
            PhotonNetwork.JoinRandomRoom();
        }
        else
        {
            PhotonNetwork.ConnectUsingSettings();
        }
    }

    public override void OnConnectedToMaster()
    {
        Debug.Log("InstantLauncher: connected, joining a random room");
        PhotonNetwork.JoinRandomRoom();
    }

    public override void OnJoinRandomFailed(short returnCode, string message)
    {
        Debug.Log("InstantLauncher: no free room, making one");
        PhotonNetwork.CreateRoom(null, new RoomOptions { MaxPlayers = 4 });
    }
}
