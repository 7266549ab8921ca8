/*
 * Declares an empty component with no fields or methods of its own.
 */
using UnityEngine;
using static MuffinThrowTrigger;

public class PopUpAssigner : MonoBehaviour
{
}
