/*
 * The writing client streams its local scale; readers overwrite their own scale with the received
 * Vector3.
 */
using Photon.Pun;
using UnityEngine;

public class ScaleView : MonoBehaviourPunCallbacks, IPunObservable {
  public void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info) {
    if (stream.IsWriting) {
      stream.SendNext(transform.localScale);
    } else {
      transform.localScale = (Vector3) stream.ReceiveNext();
    }
  }
}
