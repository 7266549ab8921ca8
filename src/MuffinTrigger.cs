/*
 * Reports a muffin hit on a single-player target, then ignores further hits until Timer counts
 * down from one second to zero.
 */
using UnityEngine;

public class MuffinTrigger : MonoBehaviour
{
    public float Timer = 0;

    public SinglePlayerTarget SPTarget;

    private void Update()
    {
        if (Timer > 0)
            Timer -= Time.deltaTime;
    }

    private void OnTriggerEnter(Collider other)
    {
        if (Timer > 0)
            return;

        var muffinElement = other.GetComponent<MuffinElement>();
        if (muffinElement != null)
        {
            SPTarget.OnHit(other.transform.position, muffinElement.MuffinType);
            Timer = 1.0f;
        }
    }
}
