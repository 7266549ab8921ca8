/*
 * Fades the headset to black when the player enters an exit trigger, then steps out of Photon one
 * level at a time and loads the lobby scene. Leaving a room or lobby fires a callback that
 * disconnects, and the disconnect callback loads the lobby scene. So the scene changes only at the
 * end of that chain, or at once when already offline.
 */
using Muffin.Data;
using UnityEngine;
using Photon.Pun;
using Photon.Realtime;
using System.Collections;
using UnityEngine.SceneManagement;
using VRTK;

[RequireComponent(typeof(VRTK_HeadsetFade))]
public class QuitGame : MonoBehaviourPunCallbacks
{
    private VRTK_HeadsetFade _headsetFader;
    /// <summary>
    /// Falls back to fetching the fader on first use; RequireComponent keeps one on this object.
    /// </summary>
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

    private void OnTriggerEnter(Collider other)
    {
        if(other.gameObject.CompareTag("ExitTrigger"))
        {
            StartCoroutine(ExitingGame());
        }
    }

    IEnumerator ExitingGame()
    {
        HeadsetFader.Fade(Color.black, 1);

        // Waits half a second longer than the one-second fade so the screen is fully black before
        // leaving.
        yield return new WaitForSeconds(1.5f);
        
        if (PhotonNetwork.InRoom)
        {
            PhotonNetwork.LeaveRoom();
        }
        else if (PhotonNetwork.InLobby)
        {
            PhotonNetwork.LeaveLobby();
        }
        else if (PhotonNetwork.IsConnected)
        {
            PhotonNetwork.Disconnect();
        }
        else
        {
            Debug.Log("Player is exiting the game and is returning to Main Menu");
            SceneManager.LoadScene(DataLoader.Instance.SessionData.SceneLobby);
        }
    }
    public override void OnLeftRoom()
    {
        base.OnLeftRoom();

        Debug.Log("InstantLauncher: Left the room, disconnecting");
        PhotonNetwork.Disconnect();
    }

    public override void OnLeftLobby()
    {
        base.OnLeftLobby();

        PhotonNetwork.Disconnect();
    }

    public override void OnDisconnected(DisconnectCause cause)
    {
        base.OnDisconnected(cause);

        SceneManager.LoadScene(DataLoader.Instance.SessionData.SceneLobby);
    }
}
