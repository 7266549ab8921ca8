using UnityEngine;

/// <summary>
/// Starts the reset timer of a dropped ingredient or muffin when it lands on the floor; picking it
/// up before the timer ends clears isInReset and stops the timer, so it stays (and waits anew if
/// dropped again).
/// </summary>
public class FloorReset : MonoBehaviour
{
    void OnCollisionEnter(Collision collision)
    {
        if (collision.gameObject.CompareTag("Floor"))
        {
            SetInReset(true);
        }
    }

    void OnCollisionExit(Collision collision)
    {
        if (collision.gameObject.CompareTag("Floor"))
        {
            SetInReset(false);
        }
    }

    void SetInReset(bool onFloor)
    {
        ResetIngred ingredient = GetComponent<ResetIngred>();
        if (ingredient != null)
        {
            ingredient.StopAllCoroutines();
            ingredient.isInReset = onFloor;
            if (onFloor) ingredient.StartCoroutine(ingredient.ResetTimer());
        }

        MuffinDropReset muffin = GetComponent<MuffinDropReset>();
        if (muffin != null)
        {
            muffin.StopAllCoroutines();
            muffin.isInReset = onFloor;
            if (onFloor) muffin.StartCoroutine(muffin.ResetTimer());
        }
    }
}
