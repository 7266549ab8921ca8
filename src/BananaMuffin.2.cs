using System.Linq;
using UnityEngine;
using EllaVia.Motion;

using Photon.Pun;
using System.Collections;




public class BananaMuffin : MuffinElement
{
    public int pointsAdded = 0;
    public int pointsRemoved = 0;

    [Tooltip("Points added for choclate being present, note this points is added to (points Added) and removed from (points removed) normal points")]
    public int chocolatePoints;

    [Tooltip("")]
    public float bananaLiveTime;

    [Tooltip("scriptable checker")]
    public ConfiguredScriptTransfer bananaScriptableType;

    public GameObject muffinHitInterface;
    private OPPMNavigation navID;

    [Tooltip("Banana peel particle")]
    public GameObject bananaPeel;

    [Tooltip("Banana Activation particle")]
    public GameObject bananaActiveParticle;

    [Tooltip("Is permanent or cast on specific player")]
    public bool patchMode;

    private bool hasChocolate;
    private bool muffinHit;


    private bool patchMuffinIsLive;
    private bool muffinIsLive;
    [Tooltip("NAV MESH AGENT")]
    private Collider muffinCollider;

    MuffinThrowTrigger triggerScript;

    void Awake()
    {
        triggerScript = GetComponent<MuffinThrowTrigger>();
        hasChocolate = false;
        muffinIsLive = false;
        patchMuffinIsLive = false;

        

        navID = muffinHitInterface.GetComponent<OPPMNavigation>();
        muffinCollider = muffinHitInterface.GetComponentInChildren<Collider>();
    }


    public void BananaEffect()
    {
        photonView.RPC("BananaActiveSync", RpcTarget.All, PhotonView.Get(gameObject).ViewID, true);

        //Checking if Basic muffin has chocolate Top
        if ((gameObject.GetComponentsInChildren<Transform>().Any(ITEM => ITEM.gameObject.name.Contains("Chocolate") && ITEM.gameObject.GetComponent<MeshRenderer>().enabled == true)))
        {
            hasChocolate = true;

        }
        else
        {
            hasChocolate = false;
        }

        muffinIsLive = true;

        if (patchMode == false)
        {
            StartCoroutine(MuffinLiveTimer());
        }

    }

    [PunRPC]
    public void BananaActiveSync(int viewID, bool setState)
    {
        PhotonNetwork.GetPhotonView(viewID).gameObject.SetActive(setState);
    }

    private void OnCollisionEnter(Collision obj)
    {
        if (obj.gameObject.CompareTag("Player") && muffinIsLive == true && muffinHit == false)
        {
            if (hasChocolate == true)
            {
                PlayerPoints playerPoints = obj.gameObject.GetComponent<PlayerPoints>(); // Ref player points script to access target scoreBoard
                foreach (ScoreboardSync scoreboardSync in playerPoints.scoreboards)
                {
                    scoreboardSync.ScoreChange(pointsRemoved - chocolatePoints); //Remove points to hit player based on player points script
                }

                foreach (ScoreboardSync ownerScoreboards in GetComponent<MuffinThrowTrigger>().ownerScoreboards)
                {
                    ownerScoreboards.ScoreChange(pointsAdded + chocolatePoints); //Add points to the player that threw muffin
                                                                                 // display hit effect on victim 
                    
                    ShowDamageEffect(transform.position, Enums.DamageTypes.Banana);
                }

            }
            else
            {
                PlayerPoints playerPoints = obj.gameObject.GetComponent<PlayerPoints>(); // Ref player points script to access target scoreBoard
                foreach (ScoreboardSync scoreboardSync in playerPoints.scoreboards)
                {
                    scoreboardSync.ScoreChange(pointsRemoved); //Remove points to hit player based on player points script   

                }

                foreach (ScoreboardSync ownerScoreboards in GetComponent<MuffinThrowTrigger>().ownerScoreboards)
                {

                    ownerScoreboards.ScoreChange(pointsAdded); //Add points to the player that threw muffin
                    // display hit effect on victim 
                    
                    ShowDamageEffect(transform.position, Enums.DamageTypes.Banana);
                }
            }

            muffinHit = true;


            var flash = obj.gameObject.GetComponent<DamageFlash>();
            if (flash != null)
                flash.Flash();
            StartCoroutine(SplatPlay());

            //set player to istrigger for no coliision between player, but rigibody calcultion for knockback
            if (patchMode == false)
            {
                navID.StopSkidding();
                obj.gameObject.GetComponent<CapsuleCollider>().isTrigger = true;
                obj.gameObject.transform.GetComponent<CharacterControllerBanana>().enabled = true;
                StartCoroutine(MuffinLiveTimer());
            }
            else
            {
                StartCoroutine(MuffinLiveTimer());
            }
        }

    }

    //for worldMode
    private void OnCollisionExit(Collision obj)
    {
        if (obj.gameObject.CompareTag("Player") )
        {
            if (patchMode == true)
            {
                navID.StopSkidding();
                obj.gameObject.transform.GetComponent<CharacterControllerBanana>().enabled = true;
            }

        }

    }

    IEnumerator MuffinLiveTimer()
    {
        yield return new WaitForSeconds(bananaLiveTime);
        navID.StopSkidding();

        GetComponent<MuffinThrowTrigger>().wasTriggered = false;
        triggerScript.DeactivateMuffin(PhotonView.Get(gameObject).ViewID);
    }

    IEnumerator SplatPlay()
    {
        var ps = bananaPeel.transform.Find("BananaPeel").GetComponent<ParticleSystem>();
        var ps2 = transform.Find("explode_effect").GetComponent<ParticleSystem>();
        yield return new WaitForSeconds(ps.main.duration);
        photonView.RPC("BananaPeelEffectSync", RpcTarget.All, PhotonView.Get(bananaPeel).ViewID, true);
        StartCoroutine(FadeAway());


    }


    IEnumerator FadeAway()
    {
        var timePassed = 0f; // Elapsed time since additive blend started
        while (timePassed < 1.0f)
        {
            // Clamp timePassed for when elapsed time exceeds the transition duration
            timePassed = Mathf.Min(timePassed + Time.deltaTime, 1);

            // Calculate our current blend values. Lerp can be used, but allows for higher values than 1.0
            var currentBlend = timePassed / 1.0f;

            // Set our properties
            photonView.RPC("BananaMaterialSync", RpcTarget.All, PhotonView.Get(bananaPeel.transform.Find("BananaPeel 2 (1)").gameObject).ViewID, currentBlend, 0f);

         

            yield return null;
        }

    }




    [PunRPC]
    public void BananaMaterialSync(int viewID, float floater, float time)
    {
        if (time == 0) this.gameObject.GetComponent<MeshRenderer>().material.SetFloat("_Effect", floater);
        else if (time == 1) PhotonNetwork.GetPhotonView(viewID).gameObject.GetComponent<MeshRenderer>().material.SetFloat("_Fade", floater);
    }


    [PunRPC]
    public void BananaPeelEffectSync(int viewID, bool activeState)
    {
        PhotonNetwork.GetPhotonView(viewID).gameObject.SetActive(activeState);
    }
}
