/*
 * Keeps a station score equal on all clients by sending every change through a buffered RPC that
 * adds it to a local total and displays it, optionally with a popup.
 */
using UnityEngine;
using UnityEngine.UI;
using Photon.Pun;

public class ScoreboardSync : MonoBehaviourPunCallbacks
{
    [SerializeField] public bool IsAnimated;
    [SerializeField] public int playerPoints;
    [SerializeField] public Transform parentTransform;
    [SerializeField] public PointsToScore addPoints, subtractPoints;
    [System.NonSerialized] public Text score;

    void Awake()
    {
        score = gameObject.GetComponent<Text>();
        playerPoints = 0;
    }

    public void ScoreChange(int points)
    {
        // Buffered, so clients joining later replay every change from zero and reach the same
        // total.
        photonView.RPC("ScoreRPC", RpcTarget.AllBuffered, points);
    }

    [PunRPC]
    public void ScoreRPC(int points)
    {
        playerPoints += points;
        score.text = playerPoints.ToString();
        
        if (IsAnimated){
            AnimateDisplay(points);
        }
    }

    void AnimateDisplay(int points)
    {
        // Zero counts as non-positive and uses the subtract popup.
        if (points > 0)
        {
            ShowScore(points, true);
        }
        else
            ShowScore(points, false);
    }

    void ShowScore(int points, bool positive)
    {
        PointsToScore prefab = subtractPoints;

        if (positive){
            prefab = addPoints;
        }

        // Parented under parentTransform while keeping the prefab's world pose.
        PointsToScore popup = Instantiate(prefab, parentTransform, true);
        popup.SetScore(points);
        popup.gameObject.SetActive(true);
    }

}
