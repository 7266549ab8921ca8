/*
 * Drives a thrown banana muffin in a networked game. Once BananaEffect arms it, it floats without
 * gravity and drifts toward any player inside its trigger. When it hits a player, it moves points
 * from that player's scoreboards to the thrower's, plays effects and knocks the player back.
 * Shared visual and collider changes go out as Photon RPCs keyed by view ID, so every client edits
 * the same object. The muffin returns to its idle state either after muffinLiveTime or once the
 * splat and peel finish after a hit, restoring the small radius, gravity and the trigger's
 * wasTriggered flag.
 */
using System.Collections;
using System.Linq;
using Muffin.Data;
using EllaVia.Motion;
using Photon.Pun;
using UnityEngine;

public partial class BananaMuffin : MuffinElement {
    /// <summary>
    /// Seconds an armed muffin stays live before BananaLiveTimer disarms it; the timer is not
    /// started when patchMode is set.
    /// </summary>
    public float muffinLiveTime;
    public int pointsAdded;
    public int pointsRemoved;
    public int chocolatePoints;
    public int chocolateThowMultiply;
    public float homingStrength;

    private bool muffinIsLive;
    public bool muffinCanHome;
    private bool hasChocolate;

    /// <summary>
    /// Sphere collider radius while idle; activeRadius replaces it while live.
    /// </summary>
    private float inactiveRadius = .38f;

    private Rigidbody rigidBody;
    private MuffinThrowTrigger triggerScript;
    private ParticleSystem splat;
    public AudioSource bananaHum;

    public GameObject gravField;
    public float activeRadius;

    void Awake () {
        triggerScript = GetComponent<MuffinThrowTrigger> ();
        muffinIsLive = false;
        hasChocolate = false;
        splat = gameObject.transform.Find ("Splat!").GetComponent<ParticleSystem> ();
        rigidBody = GetComponent<Rigidbody> ();
        rigidBody.useGravity = true;
        patchMuffinIsLive = false;
        navigation = muffinHitInterface.GetComponent<OPPMNavigation>();
        muffinCollider = muffinHitInterface.GetComponentInChildren<Collider>();
        // Every client starts from the idle radius, the same value both disarm paths restore.
        base.photonView.RPC ("BananaChangeRadius", RpcTarget.All, PunExtensions.GetPhotonView (gameObject).ViewID, inactiveRadius);
        // A visible child whose name contains Chocolate marks a chocolate muffin, which is thrown
        // harder: its grab throw multiplier becomes chocolateThowMultiply instead of 2.
        if (gameObject.GetComponentsInChildren<Transform> ().Any (ITEM => ITEM.gameObject.name.Contains ("Chocolate") && ITEM.gameObject.GetComponent<MeshRenderer> ().enabled)) {
            hasChocolate = true;
            gameObject.GetComponent<VRTK.GrabAttachMechanics.VRTK_TrackObjectGrabAttach> ().throwMultiplier = chocolateThowMultiply;
        } else {
            hasChocolate = false;
            gameObject.GetComponent<VRTK.GrabAttachMechanics.VRTK_TrackObjectGrabAttach> ().throwMultiplier = 2;
        }
    }

    public void BananaEffect () {
        muffinHit = false;
        photonView.RPC("BananaActiveSync", RpcTarget.All, PhotonView.Get(gameObject).ViewID, true);

        //Checking if Basic muffin has chocolate Top
        hasChocolate = gameObject.GetComponentsInChildren<Transform>().Any(ITEM => ITEM.gameObject.name.Contains("Chocolate") && ITEM.gameObject.GetComponent<MeshRenderer>().enabled == true);

        // A patch stays until a player runs into it.
        if (patchMode == false) {
            StartCoroutine (BananaLiveTimer ());
        }

        muffinIsLive = true;
        muffinCanHome = true;

        // Gravity stays off only while live; SplatPlay and BananaLiveTimer each turn it back on.
        rigidBody.useGravity = false;
        bananaHum.Play ();

        base.photonView.RPC ("ObjectActivitySync", RpcTarget.All, PunExtensions.GetPhotonView (gameObject).ViewID, true);
        // The larger radius is applied on every client for as long as the muffin stays live.
        base.photonView.RPC ("BananaChangeRadius", RpcTarget.All, PunExtensions.GetPhotonView (gameObject).ViewID, activeRadius);

    }

