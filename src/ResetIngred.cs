using Muffin.Data;
using System;
using System.Collections;
using UnityEngine;
using Photon.Pun;

public class ResetIngred : MonoBehaviourPunCallbacks
{
    //resets ingredient

    [NonSerialized]
    public Vector3 spawnLocation; //transform at the start of the game
    [NonSerialized]
    public bool isInReset = false; // state to check if in a reset (used in the resetTimer)

    private Rigidbody rigidBody; //ingredient's rigidbody
    private MeshRenderer meshRenderer;

    void Awake()
    {
        // Runs before the Rigidbody is fetched, so ToppingReset must not use it.
        ToppingReset();
        rigidBody = GetComponent<Rigidbody>();
    }

    // Resets gameObjects back to spawn
    public void ResetToSpawn()
    {
        transform.position = spawnLocation;
        rigidBody.velocity = Vector3.zero;
        ToppingReset();
    }

    public void ToppingReset()
    {
        meshRenderer = gameObject.GetComponent<MeshRenderer>();
        if (CompareTag("BatterCup"))
        {
            var muffinComb = gameObject.GetComponent<MuffinCombiner>();

            //resets all variables to there defaults
            muffinComb.hasChocolate = false;
            muffinComb.hasIngredient = false;
            muffinComb.activeIngredient = null;
            muffinComb.ingredAdded = "";
            meshRenderer.enabled = true;

            foreach (Transform child in gameObject.transform)
            {
                // Toppings found here are turned off on every client; buffered RPCs also reach
                // players who join later.
                if (child.gameObject != gameObject && child.gameObject.CompareTag("Topping")) //if child is not parent and has a topping
                {
                    photonView.RPC("ToppingActivitySync",
                                    RpcTarget.AllBuffered, 
                                    child.transform.parent.gameObject.GetPhotonView().ViewID,
                                    child.name,
                                    false);
                }
            }

            // Children whose names contain "Reg" are turned back on after the toppings are
            // cleared, so they end up active.
            foreach (Transform child in gameObject.transform) //sets the class topping back to active
            {
                if (child.gameObject.name.Contains("Reg"))
                {
                    photonView.RPC("ToppingActivitySync",
                                   RpcTarget.AllBuffered,
                                   child.transform.parent.gameObject.GetPhotonView().ViewID,
                                   child.name,
                                   true);
                }
            }
        }
    }

    //resets ingredient after certain time
    public IEnumerator ResetTimer()
    {
        yield return new WaitForSeconds(3.0f);

        // A reset cleared during the three-second wait is skipped.
        if (isInReset)
        {
            ResetToSpawn();
            isInReset = false;
        }

    }

    [PunRPC]
    public void ToppingActivitySync(int viewID, string transformName, bool setState)
    {
        GameObject rcvBatterCup = PhotonNetwork.GetPhotonView(viewID).gameObject;
        // Find looks only at direct children by name, so topping names must be unique under a
        // batter cup.
        rcvBatterCup.transform.Find(transformName).gameObject.SetActive(setState);        
    }
}
