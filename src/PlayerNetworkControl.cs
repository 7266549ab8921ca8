/*
 * Chooses which player rig a networked player shows when enabled: the local client's own player
 * activates PlayerIsMine, and other players activate PlayerIsOther. An auto-play or editor debug
 * client instead raises its root two units, shows the other-player rig with a dummy camera and
 * presses start, returning before PlayerIsMine is touched.
 */
using UnityEngine;
using Photon.Pun;
using Photon.Realtime;
using EllaVia.Motion;
using Muffin.Data;

public class PlayerNetworkControl : MonoBehaviourPunCallbacks, IPunObservable
{
    public GameObject PlayerIsMine;
    public GameObject PlayerIsOther;

    public GameObject DummyCamera;

    public bool DebugAuto = false;

    public override void OnEnable()
    {
        base.OnEnable();

        //If this is a dummied up AI client or a debug client
        if (photonView.IsMine && (DataLoader.Instance.SessionData.DummyAutoPlay || (Application.isEditor && DebugAuto)))
        {
            var root = this.gameObject.transform.root.gameObject;
            root.transform.position += new Vector3(0f, 2, 0);            
            PlayerIsOther.SetActive(true);
            DummyCamera.SetActive(true);

            GameManager.Instance.GetComponent<StartingGame>().ButtonPressed();
            return;
        }

        //the players controlled by the client
        if (photonView.IsMine)
        {
            PlayerIsMine.SetActive(true);
        }
        else //all other players
        {
            PlayerIsOther.SetActive(true);
        }
    }


    public void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
    {
        // Nothing is written or read, so no state is streamed.
        if (stream.IsWriting)
        {

        }
    }
}
