/*
 * Runs the match clock once BeginTimer is called. Each frame, Update takes the frame time off
 * remainingTime, stops it at zero and writes it to timerText. At zero the clock stops and, offline
 * only, the score results are checked; BeginTimer likewise starts the results only offline.
 */
using System;
using Muffin.Data;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The match timer. Counts remainingTime down from GO; at zero the match ends, and in single player
/// the results show.
/// </summary>
public class TimeController : MonoBehaviour
{
    public static TimeController instance;

    public float remainingTime;
    public Text timerText;
    public GameObject[] startButtons;
    public ScoreResultsManager scoreResults;

    private bool timerRunning;

    void Awake()
    {
        instance = this;
    }

    public void BeginTimer()
    {
        timerRunning = true;
        if (DataLoader.Instance.UserData.Offline)
        {
            scoreResults.Begin();
        }
    }

    void Update()
    {
        if (!timerRunning)
        {
            return;
        }

        remainingTime = Mathf.Max(remainingTime - Time.deltaTime, 0);
        // Rounding up keeps the last partial second on screen: 59.2 seconds left shows as 1:00 and
        // 0.3 as 0:01.
        timerText.text = TimeSpan.FromSeconds(Mathf.Ceil(remainingTime)).ToString(@"m\:ss");

        if (remainingTime <= 0)
        {
            timerRunning = false;
            Debug.Log("Match over");
            if (DataLoader.Instance.UserData.Offline)
            {
                scoreResults.CheckScore();
            }
        }
    }

    public void StartButtonsOff()
    {
        foreach (GameObject button in startButtons)
        {
            button.SetActive(false);
        }
    }
}
