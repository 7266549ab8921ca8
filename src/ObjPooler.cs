/*
 * Builds per-client pools of networked ingredient and muffin objects and hands out pooled muffins
 * by moving and recycling them. GenerateObjects runs from Start in the custom and single-player
 * scenes and from OnJoinedRoom in the open scene. Only the master client creates room-owned
 * ingredients, while every client that reaches GenerateObjects instantiates its own muffins. Every
 * spawned object is disabled through buffered RPCs, and OnMatchStart enables the ingredients
 * later. Muffins are recorded by view ID in muffinDictionary so SpawnMuffinFromPool can cycle
 * through them.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Photon.Pun;
using System.Linq;
using System;
using UnityEngine.SceneManagement;
using Muffin.Data;

public class ObjPooler : MonoBehaviourPunCallbacks
{
    /// <summary>
    /// Inspector entry for an ingredient prefab and how many copies to create; the prefab's name is
    /// appended to the Ingredients resource path when it is instantiated.
    /// </summary>
    [Serializable]
    public class Ingredients
    {
        public string name;
        public GameObject prefab;
        /// <summary>
        /// Number of copies to spawn; GenerateObjects sets it to zero for fruits turned off in a
        /// custom match, which makes the spawn loop skip them.
        /// </summary>
        public int size;
    }

    /// <summary>
    /// Same shape as Ingredients; name becomes the muffinDictionary key, so it must match the names
    /// OvenCook passes, such as bananaMuffin or burntMuffin.
    /// </summary>
    [Serializable]
    public class Muffins {
        public string name;
        public GameObject prefab;
        public int size;
    }

    /// <summary>
    /// Only tested for null: when set, GenerateObjects applies the static CustomGameSettings flags
    /// and match time.
    /// </summary>
    [Header("LEAVE EMPTY UNLESS CUSTOM MATCH")]
    public CustomGameSettings customSettings;
    /// <summary>
    /// Its remainingTime is overwritten on each client by SyncMatchTime.
    /// </summary>
    public TimeController matchTimeRemaining;

    public List<Ingredients> ingredients;
    public List<Muffins> muffins;

    /// <summary>
    /// Maps a muffin name to the view IDs of its pooled copies, stored as strings; the front of
    /// each queue is the next copy handed out.
    /// </summary>
    public Dictionary<string, Queue<string>> muffinDictionary = new Dictionary<string, Queue<string>>();
    /// <summary>
    /// Filled only on the master client, with the ingredients it created, so OnMatchStart can
    /// enable exactly those.
    /// </summary>
    public List<GameObject> spawnedIngredients;

    public void Start()
    {   
        //Generate objects on start only in the custom or single player scene
        if (SceneManager.GetActiveScene().buildIndex == DataLoader.Instance.SessionData.SceneCustom || SceneManager.GetActiveScene().buildIndex == DataLoader.Instance.SessionData.SceneSinglePlayer)
        {   
            Debug.Log("Master client is generating objects for custom scene");
            GenerateObjects();
        }
    }

    /// <summary>
    /// Photon callback; in the open scene generation waits for the room join, since PhotonNetwork
    /// instantiation needs a joined room.
    /// </summary>
    public override void OnJoinedRoom()
    {
        if(SceneManager.GetActiveScene().buildIndex == DataLoader.Instance.SessionData.SceneOpen)
        {   
            Debug.Log("Master client is generating objects for open scene");
            GenerateObjects();
        }
    }

    public void GenerateObjects()
    {
        if (PhotonNetwork.IsMasterClient)
        {   
            Debug.Log("Master client is creating the objects needed for the scene to operate");

            //Only run this section on Custom Scene
            if (customSettings != null)
            {
                // Each disabled fruit is found as the first ingredient whose name contains the
                // fruit word, and that entry alone gets size zero.
                if (!CustomGameSettings.blueberry)
                {                
                    Ingredients blueberry = ingredients.FirstOrDefault(ingred => ingred.name.Contains("Blueberry"));
                    blueberry.size = 0;
                }

                if (!CustomGameSettings.cherry)
                {
                    Ingredients cherry = ingredients.FirstOrDefault(ingred => ingred.name.Contains("Cherry"));
                    cherry.size = 0;
                }

                if (!CustomGameSettings.banana)
                {
                    Ingredients banana = ingredients.FirstOrDefault(ingred => ingred.name.Contains("Banana"));
                    banana.size = 0;
                }

                if (!CustomGameSettings.chocolate)
                {
                    Ingredients chocolate = ingredients.FirstOrDefault(ingred => ingred.name.Contains("Chocolate"));
                    chocolate.size = 0;
                }
                
                //Sync custom match time to all clients
                this.photonView.RPC("SyncMatchTime", RpcTarget.AllBuffered, gameObject.GetPhotonView().ViewID, CustomGameSettings.matchTime);

            }
            
            //Instantiate and disable all ingredients
            foreach (Ingredients ingredient in ingredients)
            {
                // Runs size times per ingredient, so a size of 0 spawns nothing.
                for (int i = 0; i < ingredient.size; i++)
                {   
                    // Multiplying the whole position by 0.9 to 1.1 scales it about the world
                    // origin, e.g. (10, 2, 0) times 1.05 gives (10.5, 2.1, 0), so copies land at
                    // slightly different points unless the pooler sits at the origin.
                    GameObject obj = PhotonNetwork.InstantiateRoomObject("Ingredients/" + ingredient.prefab.name, this.transform.position * UnityEngine.Random.Range(.9f, 1.1f), Quaternion.identity, 0);
                    
                    //Sync new spawn location
                    this.photonView.RPC("SetResetLocation", RpcTarget.AllBuffered, obj.GetPhotonView().ViewID);

                    //Disable
                    this.photonView.RPC("newMuffinSync", RpcTarget.AllBuffered, obj.GetPhotonView().ViewID, false);

                    // Kept so OnMatchStart can later enable these same objects on all clients.
                    spawnedIngredients.Add(obj);
                }

            }
        }

        //Instantiate muffins (needs to be local)
        Debug.Log("# About to generate local muffins");
            //Instantiate and disable all muffins
            foreach (Muffins muffin in muffins)
            {
                // PhotonNetwork.Instantiate makes this client the owner of its muffins, and each
                // copy's view ID goes into this client's muffinDictionary.
                for (int i = 0; i < muffin.size; i++)
                {   
                
                Debug.Log("# Attempting Muffin..");
                GameObject obj = PhotonNetwork.Instantiate("Muffins/" + muffin.prefab.name, this.transform.position, Quaternion.identity, 0);

                Debug.Log("# Muffin Spawned with photon id: " + obj.GetPhotonView().ViewID);

                //Disable
                this.photonView.RPC("newMuffinSync", RpcTarget.AllBuffered, obj.GetPhotonView().ViewID, false);

                Debug.Log("# Ran muffin sync");

                // Registers the view ID under the inspector name, creating the queue on first use.
                Add(muffin.name, obj.GetPhotonView().ViewID.ToString());

                Debug.Log("# Muffin generated");
                }

            }
        Debug.Log("# GenerateObjects() complete");
    }

    /// <summary>
    /// Master only: sends a buffered enable RPC for each spawned ingredient, so players who join
    /// later also see them active.
    /// </summary>
    public void OnMatchStart()
    {
        if (PhotonNetwork.IsMasterClient)
        {
            foreach (GameObject drop in spawnedIngredients)
            {
                //Sync activation of ingredients @ match start
                this.photonView.RPC("newMuffinSync", RpcTarget.AllBuffered, drop.GetPhotonView().ViewID, true);
            }
        }

    }

        /// <summary>
        /// Buffered RPC target that moves a pooled muffin on each client; SpawnMuffinFromPool sends
        /// it.
        /// </summary>
        [PunRPC]
        public void ChangeLocation(int objViewID, Vector3 position, Quaternion rotation)
        {
            GameObject obj = PhotonNetwork.GetPhotonView(objViewID).gameObject;
            obj.transform.position = position;
            obj.transform.rotation = rotation;
        }

        /// <summary>
        /// Enables or disables any object by view ID; GenerateObjects sends false at creation and
        /// OnMatchStart sends true.
        /// </summary>
        [PunRPC]
        public void newMuffinSync(int viewID, bool state)
        {
            GameObject obj = PhotonNetwork.GetPhotonView(viewID).gameObject;
            obj.SetActive(state);
        }

        /// <summary>
        /// Records the object's position at the moment the RPC runs as its reset point.
        /// </summary>
        [PunRPC]
        public void SetResetLocation(int viewID)
        {
            //Sync new reset point for ingredients
            GameObject obj = PhotonNetwork.GetPhotonView(viewID).gameObject;
            obj.GetComponent<ResetIngred>().spawnLocation = obj.transform.position;
        }

        /// <summary>
        /// Finds the pooler by the view ID it sent and writes the custom match time into its
        /// TimeController.
        /// </summary>
        [PunRPC] 
        public void SyncMatchTime(int viewID, float customMatchTime)
        {
            GameObject pooler = PhotonNetwork.GetPhotonView(viewID).gameObject;
            pooler.GetComponent<ObjPooler>().matchTimeRemaining.remainingTime = customMatchTime;

        }

    /// <summary>
    /// Appends to the named queue, creating an empty queue the first time a key appears.
    /// </summary>
    public void Add(string aKey, string aQueueValue)
    {
        if (!muffinDictionary.ContainsKey(aKey))
        {
            muffinDictionary.Add(aKey, new Queue<string>());
        }
        muffinDictionary[aKey].Enqueue(aQueueValue);
    } 

    /// <summary>
    /// Round-robin pool: takes the front view ID, moves that object through a buffered
    /// ChangeLocation RPC, and puts the ID back at the end, so with queue A, B, C the call returns
    /// A and leaves B, C, A. The object is not enabled here; callers send their own activation RPC.
    /// An unknown name throws KeyNotFoundException and an empty queue throws
    /// InvalidOperationException.
    /// </summary>
    public GameObject SpawnMuffinFromPool(string name, Vector3 position, Quaternion rotation)
    {
        //Dequeue muffin
        GameObject obj = PhotonNetwork.GetPhotonView(int.Parse(muffinDictionary[name].Dequeue())).gameObject;

        //Sync new position
        this.photonView.RPC("ChangeLocation", RpcTarget.AllBuffered, obj.GetPhotonView().ViewID, position, rotation);

        //Queue to end
        string objViewID = obj.GetPhotonView().ViewID.ToString();
        muffinDictionary[name].Enqueue(objViewID);
        
        Debug.Log("########SPAWN MUFFIN CALLED, POOL PULLED " + obj.name);
        return obj;
    }

}
