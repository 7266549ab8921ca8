using UnityEngine;

/// <summary>
/// A player's vacuum; its trigger object pulls ingredients in while active.
/// </summary>
public class Vacuum : MonoBehaviour
{
    public GameObject vacuumTrigger;
}
