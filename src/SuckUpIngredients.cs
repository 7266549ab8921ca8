/*
 * Pulls an ingredient toward whichever of four players' vacuums overlaps it, then holds it at that
 * player's point. OnTriggerEnter sets a player's carry flag when the ingredient touches that
 * player's "SuckedUp" trigger. OnTriggerStay then snaps the ingredient to the point, zeroes its
 * velocity and turns off that player's vacuum trigger. The flag, kept on the IngredientObtained
 * object, gates the snapping, so the ingredient must enter the trigger before it is held.
 */
using UnityEngine;

public class SuckUpIngredients : MonoBehaviour
{
    public float suctionStrength;
    /// <summary>
    /// Set in Start from this object; the snap branches need it to cancel drift after teleporting.
    /// </summary>
    private Rigidbody rb;

    [Header("Player 1 Checks")]
    public Transform p1Point;
    public Vacuum p1Vacuum;
    public IngredientObtained p1Ingredient;

    [Header("Player 2 Checks")]
    public Transform p2Point;
    public Vacuum p2Vacuum;
    public IngredientObtained p2Ingredient;

    [Header("Player 3 Checks")]
    public Transform p3Point;
    public Vacuum p3Vacuum;
    public IngredientObtained p3Ingredient;

    [Header("Player 4 Checks")]
    public Transform p4Point;
    public Vacuum p4Vacuum;
    public IngredientObtained p4Ingredient;

    // Start is called before the first frame update
    void Start()
    {
        rb = GetComponent<Rigidbody>();
    }

    void OnTriggerStay(Collider other)
    {
        if (other.gameObject.CompareTag("P1Vacuum"))
        {
            // The step scales with frame time: strength 5 with a 0.02 s step moves 0.1 units per
            // call. MoveTowards stops at the point rather than overshooting.
            float step = suctionStrength * Time.deltaTime;
            transform.position = Vector3.MoveTowards(transform.position, p1Point.position, step);
        }

        if (other.gameObject.CompareTag("P2Vacuum"))
        {
            float step = suctionStrength * Time.deltaTime;
            transform.position = Vector3.MoveTowards(transform.position, p2Point.position, step);
        }

        if (other.gameObject.CompareTag("P3Vacuum"))
        {
            float step = suctionStrength * Time.deltaTime;
            transform.position = Vector3.MoveTowards(transform.position, p3Point.position, step);
        }

        if (other.gameObject.CompareTag("P4Vacuum"))
        {
            float step = suctionStrength * Time.deltaTime;
            transform.position = Vector3.MoveTowards(transform.position, p4Point.position, step);
        }

        // These checks are separate ifs, so if the ingredient overlaps two players' triggers, each
        // runs in order and the later one sets the final position.
        if (other.gameObject.CompareTag("P1SuckedUp") && p1Ingredient.CarryingIngredient == true)
        {
            transform.position = p1Point.position;
            rb.velocity = new Vector3(0, 0, 0);

            // This runs again on every stay call while the ingredient is held.
            p1Vacuum.vacuumTrigger.SetActive(false);
        }

        if (other.gameObject.CompareTag("P2SuckedUp") && p2Ingredient.CarryingIngredient == true)
        {
            transform.position = p2Point.position;
            rb.velocity = new Vector3(0, 0, 0);

            p2Vacuum.vacuumTrigger.SetActive(false);
        }

        if (other.gameObject.CompareTag("P3SuckedUp") && p3Ingredient.CarryingIngredient == true)
        {
            transform.position = p3Point.position;
            rb.velocity = new Vector3(0, 0, 0);

            p3Vacuum.vacuumTrigger.SetActive(false);
        }

        if (other.gameObject.CompareTag("P4SuckedUp") && p4Ingredient.CarryingIngredient == true)
        {
            transform.position = p4Point.position;
            rb.velocity = new Vector3(0, 0, 0);

            p4Vacuum.vacuumTrigger.SetActive(false);
        }
    }

    void OnTriggerEnter(Collider other)
    {
        // The flag is set only on entry and never cleared here. An ingredient already inside the
        // trigger does not set it again until it leaves and re-enters.
        if (other.gameObject.CompareTag("P1SuckedUp"))
        {
            p1Ingredient.CarryingIngredient = true;
        }

        if (other.gameObject.CompareTag("P2SuckedUp"))
        {
            p2Ingredient.CarryingIngredient = true;
        }

        if (other.gameObject.CompareTag("P3SuckedUp"))
        {
            p3Ingredient.CarryingIngredient = true;
        }

        if (other.gameObject.CompareTag("P4SuckedUp"))
        {
            p4Ingredient.CarryingIngredient = true;
        }
    }
}
