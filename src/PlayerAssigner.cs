/*
 * Ties players to a station. Entering the trigger hands the player this station's scoreboards.
 * Leaving it sends a buffered RPC through the GameManager telling every client to mark this
 * station's spawn as false.
 */
using UnityEngine;
using Photon.Pun;
using static MuffinThrowTrigger;
using UnityEngine.SceneManagement;

public class PlayerAssigner : MonoBehaviourPunCallbacks
{
    [SerializeField] public ScoreboardSync[] stationScoreBoards;
    [SerializeField] public int stationNumber;
    
    public void OnTriggerEnter(Collider other)
    {
        // Overwrites any earlier assignment, so the last station a player entered is the one that
        // holds.
        if (other.gameObject.CompareTag("Player")){
            PlayerPoints playerPoints = other.gameObject.GetComponent<PlayerPoints>();
            playerPoints.scoreboards = stationScoreBoards;
        }    
    }

    public void OnTriggerExit(Collider other)
    {  
        if (other.gameObject.CompareTag ("Player")){

            // Only station numbers 0 to 3 send the RPC; any other value sends nothing, and the
            // GameManager's own view ID is passed along.
            if (stationNumber == 0) {
                GameManager.Instance.photonView.RPC("UpdatePlayerSpawns", RpcTarget.AllBuffered, GameManager.Instance.gameObject.GetPhotonView().ViewID, 0, false);
            }
            if (stationNumber == 1) {
                GameManager.Instance.photonView.RPC("UpdatePlayerSpawns", RpcTarget.AllBuffered, GameManager.Instance.gameObject.GetPhotonView().ViewID, 1, false);
            }
            if (stationNumber == 2) {
                GameManager.Instance.photonView.RPC("UpdatePlayerSpawns", RpcTarget.AllBuffered, GameManager.Instance.gameObject.GetPhotonView().ViewID, 2, false);
            }
            if (stationNumber == 3) {
                GameManager.Instance.photonView.RPC("UpdatePlayerSpawns", RpcTarget.AllBuffered, GameManager.Instance.gameObject.GetPhotonView().ViewID, 3, false);
            }
            
        }
    }
}
