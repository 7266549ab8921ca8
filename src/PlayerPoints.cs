/*
 * Holds the station scoreboards that PlayerAssigner gives a player on entry.
 */
using UnityEngine;
using Photon.Pun;

public class PlayerPoints : MonoBehaviourPunCallbacks
{   
    public ScoreboardSync[] scoreboards;
}
