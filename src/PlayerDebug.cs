/*
 * Editor-only helper that lets one machine stand in for any of four coloured players. Pressing 1
 * to 4 moves the VRTK rig to that player's start transform and shows only that colour's head and
 * hands. Outside the editor it does nothing.
 */
using Photon.Pun;
using UnityEngine;
using Photon.Realtime;
using UnityEngine.SceneManagement;

public class PlayerDebug : MonoBehaviour
{
    /// <summary>
    /// Rig root that is moved to the selected player's transform.
    /// </summary>
    [SerializeField] public GameObject VRTK;
    
    [Header("Red Player")]
    [SerializeField] public GameObject redHead;
    [SerializeField] public GameObject redR;
    [SerializeField] public GameObject redL;
    /// <summary>
    /// Start pose for key 1; p2, p3 and p4 serve keys 2, 3 and 4.
    /// </summary>
    [SerializeField] public Transform p1;
    
    [Header("Blue Player")]
    [SerializeField] public GameObject blueHead;
    [SerializeField] public GameObject blueR;
    [SerializeField] public GameObject blueL;
    [SerializeField] public Transform p2;

    [Header("Green Player")]
    [SerializeField] public GameObject greenHead;
    [SerializeField] public GameObject greenR;
    [SerializeField] public GameObject greenL;
    [SerializeField] public Transform p3;

    [Header("Yellow Player")]
    [SerializeField] public GameObject yellowHead;
    [SerializeField] public GameObject yellowR;
    [SerializeField] public GameObject yellowL;
    [SerializeField] public Transform p4;

    //Debug script to sim up to four players in Unity Editor
    private void Update()
    {
        // Key names are given as strings, so these are the main-row digit keys, not the keypad.
        if (Application.isEditor && Input.GetKeyDown("1"))
        {
            // Only the world position and rotation are copied; the rig is not parented to the
            // marker.
            VRTK.transform.position = p1.transform.position;
            VRTK.transform.rotation = p1.transform.rotation;
            
            // All twelve head and hand objects are set on each press, so switching never leaves
            // two colours visible.
            redHead.SetActive(true);
            redL.SetActive(true);
            redR.SetActive(true);

            blueHead.SetActive(false);
            blueR.SetActive(false);
            blueL.SetActive(false);

            greenHead.SetActive(false);
            greenR.SetActive(false);
            greenL.SetActive(false);

            yellowHead.SetActive(false);
            yellowR.SetActive(false);
            yellowL.SetActive(false);
        }

        // Same pattern for the blue player at p2.
        if (Application.isEditor && Input.GetKeyDown("2"))
        {
            VRTK.transform.position = p2.transform.position;
            VRTK.transform.rotation = p2.transform.rotation;
            
            redHead.SetActive(false);
            redL.SetActive(false);
            redR.SetActive(false);

            blueHead.SetActive(true);
            blueR.SetActive(true);
            blueL.SetActive(true);

            greenHead.SetActive(false);
            greenR.SetActive(false);
            greenL.SetActive(false);

            yellowHead.SetActive(false);
            yellowR.SetActive(false);
            yellowL.SetActive(false);
        }

        // Same pattern for the green player at p3.
        if (Application.isEditor && Input.GetKeyDown("3"))
        {
            VRTK.transform.position = p3.transform.position;
            VRTK.transform.rotation = p3.transform.rotation;
            
            redHead.SetActive(false);
            redL.SetActive(false);
            redR.SetActive(false);

            blueHead.SetActive(false);
            blueR.SetActive(false);
            blueL.SetActive(false);

            greenHead.SetActive(true);
            greenR.SetActive(true);
            greenL.SetActive(true);

            yellowHead.SetActive(false);
            yellowR.SetActive(false);
            yellowL.SetActive(false);
        }

        // Same pattern for the yellow player at p4.
        if (Application.isEditor && Input.GetKeyDown("4"))
        {
            VRTK.transform.position = p4.transform.position;
            VRTK.transform.rotation = p4.transform.rotation;
            
            redHead.SetActive(false);
            redL.SetActive(false);
            redR.SetActive(false);

            blueHead.SetActive(false);
            blueR.SetActive(false);
            blueL.SetActive(false);

            greenHead.SetActive(false);
            greenR.SetActive(false);
            greenL.SetActive(false);

            yellowHead.SetActive(true);
            yellowR.SetActive(true);
            yellowL.SetActive(true);
        }

    }
}
