/*
 * Runs a blueberry muffin's throw, which splits into mini muffins after a delay. BlueberryScatter
 * makes the main muffin live at once and schedules the scatter. When the scatter fires, each mini
 * is shown on all clients and given the main muffin's velocity, and it also gets its own chocolate
 * top if the main muffin had a visible one. The main muffin scores the first Player it touches
 * while live, like the basic muffin. After muffinLiveTime, MuffinEndState undoes everything: the
 * minis are hidden and returned to their recorded spots, the main muffin is rescaled and
 * deactivated, and the flags are cleared.
 */
using System.Collections;
using System.Linq;

using UnityEngine;

using Photon.Pun;

public class BlueberryMuffin : MuffinElement
{
    [Tooltip("Points Added to player who life's muffin")]
    public int pointsAdded = 0;
    [Tooltip("Points to be removed")]
    public int pointsRemoved = 0;

    [Tooltip("Points added for choclate being present, note this points is added to (points Added) and removed from (points removed) normal points")]
    public int chocolatePoints;

    [Tooltip("Timer Delay for projectiles to activate")]
    public float delayScatterTimer;
    [Tooltip("time for which the muffin is live and can be hit")]
    public float muffinLiveTime;
    Vector3 parentScale;

    public GameObject[] miniMuffins;

    /// <summary>
    /// Filled in Awake in the same order as miniMuffins, so MuffinEndState can put each mini back
    /// by index.
    /// </summary>
    private Vector3[] spawnLocations;
    private bool muffinIsLive;
    private Vector3 miniScale;

    private bool muffinHit;
    private bool hasChocolate;

    public GameObject MainChocoTop;

    void Awake()
    {
        muffinIsLive = false;
        hasChocolate = false;

        spawnLocations = new Vector3[miniMuffins.Length];

        int i = 0;
        foreach (GameObject miniMuffin in miniMuffins)
        {
            miniScale = miniMuffin.transform.localScale;
            spawnLocations[i] = miniMuffin.transform.localPosition;
            i++;
        }

    }

    private void OnTriggerEnter(Collider obj)
    {
        // Same one-score-per-throw guard as the basic muffin; muffinHit is cleared only in
        // BlueberryScatter.
        if (obj.gameObject.CompareTag("Player") && muffinIsLive == true && muffinHit == false)
        {
            if (hasChocolate == true)
            {
                PlayerPoints playerPoints = obj.GetComponent<PlayerPoints>(); // Ref player points script to access target scoreBoard
                foreach (ScoreboardSync scoreboardSync in playerPoints.scoreboards)
                {
                    // With pointsAdded 10, pointsRemoved -10 and chocolatePoints 5, the victim's
                    // scoreboards get -15 and the thrower's get 15.
                    scoreboardSync.ScoreChange(pointsRemoved - chocolatePoints); //Remove points to hit player based on player points script
                }

                foreach (ScoreboardSync ownerScoreboards in GetComponent<MuffinThrowTrigger>().ownerScoreboards)
                {
                    ownerScoreboards.ScoreChange(pointsAdded + chocolatePoints); //Add points to the player that threw muffin
                    
                }
                // display hit effect on victim
                ShowDamageEffect(transform.position, Enums.DamageTypes.BlueBerry);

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
                ShowDamageEffect(transform.position, Enums.DamageTypes.BlueBerry);
            }
            muffinHit = true;

            var flash = obj.GetComponent<DamageFlash>();
            if (flash != null)
                flash.Flash();

        }
    }

    public void BlueberryScatter()
    {
        // Chocolate is read at throw time from whether a Chocolate child's renderer is enabled;
        // the result decides both the minis' tops and whether the main muffin shrinks.
        muffinHit = false;
        //Checking if Basic muffin has chocolate Top
        if ((gameObject.GetComponentsInChildren<Transform>().Any(ITEM => ITEM.gameObject.name.Contains("Chocolate") && ITEM.gameObject.GetComponent<MeshRenderer>().enabled == true)))
        {
            hasChocolate = true;

        }
        else
        {
            hasChocolate = false;

        }

        StartCoroutine(muffinDelayedScatter());
        // The main muffin is live from the throw on, so it can score during delayScatterTimer
        // before the minis appear.
        muffinIsLive = true;
    }

