using System.Collections.Generic;
using Project.Scripts.Ingredients;
using UnityEngine;

public class MixingBowl : MonoBehaviour
{
    public GameObject MuffinPrefab;
    private bool _canMakeMuffin;

    /// <summary>
    /// A prefab is created when the parent's z angle lies in this range and an ingredient has gone in
    /// since the last one.
    /// </summary>
    private void Update()
    {
        var parentAngle = transform.parent.rotation.eulerAngles.z;
        // eulerAngles returns values from 0 to 360, so a bowl turned over reads between 150 and 210.
        if (_canMakeMuffin && parentAngle > 150 && parentAngle < 210)
        {
            CreateMuffin();
        }
    }
    
    private readonly List<IngredientType> _contents = new List<IngredientType>();
    
    /// <summary>
    /// Each ingredient type is counted once; a duplicate is left in the scene and not destroyed.
    /// </summary>
    private void OnTriggerEnter(Collider other)
    {
        Ingredient ingredient = other.GetComponent<Ingredient>();
        if (ingredient != null && !_contents.Contains(ingredient.IngredientName))
        {
            _contents.Add(ingredient.IngredientName);
            Destroy(other.gameObject);
            _canMakeMuffin = true;
        }
    }

    public void CreateMuffin()
    {
        Instantiate(MuffinPrefab);
        _canMakeMuffin = false;
    }
}
