/*
 * Coordinates the pre-match countdown across clients. Each ready press is sent as a buffered RPC,
 * so every client, including late joiners, counts the same presses. Each client whose count
 * reaches minPlayers runs the countdown locally once. The countdown hides the room code and
 * pre-game ball and closes the room, then starts the match timer, music and object pool and hides
 * the team canvases.
 */
using Muffin.Data;
using Photon.Pun;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class StartingGame : MonoBehaviourPunCallbacks
{
    /// <summary>
    /// Cleared once the countdown starts so further ready RPCs cannot start it again.
    /// </summary>
    public bool ready;
    public int readyPlayers;
    public int minPlayers;

    public int countdown;
    public Text redText;
    public Text blueText;
    public Text greenText;
    public Text yellowText;

    public GameObject redLogo;
    public GameObject blueLogo;
    public GameObject greenLogo;
    public GameObject yellowLogo;

    public GameObject PreGameBall;

    public AudioSource lobbyMusic;
    public AudioSource set;
    public AudioSource go;
    public AudioSource matchMusic;
    public GameObject chuteDoor;

    public GameObject redCanvas;
    public GameObject blueCanvas;
    public GameObject greenCanvas;
    public GameObject yellowCanvas;

    public ObjPooler pooler;
    public TimeController timeControl;

    public GameObject roomCode;

    private bool pressed;

    public void ButtonPressed()
    {
        // Each client counts once, however often its button is pressed.
        if (pressed)
            return;
        pressed = true;
        // AllBuffered also runs the RPC on the sender and replays it to players who join later.
        photonView.RPC("PlayerReady", RpcTarget.AllBuffered);

    }

    void Awake()
    {
        ready = true;
    }
    [PunRPC]
    public void PlayerReady()
    {
        //counts total ready players
        readyPlayers++;

        // With minPlayers 2, the second ready RPC starts the countdown; a third arriving later is
        // counted but ignored.
        if (readyPlayers >= minPlayers && ready)
        {
            StartCoroutine(ReadyTimer());
            photonView.RPC("PreGameBallDeactivate", RpcTarget.AllBuffered, PreGameBall.GetPhotonView().ViewID, false);
            ready = false;
        }
    }

    IEnumerator ReadyTimer()
    {
        if (roomCode != null)
            photonView.RPC("LogoDeactivate", 
                            RpcTarget.AllBuffered,
                            roomCode.GetPhotonView().ViewID,
                            false);

        // Closing the room makes it fail the IsOpen check used when joining by code.
        photonView.RPC("LockRoom", RpcTarget.AllBuffered);

        // Counts down one value per second: a countdown of 3 shows 3, 2, 1, so SET appears three
        // seconds in and GO two seconds later. The field itself ends at zero.
        while (countdown > 0)
        {
            redText.text = countdown.ToString();
            blueText.text = countdown.ToString();
            greenText.text = countdown.ToString();
            yellowText.text = countdown.ToString();

            yield return new WaitForSeconds(1);

            countdown--;
        }

        redText.text = "SET";
        blueText.text = "SET";
        greenText.text = "SET";
        yellowText.text = "SET";

        lobbyMusic.Stop();
        set.Play();

        yield return new WaitForSeconds(2);

        redText.text = "GO!";
        blueText.text = "GO!";
        greenText.text = "GO!";
        yellowText.text = "GO!";

        TimeController.instance.BeginTimer();
        go.Play();
        matchMusic.Play();
        pooler.OnMatchStart();

        yield return new WaitForSeconds(1);
        // The team canvases stay up for one more second so GO is visible.
        redCanvas.SetActive(false);
        blueCanvas.SetActive(false);
        greenCanvas.SetActive(false);
        yellowCanvas.SetActive(false);
        timeControl.StartButtonsOff();
    }

    //done locally
    public void RedLogoToggle()
    {
        // Flips this client's red logo without any RPC, so other players do not see it.
        redLogo.SetActive(!redLogo.activeSelf);
    }

    //done locally
    public void BlueLogoToggle()
    {
        blueLogo.SetActive(!blueLogo.activeSelf);
    }
    //done locally
    public void GreenLogoToggle()
    {
        greenLogo.SetActive(!greenLogo.activeSelf);
    }
    //done locally
    public void YellowLogoToggle()
    {
        yellowLogo.SetActive(!yellowLogo.activeSelf);
    }

    [PunRPC]
    public void LogoDeactivate(int viewID, bool activeState)
    {
        Debug.Log("## Deactivate Logo happening, view ID is: " + PhotonNetwork.GetPhotonView(viewID).gameObject.name);
        PhotonNetwork.GetPhotonView(viewID).gameObject.SetActive(activeState);
    }

    [PunRPC]
    public void LockRoom()
    {
        if(PhotonNetwork.IsMasterClient)
            PhotonNetwork.CurrentRoom.IsOpen = false;
    }

    [PunRPC]
    public void PreGameBallDeactivate(int viewID, bool activeState)
    {
        PhotonNetwork.GetPhotonView(viewID).gameObject.SetActive(activeState);
    }
}
