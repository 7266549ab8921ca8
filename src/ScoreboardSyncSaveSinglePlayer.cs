/*
 * Copies the sibling ScoreboardSync's points into the results manager's current score on each
 * frame they change, overwriting any value set there by AddScore.
 */
using UnityEngine;

public class ScoreboardSyncSaveSinglePlayer : MonoBehaviour
{
    public ScoreResultsManager ScoreResults;

    private ScoreboardSync _scoreboardSync;

    private int _points;

    private void Start()
    {
        _scoreboardSync = GetComponent<ScoreboardSync>();
    }

    private void Update()
    {
        if (_scoreboardSync.playerPoints != _points)
        {
            _points = _scoreboardSync.playerPoints;

            ScoreResults.ScoreCurrent = _points;
        }
    }
}
