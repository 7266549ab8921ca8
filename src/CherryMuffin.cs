/*
 * Runs a cherry muffin as a timed bomb: CherryEffect lights the fuse on all clients, reads whether
 * a chocolate top is showing, and starts the countdown. When cherryDetonationTimer ends, every
 * Player object inside the blast sphere is scored once. The matching explosion object is then
 * shown on all clients for half a second, and the muffin is handed back to MuffinThrowTrigger for
 * deactivation. Unlike the other muffins, it scores by area rather than by touch.
 */
using System.Linq;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;
using Photon.Pun;

public class CherryMuffin : MuffinElement
{
    [Tooltip("Time from activation to explosion")]
    public float cherryDetonationTimer = 0.0f;

    [Tooltip("Radius of explosion")]
    public float explosionRadius;

    [Tooltip("Points Added to player who life's muffin")]
    public int pointsAdded = 0;
    [Tooltip("Points to be removed")]
    public int pointsRemoved = 0;

    [Tooltip("Points added for choclate being present, note this points is added to (points Added) and removed from (points removed) normal points")]
    public int chocolatePoints;

    [Tooltip("chocolate top will multipl radius of explousion by this factor")]
    public int chocolateRadiusMultiply;

    //reference to throw script
    MuffinThrowTrigger triggerScript;

    private bool hasChocolate;

    public AudioSource sparkler;
    public GameObject regExplosion;
    public GameObject chocoExplosion;

    void Awake()
    {
        triggerScript = GetComponent<MuffinThrowTrigger>();
        // hasChocolate is set again in CherryEffect on every throw, so this is only a starting
        // value.
        hasChocolate = false;
    }


    public void CherryEffect()
    {

        //fuse particle play
        photonView.RPC("FuseSync", RpcTarget.All, PhotonView.Get(gameObject).ViewID, true);
        // The sparkler sound plays only locally; the fuse particles reach all clients through
        // FuseSync.
        sparkler.Play();

        //Checking if Basic muffin has chocolate Top
        if ((gameObject.GetComponentsInChildren<Transform>().Any(ITEM => ITEM.gameObject.name.Contains("Chocolate") && ITEM.gameObject.GetComponent<MeshRenderer>().enabled == true)))
        {
            hasChocolate = true;

        }
        else
        {
            hasChocolate = false;

        }

        StartCoroutine(CherryLiveTimer());
    }

    IEnumerator CherryLiveTimer()
    {
        print("## Cherry Coroutine Started");
        yield return new WaitForSeconds(cherryDetonationTimer);

        Collider[] objectsHit;

        if (hasChocolate == true)
        {
            // Chocolate scales the radius: explosionRadius 3 with chocolateRadiusMultiply 2 gives
            // a sphere of radius 6. The multiplier is an int, so 0 would shrink the blast to
            // nothing.
            objectsHit = Physics.OverlapSphere(gameObject.transform.position, explosionRadius * chocolateRadiusMultiply);
        }
        else
        {
            objectsHit = Physics.OverlapSphere(gameObject.transform.position, explosionRadius);
        }

        //stop fuse partcile being played
        photonView.RPC("FuseSync", RpcTarget.All, PhotonView.Get(gameObject).ViewID, false);
        sparkler.Stop();
        print("##cherry physics overlap complete");

        // Tracks scored objects, so a Player reached through more than one collider on the same
        // GameObject is scored only once.
        List<GameObject> playersHit = new List<GameObject>();
        foreach (Collider col in objectsHit)
        {
            if (col.gameObject.CompareTag("Player") && !playersHit.Contains(col.gameObject))
            {
                if (hasChocolate == true)
                {
                    PlayerPoints playerPoints = col.GetComponent<PlayerPoints>(); // Ref player points script to access target scoreBoard
                    foreach (ScoreboardSync scoreboardSync in playerPoints.scoreboards)
                    {
                        // With pointsAdded 10, pointsRemoved -10 and chocolatePoints 5, each
                        // victim's scoreboards get -15 and the thrower's get 15 once per player
                        // hit.
                        scoreboardSync.ScoreChange(pointsRemoved - chocolatePoints); //Remove points to hit player based on player points script
                    }

                    foreach (ScoreboardSync ownerScoreboards in GetComponent<MuffinThrowTrigger>().ownerScoreboards)
                    {
                        ownerScoreboards.ScoreChange(pointsAdded + chocolatePoints); //Add points to the player that threw muffin
                        
                    }
                    // display hit effect on victim
                    ShowDamageEffect(transform.position, Enums.DamageTypes.Cherry);

                }
                else
                {
                    PlayerPoints playerPoints = col.GetComponent<PlayerPoints>(); // Ref player points script to access target scoreBoard
                    foreach (ScoreboardSync scoreboardSync in playerPoints.scoreboards)
                    {
                        scoreboardSync.ScoreChange(pointsRemoved); //Remove points to hit player based on player points script   

                    }

                    foreach (ScoreboardSync ownerScoreboards in GetComponent<MuffinThrowTrigger>().ownerScoreboards)
                    {
                        ownerScoreboards.ScoreChange(pointsAdded); //Add points to the player that threw muffin
                        
                    }
                    // display hit effect on victim
                    ShowDamageEffect(transform.position, Enums.DamageTypes.Cherry);
                }
                playersHit.Add(col.gameObject);

                // The flash is optional; players without a DamageFlash are still scored.
                var flash = col.GetComponent<DamageFlash>();
                if (flash != null)
                    flash.Flash();
            }

        }
        print("## cherry playing expload anim");
        //activate explosion
        if (hasChocolate == true)
        {
            photonView.RPC("Explode", RpcTarget.All, PhotonView.Get(chocoExplosion).ViewID, true);
        }
        else
        {
            photonView.RPC("Explode", RpcTarget.All, PhotonView.Get(regExplosion).ViewID, true);
        }

        // Both explosion objects are turned off after the half-second, so the code does not need
        // to remember which one was shown.
        yield return new WaitForSeconds(0.5f);
        photonView.RPC("Explode", RpcTarget.All, PhotonView.Get(chocoExplosion).ViewID, false);
        photonView.RPC("Explode", RpcTarget.All, PhotonView.Get(regExplosion).ViewID, false);
        // Clearing wasTriggered lets MuffinThrowTrigger fire this muffin again on its next
        // release.
        GetComponent<MuffinThrowTrigger>().wasTriggered = false;
        triggerScript.DeactivateMuffin(PhotonView.Get(gameObject).ViewID);

    }


    [PunRPC]
    public void FuseSync(int viewID, bool play)
    {
        // Expects a child named Fuse Burn Effect carrying a ParticleSystem on the object the view
        // ID points to.
        ParticleSystem fuseEffect = PhotonNetwork.GetPhotonView(viewID).gameObject.transform.Find("Fuse Burn Effect").gameObject.GetComponent<ParticleSystem>();
        if (play)
        {
            
            fuseEffect.Play();
        }
        else
        {
            fuseEffect.Stop();
        }

    }

    /// <summary>
    /// Shows or hides the explosion object on every client.
    /// </summary>
    [PunRPC]
    public void Explode(int viewID, bool activeState)
    {
        PhotonNetwork.GetPhotonView(viewID).gameObject.SetActive(activeState);

    }

}
