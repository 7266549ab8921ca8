// The VR hands, played by the host: grab, release, touch and throw through the same handlers and
// contacts the controllers reach in the headset.
using System;
using UnityEngine;
using VRTK.GrabAttachMechanics;

public static class Hands
{
    // The child VRTK puts under a held object; MuffinCombiner looks for it to know both are held.
    public const string AttachPoint = "[VRTK][AUTOGEN][RightControllerScriptAlias][Original][Controller][AttachPoint]";

    public static bool Holds(GameObject item) => item.transform.Find(AttachPoint) != null;

    public static void Grab(GameObject item)
    {
        if (!Holds(item))
        {
            new GameObject(AttachPoint).transform.SetParent(item.transform, false);
        }
    }

    // Lets go without a throw (the object keeps still where the hand left it).
    public static void Release(GameObject item, bool applyVelocity = false)
    {
        if (Holds(item))
        {
            item.GetComponent<VRTK_TrackObjectGrabAttach>().StopGrab(applyVelocity);
        }
    }

    // Carries a held object to a place, at rest.
    public static void Move(GameObject item, Vector3 position)
    {
        item.transform.position = position;
        var body = item.GetComponent<Rigidbody>();
        if (body != null)
        {
            body.velocity = Vector3.zero;
        }
    }

    // Brings a held ingredient onto a held batter cup: first clear of it, then onto it, so the cup's
    // trigger gets a fresh contact on the next frame.
    public static void Touch(GameObject ingredient, GameObject cup)
    {
        Move(ingredient, cup.transform.position + Vector3.up);
        EngineLoop.Frame();
        Move(ingredient, cup.transform.position + new Vector3(0, 0.05f, 0));
        EngineLoop.Frame();
    }

    // Lets go of a muffin with a velocity, as the controller does on release.
    public static void Throw(GameObject muffin, Vector3 velocity)
    {
        Release(muffin, true);
        muffin.GetComponent<Rigidbody>().velocity = velocity;
        muffin.GetComponent<MuffinThrowTrigger>().OnGrabRelease();
    }

    // A hand pressing a button: the button's handler runs, then one frame passes.
    public static void Press(Action button)
    {
        button();
        EngineLoop.Frame();
    }
}