    IEnumerator muffinDelayedScatter()
    {
        yield return new WaitForSeconds(delayScatterTimer);

        if (hasChocolate == true)
        {
            
            foreach (var muffin in miniMuffins)
            {
                foreach (Transform miniMuffinChild in muffin.transform)
                {

                    if (miniMuffinChild.name.Contains("Chocolate"))
                    {
                        // Enabling the renderer is what gives a mini its chocolate top, since the
                        // chocolate checks read MeshRenderer.enabled.
                        photonView.RPC("ChocolateTopSync", RpcTarget.All, PhotonView.Get(miniMuffinChild.gameObject).ViewID, true);
                    }

                }

                muffin.GetComponent<OwnershipRequest>().GrabTakeoverRequest();
                photonView.RPC("BlueberryActivitySync", RpcTarget.All, PhotonView.Get(muffin).ViewID, true);

                // Each mini starts with the main muffin's current velocity, so the spread carries
                // on along the throw.
                muffin.GetComponent<Rigidbody>().velocity = GetComponent<Rigidbody>().velocity;
            }

            StartCoroutine(MuffinLiveTimer());
        }
        else
        {
            // Without chocolate, the minis are released without tops and the main muffin is then
            // shrunk to 0.2 on all clients; the chocolate branch leaves its scale alone.
            foreach (var muffin in miniMuffins)
            {

                muffin.GetComponent<OwnershipRequest>().GrabTakeoverRequest();

                photonView.RPC("BlueberryActivitySync", RpcTarget.All, PhotonView.Get(muffin).ViewID, true);

                muffin.GetComponent<Rigidbody>().velocity = GetComponent<Rigidbody>().velocity;
            }
            //miniscale applying
            photonView.RPC("MuffinScaleUpdate", RpcTarget.All, PhotonView.Get(gameObject).ViewID, new Vector3(0.2f, 0.2f, 0.2f));
            Debug.Log("## Main bluberry scale shrunk");
            StartCoroutine(MuffinLiveTimer());
        }



    }

    /// <summary>
    /// Plays the main muffin's splat on all clients, waits for the particle's duration, then runs
    /// the same end state as the timer.
    /// </summary>
    IEnumerator SplatPlay()
    {
      var ps = transform.Find("Splat!").GetComponent<ParticleSystem>();
      photonView.RPC("EffectActivitySync", RpcTarget.All, PhotonView.Get(gameObject).ViewID, true);

        yield return new WaitForSeconds(ps.main.duration);

        StartCoroutine(MuffinEndState());

     }


    IEnumerator MuffinLiveTimer()
    {
        yield return new WaitForSeconds(muffinLiveTime);

        StartCoroutine(MuffinEndState());

    }

    
    /// <summary>
    /// Puts the throw back to its starting state. The minis lose their chocolate tops, are hidden,
    /// and are moved back to the positions Awake recorded. The main muffin returns to 0.4 scale and
    /// is hidden with its chocolate top off. The throw flags and trail are reset so a later grab
    /// release can trigger again.
    /// </summary>
    IEnumerator MuffinEndState()
    {
        int i = 0;
        foreach (var muffin in miniMuffins)
        {

            foreach (Transform miniMuffinChild in muffin.transform)
            {

                if (miniMuffinChild.name.Contains("Chocolate"))
                {
                    photonView.RPC("ChocolateTopSync", RpcTarget.All, PhotonView.Get(miniMuffinChild.gameObject).ViewID, false);
                }

            }

            photonView.RPC("BlueberryActivitySync", RpcTarget.All, PhotonView.Get(muffin).ViewID, false);
            // spawnLocations[i] pairs with miniMuffins[i] by the order in which Awake walked them.
            muffin.transform.localPosition = spawnLocations[i];

            i++;
        }

        //down size back to default and toggle main parent to false
        photonView.RPC("MuffinScaleUpdate", RpcTarget.All, PhotonView.Get(gameObject).ViewID, new Vector3(0.4f, 0.4f, 0.4f));

        // The main muffin is deactivated here through BlueberryActivitySync rather than through
        // MuffinThrowTrigger.DeactivateMuffin.
        photonView.RPC("BlueberryActivitySync", RpcTarget.All, PhotonView.Get(gameObject).ViewID, false);
        photonView.RPC("ChocolateTopSync", RpcTarget.All, PhotonView.Get(MainChocoTop).ViewID, false);

        hasChocolate = false;

        GetComponent<MuffinThrowTrigger>().wasTriggered = false;
        GetComponent<MuffinThrowTrigger>().trail.SetActive(false);
        muffinIsLive = false;
        yield return null;
    }

    /// <summary>
    /// Runs on every client; the view ID selects whose scale changes.
    /// </summary>
    [PunRPC]
    public void MuffinScaleUpdate(int viewID, Vector3 scale)
    {
        PhotonNetwork.GetPhotonView(viewID).gameObject.transform.localScale = scale;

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

    [PunRPC]
    public void BlueberryActivitySync(int viewID, bool setState)
    {
        PhotonNetwork.GetPhotonView(viewID).gameObject.SetActive(setState);
    }

    /// <summary>
    /// Toggles only the renderer, which is the state the chocolate checks read.
    /// </summary>
    [PunRPC]
    public void ChocolateTopSync(int viewID, bool setState)
    {
        PhotonNetwork.GetPhotonView(viewID).gameObject.GetComponent<MeshRenderer>().enabled = setState;
    }
}
