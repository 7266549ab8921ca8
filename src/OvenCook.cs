/*
 * Runs an oven that turns batter cups into muffins after one delay and muffins into burnt ones
 * after another, scoring each result on the station's scoreboards. CookMuffin checks what sits
 * inside a box at the oven, starting CookTimer for batter cups and BurnTimer for muffins.
 * CookTimer ends by starting BurnTimer, so freshly cooked muffins burn if left inside. Finished
 * muffins come from the ObjPooler, take the cup's place, receive the station scoreboards and are
 * enabled on all clients through buffered RPCs. OvenDoorChecker calls CookMuffin and cancels the
 * timers when the door opens.
 */
using System.Collections;
using System.Collections.Generic;
using Photon.Pun;
using System.Linq;
using UnityEngine;

public class OvenCook : MonoBehaviourPunCallbacks
{
    /// <summary>
    /// Seconds between starting a cook and spawning the finished muffins.
    /// </summary>
    [SerializeField] public float cookTime;
    /// <summary>
    /// Seconds a muffin may stay in the oven before BurnTimer replaces it.
    /// </summary>
    [SerializeField] public float burnTime;
    [SerializeField] public ObjPooler objPooler;
    /// <summary>
    /// Points for any cooked muffin; chocolateScore and ingredScore are added on top for a
    /// chocolate top and a filling.
    /// </summary>
    [SerializeField] public int baseMuffinScore;
    [SerializeField] public int chocolateScore;
    [SerializeField] public int ingredScore;
    /// <summary>
    /// Added as-is for each burnt muffin; ScoreboardSync shows its subtract popup for zero or
    /// negative values.
    /// </summary>
    [SerializeField] public int burntScore;
    /// <summary>
    /// True while a cook is pending; set in CookMuffin and cleared by each scored cup or by
    /// OvenDoorChecker.
    /// </summary>
    [System.NonSerialized] public bool cookRunning = false;
    [SerializeField] public ScoreboardSync[] stationScoreboards;
    [SerializeField] public PointsToScore PointsToAdd, PointsToRemove;

    public List<Coroutine> runningCoroutines = new List<Coroutine>();
    /// <summary>
    /// Snapshot taken when cooking starts; CookTimer reads this array rather than a fresh overlap,
    /// so items added later are not cooked.
    /// </summary>
    public Collider[] itemsInOven;

    [System.NonSerialized] public ParticleSystem smoke;
    [System.NonSerialized] public AudioSource speaker;
    /// <summary>
    /// ticking plays while cooking, ding when it ends and sizle when muffins burn; OvenDoorChecker
    /// compares the speaker clip against ticking.
    /// </summary>
    [SerializeField] public AudioClip ticking, ding, sizle;

    /// <summary>
    /// The smoke and speaker components must sit on the same GameObject as this script.
    /// </summary>
    public void Awake()
    {
        smoke = GetComponent<ParticleSystem>();
        speaker = GetComponent<AudioSource>();
    }

