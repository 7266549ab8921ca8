using System.Collections;
using UnityEngine;

/// <summary>
/// Shows the hit player's damage flash for flashTime seconds.
/// </summary>
public class DamageFlash : MonoBehaviour
{
    public GameObject flash;
    public float flashTime = 0.2f;

    public void Flash()
    {
        StartCoroutine(FlashRoutine());
    }

    IEnumerator FlashRoutine()
    {
        flash.SetActive(true);
        yield return new WaitForSeconds(flashTime);
        flash.SetActive(false);
    }
}
