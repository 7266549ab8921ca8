using UnityEngine;

/// <summary>
/// Set once an ingredient is sucked up into the player's vacuum.
/// </summary>
public class IngredientObtained : MonoBehaviour
{
    public bool CarryingIngredient;
}