    public void Update()
    {
        //Debug code to spawn muffins
        if (Application.isEditor)
        {
            // Keys I, O and P each pull a banana, cherry or blueberry muffin one unit above the
            // oven and show its chocolate top. The renderer changes stay local; only the
            // activation is sent to other clients.
            if (Input.GetKeyDown(KeyCode.I))
            {
                GameObject newSpawn = objPooler.SpawnMuffinFromPool("bananaMuffin", this.transform.position + new Vector3(0, 1, 0), Quaternion.Euler(Vector3.zero));
                newSpawn.GetComponent<MeshRenderer>().enabled = false;
                newSpawn.transform.Find("Chocolate Top").GetComponent<MeshRenderer>().enabled = true;
                newSpawn.GetComponent<MuffinThrowTrigger>().ownerScoreboards = stationScoreboards;
                this.photonView.RPC("ObjectActivitySync",RpcTarget.AllBuffered, newSpawn.GetPhotonView().ViewID, true);
            }

            if (Input.GetKeyDown(KeyCode.O))
            {
                GameObject newSpawn = objPooler.SpawnMuffinFromPool("cherryMuffin", this.transform.position + new Vector3(0, 1, 0), Quaternion.Euler(Vector3.zero));
                newSpawn.GetComponent<MeshRenderer>().enabled = false;
                newSpawn.transform.Find("Chocolate Top").GetComponent<MeshRenderer>().enabled = true;
                newSpawn.GetComponent<MuffinThrowTrigger>().ownerScoreboards = stationScoreboards;
                this.photonView.RPC("ObjectActivitySync",RpcTarget.AllBuffered, newSpawn.GetPhotonView().ViewID, true);
            }

            if (Input.GetKeyDown(KeyCode.P))
            {
                GameObject newSpawn = objPooler.SpawnMuffinFromPool("blueberryMuffin", this.transform.position + new Vector3(0, 1, 0), Quaternion.Euler(Vector3.zero));
                newSpawn.GetComponent<MeshRenderer>().enabled = false;
                newSpawn.transform.Find("Chocolate Top").GetComponent<MeshRenderer>().enabled = true;
                newSpawn.GetComponent<MuffinThrowTrigger>().ownerScoreboards = stationScoreboards;
                this.photonView.RPC("ObjectActivitySync",RpcTarget.AllBuffered, newSpawn.GetPhotonView().ViewID, true);
            }
        }
    }

    /// <summary>
    /// Does nothing while a cook is pending. Half-extents of 0.4 give a 0.8-unit cube centred on
    /// the oven and aligned to the world axes.
    /// </summary>
    public void CookMuffin()
    {
        if (!cookRunning)
        {
            itemsInOven = Physics.OverlapBox(gameObject.transform.position, new Vector3(0.4f, 0.4f, 0.4f), Quaternion.identity);
            if (itemsInOven.Any(ITEM => ITEM.CompareTag("BatterCup")))
            {
                // Set before the coroutine starts, so a second call cannot begin another cook.
                cookRunning = true;
                StartCoroutine(CookTimer());
            }
            else
                cookRunning = false;

            // Checked separately from batter cups, so muffins already inside start burning even
            // with no cup present, alongside any CookTimer.
            if (itemsInOven.Any(ITEM => ITEM.CompareTag("Muffin")))
            {
                StartCoroutine(BurnTimer());
            }
        }
    }

