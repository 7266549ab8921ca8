using UnityEngine;

/// <summary>
/// Counts batter cups coming in and muffins going out, since a cup becomes a muffin while in the
/// oven. Only a cup's MeshCollider and a muffin's BoxCollider count, so each is counted once.
/// </summary>
public class OvenCount : MonoBehaviour
{
    public int muffinsInOven = 0;

    private void OnTriggerEnter(Collider other)
    {
        if (other is MeshCollider && other.gameObject.CompareTag("BatterCup"))
        {
            muffinsInOven++;
        }
    }

    private void OnTriggerExit(Collider other)
    {
        if (other is BoxCollider && other.gameObject.CompareTag("Muffin"))
        {
            muffinsInOven--;
        }
    }
}
