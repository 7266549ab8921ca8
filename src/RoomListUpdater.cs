/*
 * Lobby screen that connects to Photon, joins the default lobby and keeps a local copy of its room
 * list, which both hosting and joining check. Hosting picks a five-digit code not in that list and
 * joins or creates a room with it. The creator loads the custom scene itself, while joiners load
 * it through Photon once in the room. Joining by code goes ahead only for a listed, open room;
 * otherwise a failure message fades out.
 */
using Muffin.Data;
using Photon.Pun;
using Photon.Realtime;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;
using UnityEngine.SceneManagement;
using VRTK;
using ExitGames.Client.Photon;
using Hashtable = ExitGames.Client.Photon.Hashtable;


[RequireComponent(typeof(VRTK_HeadsetFade))]
public class RoomListUpdater : MonoBehaviourPunCallbacks, ILobbyCallbacks 
{
    
    private string gameVersion = "1";

    /// <summary>
    /// Built up from incremental lobby updates, so it is empty until the first update after joining
    /// the lobby.
    /// </summary>
    public List<RoomInfo> currentRoomList = new List<RoomInfo>();

    public CanvasGroup joinFailedCanvas;

    /// <summary>
    /// Alpha subtracted each frame: 0.05 empties the canvas in 20 frames after the half-second
    /// hold.
    /// </summary>
    public float failedFadeTime;

    private bool isConnecting;

    /// <summary>
    /// Guards HostRoom against a nested or repeated call while a code is being chosen.
    /// </summary>
    private bool pickingRoomCode;
    private VRTK_HeadsetFade _headsetFader;
    public VRTK_HeadsetFade HeadsetFader
    {
        get
        {
            if (_headsetFader == null)
            {
                Debug.Log("InstantLauncher: _headsetFader was null");
                _headsetFader = GetComponent<VRTK_HeadsetFade>();
            }

            return _headsetFader;
        }
    }

    private string joinRoomCode;

    private bool rejoinLobby;
    public static string roomCode;

    //MULTIPLAYER
    #region Photon Server Connection
    public override void OnRoomListUpdate(List<RoomInfo> roomList)
    {
        base.OnRoomListUpdate(roomList);
        // Each update names only the rooms that changed; a room gone from the lobby comes marked
        // as removed.
        foreach(RoomInfo info in roomList)
        {
            currentRoomList.RemoveAll(room => room.Name == info.Name);
            if (!info.RemovedFromList)
                currentRoomList.Add(info);
            Debug.Log("# LIST UPDATED WITH" + info.Name); 
        }
        Debug.Log("# LIST UPDATE COMPLETE");
       
    }

    public void Start()
    {
        rejoinLobby = false;
        if (!PhotonNetwork.IsConnected)
            {
                // Connecting leads to OnConnectedToMaster, which joins the lobby that feeds the
                // room list.
                isConnecting = PhotonNetwork.ConnectUsingSettings();
                PhotonNetwork.GameVersion = gameVersion;
        }
    }

    void Awake()
    {
        _headsetFader = GetComponent<VRTK_HeadsetFade>();
    }

    public override void OnConnectedToMaster()
    {
        PhotonNetwork.JoinLobby();
    }




    public void HostRoom()
    {
        if (!pickingRoomCode)
        {
            pickingRoomCode = true;
            bool roomCodeFree = false;

            while (!roomCodeFree)
            {
                // Integer Random.Range excludes the maximum, so codes run from 10000 to 99998 and
                // always have five digits.
                roomCode = Random.Range(10000, 99999).ToString();
                
                
                // Only rooms already in the lobby list are checked; the loop repeats until a code
                // misses them all.
                if (currentRoomList.Any(roomInfo => roomInfo.Name == roomCode))
                {
                    roomCodeFree = false;
                    Debug.Log("# Genterated room name " + roomCode + ", but name was taken");
                }
                else 
                {
                    Debug.Log("# Genterated room name " + roomCode + ", this name can be used! :D");
                    roomCodeFree = true;
                    StartPhotonRoom();
                    break;
                }
            }
            pickingRoomCode = false;
        }

    }

    void StartPhotonRoom()
    {
        string[] customLobbyProps = new string [1];

        customLobbyProps[0] = "isPrivate";

        Hashtable cp = new Hashtable { { "isPrivate","true"} };

        RoomOptions roomOpts = new RoomOptions {IsVisible = true , MaxPlayers = 4, CustomRoomProperties = cp, CustomRoomPropertiesForLobby = customLobbyProps};
        print("# PhotonRoom now starting!");
        // If the code already exists on the server this joins it instead, so OnCreatedRoom does
        // not run and OnJoinedRoom loads the scene for this non-master client.
        PhotonNetwork.JoinOrCreateRoom(roomCode, roomOpts, TypedLobby.Default);
    }
    

    public override void OnCreatedRoom()
    {
        base.OnCreatedRoom();
        print("# Photon Room Created, loading level!");

        Debug.Log("# Photon Connection status is: " + PhotonNetwork.IsConnected);
                    
        SceneManager.LoadScene(DataLoader.Instance.SessionData.SceneCustom);
        
        print("# Load Level Attempted");
        
    }

    
   
    public void JoinGame(string code)
    {
        joinRoomCode = code;

        // Closed rooms, such as matches whose countdown has locked them, are refused here.
        if(currentRoomList.Any(room => room.Name == code && room.IsOpen))
        {
            StartCoroutine(JoinGameFade());
        }    
        else StartCoroutine(JoinFailedFade());

    }

    IEnumerator JoinFailedFade()
    {
       
        joinFailedCanvas.alpha = 1;

        yield return new WaitForSeconds(0.5f);

        while(joinFailedCanvas.alpha > 0)
        {
            joinFailedCanvas.alpha -= failedFadeTime;
            yield return new WaitForEndOfFrame();
        }

    }

    IEnumerator JoinGameFade()
    {
        // The half-second fade and wait finish before JoinRoom so the scene change happens behind
        // a black screen.
        HeadsetFader.Fade(Color.black, 0.5f);
        yield return new WaitForSeconds(0.5f);

        PhotonNetwork.JoinRoom(joinRoomCode);
    }
    
    public override void OnJoinedRoom()
    {
        base.OnJoinedRoom();

        // The creator has already loaded the scene in OnCreatedRoom.
        if (!PhotonNetwork.IsMasterClient)
            PhotonNetwork.LoadLevel(DataLoader.Instance.SessionData.SceneCustom);

    }
    #endregion
    
}
