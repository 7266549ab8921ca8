/*
 * Decides when a released muffin counts as thrown, starts the matching muffin behaviour, and holds
 * the deactivation step they all end with. OnGrabRelease fires once the rigidbody is fast enough
 * and picks the muffin script by the object's name. The muffin scripts clear wasTriggered and call
 * DeactivateMuffin when their effect ends.
 */
using System.Collections;

using UnityEngine;

using Photon.Pun;

public class MuffinThrowTrigger : MonoBehaviourPunCallbacks
{
    [Tooltip("Time for polling velocity")]
    public int timer;
    public float velocityTrigger;
    int time;

    [System.NonSerialized]
    public bool wasTriggered;
    Rigidbody rigidBody;
    AudioSource woosh;
    public GameObject trail;

    [System.NonSerialized]
    public ScoreboardSync[] ownerScoreboards;


    void Awake()
    {
        wasTriggered = false;
        rigidBody = this.gameObject.GetComponent<Rigidbody>();
        woosh = GetComponent<AudioSource>();

    }

    public void OnGrabRelease()
    {
        // The loop runs inside one call, so every pass reads the same velocity; wasTriggered stops
        // it after the first success, and time is reset for the next release. With velocityTrigger
        // 4, a speed of 5 triggers.
        while (time < timer && wasTriggered == false)
        {
            time++;

            if(rigidBody.velocity.magnitude >= velocityTrigger)
            {
                //check users muffin selection
                StartCoroutine(MuffinActivate());
                wasTriggered = true;
                woosh.Play();
                trail.SetActive(true);
            }

        }

        time = 0;
    }

    IEnumerator MuffinActivate()
    {
        // Name order decides the script: a name containing none of Blueberry, Cherry or Banana
        // falls through to BasicMuffin.
        if (this.gameObject.name.Contains("Blueberry"))
        {
            this.gameObject.GetComponent<BlueberryMuffin>().BlueberryScatter();
        }
        else if (this.gameObject.name.Contains("Cherry"))
        {
            this.gameObject.GetComponent<CherryMuffin>().CherryEffect();
        }
        else if (this.gameObject.name.Contains("Banana"))
        {
            this.gameObject.GetComponent<BananaMuffin>().BananaEffect();
        }
        else
        {
            this.gameObject.GetComponent<BasicMuffin>().MuffinEffect();
        }

        yield return null;
    }

    public void DeactivateMuffin(int viewID)
    {
        this.photonView.RPC("DeactivateRPC", RpcTarget.All, viewID);
    }

    [PunRPC]
    public void DeactivateRPC(int viewID)
    {
        GameObject muffin = PhotonNetwork.GetPhotonView(viewID).gameObject;

        // Runs on every client, hiding all Chocolate Top renderers under the muffin so the next
        // throw starts without chocolate.
        foreach (Transform muffinChild in muffin.GetComponentsInChildren<Transform>())
        {
            if (muffinChild.name.Contains("Chocolate Top"))
            {
                if (muffinChild.GetComponent<MeshRenderer>()) muffinChild.GetComponent<MeshRenderer>().enabled = false;
            }
        }

        trail.SetActive(false);
        muffin.SetActive(false);
    }


}
