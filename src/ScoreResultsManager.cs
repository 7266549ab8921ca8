/*
 * Drives the single-player results screen. Begin loads saved data and shows the best score to
 * beat, the current score accumulates, and CheckScore either saves a new best and plays the
 * winning reveal or plays the losing reveal. Begin must run before CheckScore, since ScoreBest is
 * only read there.
 */
using Muffin.Data;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;
using UnityEngine;

public class ScoreResultsManager : MonoBehaviour
{
    public GameObject BestScore;
    public Text BestBestScoreText;
    public GameObject BestParticle1;
    public GameObject BestParticle2;
    public GameObject BestParticle3;

    public GameObject NotBestScore;
    public Text NotBestBestScoreText;
    public Text NotBestCurrentScoreText;

    public GameObject TargetScore;
    public Text TargetScoreText;

    public AudioSource ClickSFX;

    public int ScoreBest;
    public int ScoreCurrent;

    void Start()
    {
        
    }

    public void Begin()
    {
        DataLoader.Instance.LoadData();

        ScoreBest = DataLoader.Instance.UserData.BestSingleplayerScore;

        TargetScore.gameObject.SetActive(true);
        TargetScoreText.text = "BEST SCORE: " + ScoreBest + " Points";

    }

    public void AddScore(int score)
    {
        ScoreCurrent += score;
    }

    public void CheckScore()
    {
        // Strictly greater: matching the best exactly counts as not a new best, and nothing is
        // saved.
        if (ScoreCurrent > ScoreBest)
        {
            //New Best Score!!!
            DataLoader.Instance.UserData.BestSingleplayerScore = ScoreCurrent;
            // Saved before the reveal starts, so the new best persists even if the coroutine is
            // cut short.
            DataLoader.Instance.SaveData();

            StartCoroutine(Won());
        }
        else
        {
            //Nope, not new Best Score
            StartCoroutine(Lost());
        }
    }

    /// <summary>
    /// Reveals the winning panel piece by piece a quarter second apart, with a click on each step;
    /// the whole sequence takes one second.
    /// </summary>
    IEnumerator Won()
    {
        Debug.Log("Won local");
        BestBestScoreText.text = ScoreCurrent + " Points!!!";
        BestScore.SetActive(true);
        TargetScore.SetActive(false);
        ClickSFX.Play();
        yield return new WaitForSeconds(0.25f);
        BestBestScoreText.gameObject.SetActive(true);
        ClickSFX.Play();
        yield return new WaitForSeconds(0.25f);
        BestParticle1.SetActive(true);
        ClickSFX.Play();
        yield return new WaitForSeconds(0.25f);
        BestParticle2.SetActive(true);
        ClickSFX.Play();
        yield return new WaitForSeconds(0.25f);
        BestParticle3.SetActive(true);
        ClickSFX.Play();
    }

    IEnumerator Lost()
    {
        Debug.Log("Didn't win local");
        // ScoreBest still holds the old best here, which is the value the current score was
        // compared against.
        NotBestBestScoreText.text = "BEST: " + ScoreBest + " Points";
        NotBestCurrentScoreText.text = "CURRENT: " + ScoreCurrent + " Points";
        NotBestScore.SetActive(true);
        TargetScore.SetActive(false);
        ClickSFX.Play();
        yield return new WaitForSeconds(0.25f);
        NotBestBestScoreText.gameObject.SetActive(true);
        ClickSFX.Play();
        yield return new WaitForSeconds(0.25f);
        NotBestCurrentScoreText.gameObject.SetActive(true);
        ClickSFX.Play();
    }

}
