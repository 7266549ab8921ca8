/*
 * Base for muffin types: ShowDamageEffect sends an RPC so that every client raises the muffin
 * damage event locally with the same position and damage type.
 */
using Photon.Pun;
using UnityEngine;

public class MuffinElement : MonoBehaviourPunCallbacks {
    public Enums.MuffinTypes MuffinType = Enums.MuffinTypes.Plain;

    public void ShowDamageEffect (Vector3 position, Enums.DamageTypes damageType) {
        base.photonView.RPC("DamageEvent", RpcTarget.All, PunExtensions.GetPhotonView (gameObject).ViewID, position, damageType);
    }

    [PunRPC]
    public void DamageEvent(int viewID, Vector3 position, Enums.DamageTypes damageType) {
        Events.InvokeMuffinDamage(position, damageType);
    }
}
