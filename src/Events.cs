using System;
using UnityEngine;

/// <summary>
/// Game-wide events; hit effects listen to OnMuffinDamage.
/// </summary>
public static class Events
{
    public static event Action<Vector3, Enums.DamageTypes> OnMuffinDamage;

    public static void InvokeMuffinDamage(Vector3 position, Enums.DamageTypes damageType)
    {
        OnMuffinDamage?.Invoke(position, damageType);
    }
}
