/*
 * Runs a plain muffin's single throw. Once MuffinThrowTrigger calls MuffinEffect, the muffin is
 * live until a timer runs out, and the first Player it touches while live is scored once, with a
 * bigger swing when a chocolate top is showing. Scoring changes the victim's scoreboards and the
 * thrower's scoreboards held on MuffinThrowTrigger, then flashes the victim and, unless the
 * object's name contains Burnt, plays the splat on all clients. Both the splat and the timer end
 * by clearing wasTriggered and muffinIsLive and asking MuffinThrowTrigger to deactivate the muffin
 * across the network.
 */
using System.Linq;
using System.Collections;
using UnityEngine;
using Photon.Pun;

public class BasicMuffin : MuffinElement
{
    public int pointsAdded = 0;
    public int pointsRemoved = 0;

    [Tooltip("Points added for choclate being present, note this points is added to (points Added) and removed from (points removed) normal points")]
    public int chocolatePoints;
    public float muffinLiveTime;

    private bool hasChocolate;
    private bool muffinIsLive;

    private bool muffinHit;

    MuffinThrowTrigger triggerScript;

    void Awake()
    {
        triggerScript = GetComponent<MuffinThrowTrigger>();
        hasChocolate = false;
        muffinIsLive = false;

        //Checking if Basic muffin has chocolate Top
        if ((gameObject.GetComponentsInChildren<Transform>().Any(ITEM => ITEM.gameObject.name.Contains("Chocolate") && ITEM.gameObject.GetComponent<MeshRenderer>().enabled == true)))
        {
            hasChocolate = true;
            return;
        }
        hasChocolate = false;

    }

    public void MuffinEffect()
    {
        muffinHit = false;
        // Chocolate is read again at throw time rather than taken from Awake, because a top counts
        // only while its renderer is enabled, and DeactivateRPC disables Chocolate Top renderers
        // when the muffin is deactivated.
        hasChocolate = gameObject.GetComponentsInChildren<Transform>().Any(ITEM => ITEM.gameObject.name.Contains("Chocolate") && ITEM.gameObject.GetComponent<MeshRenderer>().enabled == true);
       StartCoroutine( MuffinLiveTimer());
        muffinIsLive = true;

        StartCoroutine(MuffinLiveTimer());
    }

    private void OnTriggerEnter(Collider obj)
    {
        // muffinHit lets each throw score at most once; only MuffinEffect clears it.
        if (obj.gameObject.CompareTag("Player") && muffinIsLive == true && muffinHit == false)
        {
            if (hasChocolate == true)
            {
                PlayerPoints playerPoints = obj.GetComponent<PlayerPoints>(); // Ref player points script to access target scoreBoard
                foreach (ScoreboardSync scoreboardSync in playerPoints.scoreboards)
                {
                    // With pointsRemoved -10, chocolatePoints 5 and pointsAdded 10, the victim's
                    // scoreboards get -15 and the thrower's get 15, so chocolate widens both sides
                    // by the same amount.
                    scoreboardSync.ScoreChange(pointsRemoved - chocolatePoints); //Remove points to hit player based on player points script
                }

                foreach (ScoreboardSync ownerScoreboards in GetComponent<MuffinThrowTrigger>().ownerScoreboards)
                {

                    ownerScoreboards.ScoreChange(pointsAdded + chocolatePoints); //Add points to the player that threw muffin
                
                }
                // display hit effect on victim
                ShowDamageEffect(transform.position, Enums.DamageTypes.Normal);

            }
            else
            {
                PlayerPoints playerPoints = obj.GetComponent<PlayerPoints>(); // Ref player points script to access target scoreBoard
                foreach (ScoreboardSync scoreboardSync in playerPoints.scoreboards)
                {
                    scoreboardSync.ScoreChange(pointsRemoved); //Remove points to hit player based on player points script   

                }

                foreach (ScoreboardSync ownerScoreboards in GetComponent<MuffinThrowTrigger>().ownerScoreboards)
                {

                    ownerScoreboards.ScoreChange(pointsAdded); //Add points to the player that threw muffin
                }
                // display hit effect on victim
                ShowDamageEffect(transform.position, Enums.DamageTypes.Normal);
            }

            muffinHit = true;

            var flash = obj.GetComponent<DamageFlash>();
            if (flash != null)
                flash.Flash();

            // A Burnt muffin skips the splat, so it stays until MuffinLiveTimer deactivates it;
            // muffinHit still blocks a second score.
            if (!gameObject.name.Contains("Burnt")) StartCoroutine(SplatPlay());

        }

    }

    [PunRPC]
    public void EffectActivitySync(int viewID, bool play)
    {
        var ps = PhotonNetwork.GetPhotonView(viewID).gameObject.transform.Find("Splat!").GetComponent<ParticleSystem>();

        if (play)
        {
            ps.Play();
        }
        else
        {
            ps.Stop();
        }

    }


    IEnumerator SplatPlay()
    {
     var ps = transform.Find("Splat!").GetComponent<ParticleSystem>();
      // The splat is started through an RPC so every client plays it, while the wait uses the
      // local particle's duration.
      photonView.RPC("EffectActivitySync", RpcTarget.All, PhotonView.Get(gameObject).ViewID, true);
      yield return new WaitForSeconds(ps.main.duration);

        GetComponent<MuffinThrowTrigger>().wasTriggered = false;
        muffinIsLive = false;
        triggerScript.DeactivateMuffin(PhotonView.Get(gameObject).ViewID);

    }

    IEnumerator MuffinLiveTimer()
    {
        yield return new WaitForSeconds(muffinLiveTime);

        GetComponent<MuffinThrowTrigger>().wasTriggered = false;
        muffinIsLive = false;
        triggerScript.DeactivateMuffin(PhotonView.Get(gameObject).ViewID);

    }

}