    /// <summary>
    /// Waits cookTime, then converts each batter cup from the entry snapshot whose collider is a
    /// MeshCollider, so a cup with several colliders is handled once.
    /// </summary>
    IEnumerator CookTimer()
    {   
        speaker.clip = ticking;
        speaker.Play();
        yield return new WaitForSeconds(cookTime);

        foreach (Collider col in itemsInOven.Where(ITEM => ITEM is MeshCollider && ITEM.CompareTag("BatterCup"))) {
            // Each cup needs a MuffinCombiner; the muffin is placed at the cup's current position
            // and rotation.
            MuffinCombiner muffinScript = col.gameObject.GetComponent<MuffinCombiner>();
            Vector3 cupPos = col.transform.position;
            Quaternion cupRot = col.transform.rotation;
            //INGREDIENTS success check:
            //INGREDIENT & CHOCOLATE TOP
            if (muffinScript.hasChocolate)
            {
                if (muffinScript.hasIngredient)
                {
                    GameObject spawnedMuffin;
                    // In the chocolate branch the ingredient is matched with Contains, so any text
                    // containing banana or cherry counts; anything else gives a blueberry muffin.
                    if (muffinScript.activeIngredient.Contains("banana")){spawnedMuffin = objPooler.SpawnMuffinFromPool("bananaMuffin", cupPos, cupRot);}
                    else if (muffinScript.activeIngredient.Contains("cherry")){spawnedMuffin = objPooler.SpawnMuffinFromPool("cherryMuffin", cupPos, cupRot);}
                    else {spawnedMuffin = objPooler.SpawnMuffinFromPool("blueberryMuffin", cupPos, cupRot);}
                    
                    // The two buffered RPCs run in this order on each client, so the chocolate top
                    // ends up enabled.
                    this.photonView.RPC("ChocolateTopSync", RpcTarget.AllBuffered, spawnedMuffin.GetPhotonView().ViewID, false);
                    this.photonView.RPC("ChocolateTopSync", RpcTarget.AllBuffered, spawnedMuffin.GetPhotonView().ViewID, true);

                    spawnedMuffin.GetComponent<MuffinThrowTrigger>().ownerScoreboards = stationScoreboards;
                    col.GetComponent<ResetIngred>().ResetToSpawn();
                    this.photonView.RPC("ObjectActivitySync",RpcTarget.AllBuffered, spawnedMuffin.GetPhotonView().ViewID, true);

                    foreach(ScoreboardSync station in stationScoreboards){
                        // Each station board gets the full sum, e.g. base 10, chocolate 5 and
                        // ingredient 3 add 18 to every board.
                        station.ScoreChange(baseMuffinScore + chocolateScore + ingredScore);
                    }
                    
                    // Cleared for each scored cup; if the snapshot holds no matching cup it stays
                    // set until OvenDoorChecker resets it.
                    cookRunning = false;
                }
                //NO INGREDIENT && CHOCOLATE TOP
                else
                {
                    // Chocolate without a filling uses the regularMuffin pool with its top enabled
                    // and scores base plus chocolate.
                    GameObject spawnedMuffin = objPooler.SpawnMuffinFromPool("regularMuffin", cupPos, cupRot);
                    
                    this.photonView.RPC("ChocolateTopSync", RpcTarget.AllBuffered, spawnedMuffin.GetPhotonView().ViewID, false);
                    this.photonView.RPC("ChocolateTopSync", RpcTarget.AllBuffered, spawnedMuffin.GetPhotonView().ViewID, true);

                    spawnedMuffin.GetComponent<MuffinThrowTrigger>().ownerScoreboards = stationScoreboards;
                    col.GetComponent<ResetIngred>().ResetToSpawn();
                    this.photonView.RPC("ObjectActivitySync",RpcTarget.AllBuffered, spawnedMuffin.GetPhotonView().ViewID, true);

                    foreach(ScoreboardSync station in stationScoreboards){
                        station.ScoreChange(baseMuffinScore + chocolateScore);
                    }

                    cookRunning = false;
                }
            }
            //NO CHOCOLATE TOP && INGREDIENT
            else if (muffinScript.hasIngredient)
            {
                GameObject spawnedMuffin;
                // Without chocolate the ingredient must equal banana or cherry exactly; any other
                // value, including longer text, falls through to blueberry.
                if (muffinScript.activeIngredient == "banana") { spawnedMuffin = objPooler.SpawnMuffinFromPool("bananaMuffin", cupPos, cupRot); }
                else if (muffinScript.activeIngredient == "cherry") { spawnedMuffin = objPooler.SpawnMuffinFromPool("cherryMuffin", cupPos, cupRot); }
                else { spawnedMuffin = objPooler.SpawnMuffinFromPool("blueberryMuffin", cupPos, cupRot); }
                
                col.GetComponent<ResetIngred>().ResetToSpawn();
                                
                spawnedMuffin.GetComponent<MuffinThrowTrigger>().ownerScoreboards = stationScoreboards;
                this.photonView.RPC("ObjectActivitySync",RpcTarget.AllBuffered, spawnedMuffin.GetPhotonView().ViewID, true);

                foreach (ScoreboardSync station in stationScoreboards)
                {
                    station.ScoreChange(baseMuffinScore + ingredScore);
                }

                cookRunning = false;

            }
            // Just a Plain Muffin
            else
            {   
                // Neither chocolate nor filling: a regular muffin with the base score only.
                GameObject spawnedMuffin = objPooler.SpawnMuffinFromPool("regularMuffin", cupPos, cupRot);
                
                col.GetComponent<ResetIngred>().ResetToSpawn();
               
                spawnedMuffin.GetComponent<MuffinThrowTrigger>().ownerScoreboards = stationScoreboards;
                this.photonView.RPC("ObjectActivitySync",RpcTarget.AllBuffered, spawnedMuffin.GetPhotonView().ViewID, true);

                foreach (ScoreboardSync station in stationScoreboards)
                {
                    station.ScoreChange(baseMuffinScore);
                }
                
                cookRunning = false;
            }
        }

        // Swaps ticking for ding, which OvenDoorChecker then leaves playing when the door opens.
        speaker.Stop();
        speaker.clip = ding;
        speaker.Play();
       
        // Starts the burn countdown for the muffins just spawned.
        StartCoroutine(BurnTimer());
    }

