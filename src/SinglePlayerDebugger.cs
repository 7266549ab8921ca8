/*
 * Starts a one-player offline Photon room in Awake so that, by Start, the ready RPC can run
 * locally and begin the match flow without other players.
 */
using Photon.Pun;
using UnityEngine;
using Muffin.Data;
using Photon.Realtime;
using VRTK;

public class SinglePlayerDebugger : MonoBehaviour
{
    public StartingGame StartGame;

    void Awake()
    {
        PhotonNetwork.OfflineMode = true;
        PhotonNetwork.CreateRoom(null, new RoomOptions() { MaxPlayers = 1, IsOpen = true }, null);
    }

    // Start is called before the first frame update
    void Start()
    {
        DataLoader.Instance.UserData.Offline = true;
        StartGame.ButtonPressed();
        StartGame.RedLogoToggle();
    }

}
