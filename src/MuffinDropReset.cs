/*
 * Five seconds after ResetTimer starts, if isInReset is still set, hides the muffin's chocolate
 * top and deactivates the muffin on all clients.
 */
using System.Collections;
using Photon.Pun;
using UnityEngine;

public class MuffinDropReset : MonoBehaviourPunCallbacks {
    [System.NonSerialized]
    public bool isInReset;

    public IEnumerator ResetTimer () {
        yield return new WaitForSeconds (5);

        if (isInReset) {
            base.photonView.RPC ("DeactivateChocolate", RpcTarget.All, PunExtensions.GetPhotonView (gameObject).ViewID);
            isInReset = false;
        }
    }

    [PunRPC]
    void DeactivateChocolate (int viewID) {
        GameObject muffin = PhotonNetwork.GetPhotonView (viewID).gameObject;
        // A muffin whose throw trigger has fired is left as it is, so a thrown muffin is not
        // reset.
        if (muffin.GetComponent<MuffinThrowTrigger> ().wasTriggered) {
            return;
        }
        Transform[] children = muffin.GetComponentsInChildren<Transform> ();

        foreach (var t in children) {

            if (t.name.Contains ("Chocolate Top")) {
                if (t.GetComponent<MeshRenderer> ()) {
                    t.GetComponent<MeshRenderer> ().enabled = false;
                }
            }
        }
        muffin.SetActive (false);
    }
}
