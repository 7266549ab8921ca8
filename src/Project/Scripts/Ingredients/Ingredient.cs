using UnityEngine;

namespace Project.Scripts.Ingredients
{
    public enum IngredientType
    {
        Blueberry,
        Cherry,
        Banana,
        Chocolate
    }

    /// <summary>
    /// Marks an object as an ingredient of the given type, for the mixing bowl.
    /// </summary>
    public class Ingredient : MonoBehaviour
    {
        public IngredientType IngredientName;
    }
}