    /// <summary>
    /// Unlike CookTimer, this re-reads the oven after the wait, so only muffins still inside burn.
    /// The BoxCollider filter makes each muffin count once.
    /// </summary>
    IEnumerator BurnTimer()
    {
        yield return new WaitForSeconds(burnTime);
        Collider[] itemsInOvenNow = Physics.OverlapBox(this.gameObject.transform.position, new Vector3(0.4f, 0.4f, 0.4f), Quaternion.identity);
        bool muffinsBurned = false;
        foreach (BoxCollider col in itemsInOvenNow.Where(ITEM => ITEM is BoxCollider && ITEM.CompareTag("Muffin")))
        {   
            muffinsBurned = true;
            Vector3 muffinPos = col.transform.position;
            Quaternion muffinRot = col.transform.rotation;
            
            // The burnt muffin takes the old muffin's pose, and the old muffin is then disabled on
            // all clients rather than destroyed.
            GameObject spawnedMuffin = objPooler.SpawnMuffinFromPool("burntMuffin", muffinPos, muffinRot);
            spawnedMuffin.GetComponent<MuffinThrowTrigger>().ownerScoreboards = stationScoreboards;
            this.photonView.RPC("ObjectActivitySync",RpcTarget.AllBuffered, spawnedMuffin.GetPhotonView().ViewID, true);
            
            this.photonView.RPC("ObjectActivitySync",RpcTarget.AllBuffered, col.gameObject.GetPhotonView().ViewID, false);
            
            foreach(ScoreboardSync station in stationScoreboards){
                // burntScore is applied to every board once per burnt muffin, e.g. two muffins at
                // -5 take 10 from each board.
                station.ScoreChange(burntScore);
            }
        }
       
       // Sound and smoke run only if at least one muffin burned; the smoke RPC targets All and is
       // not buffered.
       if(muffinsBurned){
            speaker.clip = sizle;
            speaker.Play();
            this.photonView.RPC("SmokePlay", RpcTarget.All);
        }
    }

    [PunRPC]
    public void SmokePlay()
    {
        smoke.Play();
    }

    /// <summary>
    /// Activation RPC used for spawned and burnt muffins; the view must exist on the receiving
    /// client.
    /// </summary>
    [PunRPC]
    public void ObjectActivitySync(int viewID, bool setState)
    {
        GameObject obj = PhotonView.Find(viewID).gameObject;
        obj.SetActive(setState);
    }

    /// <summary>
    /// Toggles the renderer of the child named Chocolate Top, so the child's name must match
    /// exactly.
    /// </summary>
    [PunRPC]
    public void ChocolateTopSync(int viewID, bool setState)
    {
        GameObject obj = PhotonView.Find(viewID).gameObject;
        
        MeshRenderer render = obj.transform.Find("Chocolate Top").GetComponent<MeshRenderer>();
        render.enabled = setState;
    }
}
