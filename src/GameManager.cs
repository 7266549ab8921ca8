using Photon.Pun;
using UnityEngine;

/// <summary>
/// Puts the local player's networked rig at the first free station spawn and keeps which spawns
/// are taken in step on every client.
/// </summary>
public class GameManager : MonoBehaviourPunCallbacks
{
    public static GameManager Instance;

    public GameObject playerPrefab;
    public Transform[] playerSpawns;
    public bool[] spawnTaken;

    private GameObject localPlayer;

    void Awake()
    {
        Instance = this;
        spawnTaken = new bool[playerSpawns.Length];
    }

    void Start()
    {
        // A room joined before this scene loaded sends no OnJoinedRoom here.
        if (PhotonNetwork.InRoom)
        {
            SpawnPlayer();
        }
    }

    public override void OnJoinedRoom()
    {
        SpawnPlayer();
    }

    void SpawnPlayer()
    {
        if (localPlayer != null)
        {
            return;
        }

        int station = System.Array.IndexOf(spawnTaken, false);
        if (station < 0)
        {
            Debug.Log("No free station for the player");
            return;
        }

        Transform spawn = playerSpawns[station];
        localPlayer = PhotonNetwork.Instantiate(playerPrefab.name, spawn.position, spawn.rotation, 0);
        photonView.RPC("UpdatePlayerSpawns", RpcTarget.AllBuffered, photonView.ViewID, station, true);
    }

    [PunRPC]
    public void UpdatePlayerSpawns(int viewID, int station, bool taken)
    {
        PhotonNetwork.GetPhotonView(viewID).GetComponent<GameManager>().spawnTaken[station] = taken;
    }
}
