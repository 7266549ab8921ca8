using System.Linq;
using UnityEngine;
using EllaVia.Motion;

using Photon.Pun;
using System.Collections;




/// <summary>
/// The banana muffin's knock-back, patch mode and peel; the throw, homing and scoring are in
/// BananaMuffin.cs.
/// </summary>
public partial class BananaMuffin : MuffinElement
{
    [Tooltip("")]
    public float bananaLiveTime;

    [Tooltip("scriptable checker")]
    public ConfiguredScriptTransfer bananaScriptableType;

    public GameObject muffinHitInterface;
    private OPPMNavigation navigation;

    [Tooltip("Banana peel particle")]
    public GameObject bananaPeel;

    [Tooltip("Banana Activation particle")]
    public GameObject bananaActiveParticle;

    [Tooltip("Is permanent or cast on specific player")]
    public bool patchMode;

    private bool muffinHit;


    private bool patchMuffinIsLive;
    [Tooltip("NAV MESH AGENT")]
    private Collider muffinCollider;

    [PunRPC]
    public void BananaActiveSync(int viewID, bool setState)
    {
        PhotonNetwork.GetPhotonView(viewID).gameObject.SetActive(setState);
    }

    /// <summary>
    /// Called on a scoring hit from OnCollisionEnter in BananaMuffin.cs.
    /// </summary>
    private void KnockBack(Collision obj)
    {
        muffinHit = true;

        //set player to istrigger for no coliision between player, but rigibody calcultion for knockback
        if (patchMode == false)
        {
            navigation.StopSkidding();
            obj.gameObject.GetComponent<CapsuleCollider>().isTrigger = true;
            obj.gameObject.transform.GetComponent<CharacterControllerBanana>().enabled = true;
            StartCoroutine(MuffinLiveTimer());
        }
        else
        {
            StartCoroutine(MuffinLiveTimer());
        }
    }

    //for worldMode
    private void OnCollisionExit(Collision obj)
    {
        if (obj.gameObject.CompareTag("Player") )
        {
            if (patchMode == true)
            {
                navigation.StopSkidding();
                obj.gameObject.transform.GetComponent<CharacterControllerBanana>().enabled = true;
            }

        }

    }

    IEnumerator MuffinLiveTimer()
    {
        yield return new WaitForSeconds(bananaLiveTime);
        navigation.StopSkidding();

        GetComponent<MuffinThrowTrigger>().wasTriggered = false;
        muffinIsLive = false;
        triggerScript.DeactivateMuffin(PhotonView.Get(gameObject).ViewID);
    }

    /// <summary>
    /// Shows the peel and fades the muffin; SplatPlay in BananaMuffin.cs waits for it.
    /// </summary>
    IEnumerator PeelPlay()
    {
        var ps = bananaPeel.transform.Find("BananaPeel").GetComponent<ParticleSystem>();
        var ps2 = transform.Find("explode_effect").GetComponent<ParticleSystem>();
        yield return new WaitForSeconds(ps.main.duration);
        photonView.RPC("BananaPeelEffectSync", RpcTarget.All, PhotonView.Get(bananaPeel).ViewID, true);
        yield return StartCoroutine(FadeAway());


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
    public void BananaMaterialSync(int viewID, float blend, float time)
    {
        if (time == 0) this.gameObject.GetComponent<MeshRenderer>().material.SetFloat("_Effect", blend);
        else if (time == 1) PhotonNetwork.GetPhotonView(viewID).gameObject.GetComponent<MeshRenderer>().material.SetFloat("_Fade", blend);
    }


    [PunRPC]
    public void BananaPeelEffectSync(int viewID, bool activeState)
    {
        PhotonNetwork.GetPhotonView(viewID).gameObject.SetActive(activeState);
    }
}