    /// <summary>
    /// Any collision while live ends homing, the hum and the light, even against walls; scoring and
    /// effects happen only for a Player object when muffinHit is still false.
    /// </summary>
    private void OnCollisionEnter (Collision obj) {
        if (muffinIsLive) {

            muffinCanHome = false;
            bananaHum.Stop ();
            base.photonView.RPC ("ObjectActivitySync", RpcTarget.All, PunExtensions.GetPhotonView (gameObject).ViewID, false);

            if (obj.gameObject.CompareTag ("Player") && muffinHit == false) {
                // Chocolate shifts both sides by chocolatePoints: for example, with pointsRemoved
                // -10, pointsAdded 10 and chocolatePoints 5, each victim scoreboard gets -15 and
                // each owner scoreboard gets +15.
                if (hasChocolate) {
                    foreach (var t in obj.gameObject.GetComponent<PlayerPoints> ().scoreboards) {
                        t.ScoreChange (pointsRemoved - chocolatePoints);
                    }

                    foreach (var t in GetComponent<MuffinThrowTrigger>().ownerScoreboards) {
                        t.ScoreChange (pointsAdded + chocolatePoints);
                    }
                    ShowDamageEffect(transform.position, Enums.DamageTypes.Banana);

                } else {
                    foreach (var t in obj.gameObject.GetComponent<PlayerPoints> ().scoreboards) {
                        t.ScoreChange (pointsRemoved);
                    }

                    foreach (var t in GetComponent<MuffinThrowTrigger>().ownerScoreboards) {
                        t.ScoreChange(pointsAdded);
                    }
                    ShowDamageEffect(transform.position, Enums.DamageTypes.Banana);
                }

                // Back to the idle radius at once, before the splat and peel coroutines run.
                base.photonView.RPC ("BananaChangeRadius", RpcTarget.All, PunExtensions.GetPhotonView (gameObject).ViewID, inactiveRadius);

                var damageFlash = obj.gameObject.GetComponent<DamageFlash>();
                if (damageFlash != null)
                {
                    damageFlash.Flash();
                }

                // SplatPlay finishes the disarm later; the damage flash and knockback happen in
                // this same frame.
                StartCoroutine (SplatPlay ());
                KnockBack (obj);
            }

        }
    }

    /// <summary>
    /// Each physics step, the muffin moves homingStrength * deltaTime toward the player; for
    /// example, strength 2 at 0.02 s gives 0.04 units. MoveTowards stops at the target rather than
    /// passing it.
    /// </summary>
    private void OnTriggerStay (Collider obj) {
        if (obj.gameObject.CompareTag ("Player")) {
            if (muffinIsLive && muffinCanHome) {
                float step = homingStrength * Time.deltaTime;
                transform.position = Vector3.MoveTowards (transform.position, obj.transform.position, step);
            }
        }
    }

    [PunRPC]
    public void ObjectActivitySync (int viewID, bool setState) {
        // The target is looked up by view ID on each receiving client, and its Point Light child
        // is switched on or off.
        GameObject objectView = PhotonNetwork.GetPhotonView (viewID).gameObject;
        objectView.transform.Find ("Point Light").gameObject.SetActive (setState);
    }

    [PunRPC]
    public void EffectActivitySync (int viewID, bool play) {
        GameObject objectView = PhotonNetwork.GetPhotonView (viewID).gameObject;
        ParticleSystem setPlay = (objectView.transform.Find ("Splat!").GetComponent<ParticleSystem> ());
        if (play) {
            setPlay.Play ();
        } else {
            setPlay.Stop ();
        }
    }
    
    [PunRPC]
    public void BananaChangeRadius (int viewID, float newRadius) {
        var grabbedObject = PhotonNetwork.GetPhotonView (viewID).gameObject;
        grabbedObject.GetComponent<SphereCollider> ().radius = newRadius;
    }

    /// <summary>
    /// Waits for the splat and the peel to finish before clearing wasTriggered and deactivating,
    /// then puts gravity back on.
    /// </summary>
    IEnumerator SplatPlay () {
        base.photonView.RPC ("EffectActivitySync", RpcTarget.All, PunExtensions.GetPhotonView (gameObject).ViewID, true);

        // Waits one full splat duration, then the whole peel coroutine, before the state is reset.
        yield return new WaitForSeconds (splat.main.duration);
        yield return StartCoroutine (PeelPlay ());
        GetComponent<MuffinThrowTrigger> ().wasTriggered = false;
        muffinIsLive = false;
        triggerScript.DeactivateMuffin (PunExtensions.GetPhotonView (gameObject).ViewID);
        rigidBody.useGravity = true;

    }

    /// <summary>
    /// Timed disarm for a muffin that is still live; unlike SplatPlay it plays no effect and
    /// restores the idle radius itself.
    /// </summary>
    IEnumerator BananaLiveTimer () {
        yield return new WaitForSeconds (muffinLiveTime);
        bananaHum.Stop ();
        base.photonView.RPC ("BananaChangeRadius", RpcTarget.All, PunExtensions.GetPhotonView (gameObject).ViewID, inactiveRadius);
        GetComponent<MuffinThrowTrigger> ().wasTriggered = false;
        muffinIsLive = false;
        triggerScript.DeactivateMuffin (PunExtensions.GetPhotonView (gameObject).ViewID);
        rigidBody.useGravity = true;
    }
}
