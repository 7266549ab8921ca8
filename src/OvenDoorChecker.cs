/*
 * Starts the oven when a door collider owned by this client enters the trigger and cancels cooking
 * when any door collider leaves, playing door sounds for both.
 */
using UnityEngine;
using Photon.Pun;

public class OvenDoorChecker : MonoBehaviourPunCallbacks
{
    [SerializeField] public OvenCook ovenCookScript;
    [SerializeField] public AudioSource openingDoor, closingDoor;

    void OnTriggerEnter(Collider other)
    {
        // Only the client owning the door's PhotonView starts cooking.
        if (other.gameObject.CompareTag("OvenDoor") && other.gameObject.GetComponent<PhotonView>().IsMine)
        {
            if (!ovenCookScript.cookRunning)
            {
                ovenCookScript.CookMuffin();
            }
            closingDoor.Play();
        }
    }

    private void OnTriggerExit(Collider other)
    {
        if (other.gameObject.CompareTag("OvenDoor"))
        {
            //Only stop the speaker if it is still ticking
            if(ovenCookScript.speaker.clip == ovenCookScript.ticking){
                ovenCookScript.speaker.Stop();
            }
            
            // Stops every coroutine on OvenCook, cancelling both the cook and burn timers.
            ovenCookScript.StopAllCoroutines();
            ovenCookScript.cookRunning = false;

            ovenCookScript.smoke.Stop();

            openingDoor.Play();
        }
    }
}
