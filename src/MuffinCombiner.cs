/*
 * Builds a muffin's look from ingredients touched to it while both objects are held by VR
 * controllers. A matching topping child is switched on, and a chocolate ingredient swaps the
 * regular batter for chocolate batter. Visibility changes reach every client through the
 * BatterActivitySync RPC, and each used ingredient is released and sent back to its spawn point.
 * Once hasIngredient or hasChocolate is set, later touches of that kind are ignored.
 */
using System;
using System.Collections.Generic;
using Photon.Pun;
using UnityEngine;

public class MuffinCombiner : MonoBehaviourPunCallbacks {
    public GameObject chocolateBatter, regBatter;

    [Serializable]
    public class Topping {
        public string ingredientName;
        public GameObject toppingObj;
    }

    public List<Topping> toppings;

    [NonSerialized]
    public bool hasIngredient;
    [NonSerialized]
    public string activeIngredient;
    [NonSerialized]
    public bool hasChocolate;
    [NonSerialized]
    public string ingredAdded;

    void Awake () {
        ingredAdded = "";
        // Every client starts with the regular batter shown and the chocolate batter hidden.
        base.photonView.RPC ("BatterActivitySync", RpcTarget.All, PunExtensions.GetPhotonView (chocolateBatter.transform.parent.gameObject).ViewID, chocolateBatter.name, false);
        base.photonView.RPC ("BatterActivitySync", RpcTarget.All, PunExtensions.GetPhotonView (regBatter.transform.parent.gameObject).ViewID, regBatter.name, true);

        hasIngredient = false;
        hasChocolate = false;
        activeIngredient = null;
    }

    private void OnTriggerEnter (Collider itemTouched) {

        if (itemTouched.CompareTag ("Ingredient")) {

            // Both the muffin and the ingredient need children, and each must carry a VRTK
            // controller attach point, before anything mixes.
            if (transform.childCount > 0 && itemTouched.transform.childCount > 0) {

                if (transform.Find ("[VRTK][AUTOGEN][RightControllerScriptAlias][Original][Controller][AttachPoint]") ||
                    transform.Find ("[VRTK][AUTOGEN][LeftControllerScriptAlias][Original][Controller][AttachPoint]")
                ) {

                    if (itemTouched.transform.Find ("[VRTK][AUTOGEN][RightControllerScriptAlias][Original][Controller][AttachPoint]") ||
                        itemTouched.transform.Find ("[VRTK][AUTOGEN][LeftControllerScriptAlias][Original][Controller][AttachPoint]")
                    ) {

                        if (!hasIngredient) {

                            foreach(var t in toppings) {

                                // Matches by substring of the ingredient's object name, with the
                                // chocolate ingredient left to the branch below. Every topping
                                // that matches in one touch is applied, and the last one sets
                                // ingredAdded and activeIngredient.
                                if (itemTouched.gameObject.name.Contains (t.ingredientName) && !itemTouched.gameObject.name.Contains ("chocolate")) {

                                    ingredAdded = t.ingredientName;
                                    // The topping is found among this muffin's children by the
                                    // name of the toppingObj entry.
                                    GameObject top = transform.Find (t.toppingObj.name).gameObject;

                                    base.photonView.RPC ("BatterActivitySync", RpcTarget.All, PunExtensions.GetPhotonView (top.transform.parent.gameObject).ViewID, top.name, true);
                                    hasIngredient = true;
                                    activeIngredient = top.name;

                                    // The grab is released before the reset, so the ingredient
                                    // goes back to spawn out of the player's hand.
                                    itemTouched.GetComponent<VRTK.GrabAttachMechanics.VRTK_TrackObjectGrabAttach> ().StopGrab (true);
                                    itemTouched.GetComponent<ResetIngred> ().ResetToSpawn ();
                                }
                            }

                        }

                        if (!hasChocolate && itemTouched.gameObject.name.Contains ("chocolate")) {

                            base.photonView.RPC ("BatterActivitySync", RpcTarget.All, PunExtensions.GetPhotonView (chocolateBatter.transform.parent.gameObject).ViewID, chocolateBatter.name, true);
                            base.photonView.RPC ("BatterActivitySync", RpcTarget.All, PunExtensions.GetPhotonView (regBatter.transform.parent.gameObject).ViewID, regBatter.name, false);

                            hasChocolate = true;

                            itemTouched.GetComponent<VRTK.GrabAttachMechanics.VRTK_TrackObjectGrabAttach> ().StopGrab (true);
                            itemTouched.GetComponent<ResetIngred> ().ResetToSpawn ();
                        }
                    }

                }

            }
        }

    }

    [PunRPC]
    public void BatterActivitySync (int viewID, string transformName, bool setState) {

        GameObject activityObj = PhotonNetwork.GetPhotonView (viewID).gameObject;
        activityObj.transform.Find (transformName).gameObject.SetActive (setState);
    }

}
