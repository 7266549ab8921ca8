/*
 * Score popup that shows one number and destroys its own GameObject one second after Start.
 */
using UnityEngine;
using UnityEngine.UI;

public class PointsToScore : MonoBehaviour
{
    [SerializeField] public Text textString;
    Animator textAnim;

    void Start()
    {
        textAnim = GetComponent<Animator>();
        Destroy(gameObject, 1f);
    }

    public void SetScore(int score)
    {
        textString.text = "" + score;
    }
}
