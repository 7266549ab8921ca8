/*
 * Asset-backed action that only leaves the current Photon room; any scene change is left to Photon
 * callbacks.
 */
using Muffin.Data;
using Photon.Pun;
using UnityEngine;
using UnityEngine.SceneManagement;

[CreateAssetMenu()]
public class ResetScene : ScriptableObject
{
    public void LoadGame() { PhotonNetwork.LeaveRoom(); }
}
