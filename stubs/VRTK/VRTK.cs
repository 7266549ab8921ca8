// Stand-in for VRTK, the VR toolkit (not to be had here): headset fade records its request; StopGrab lets the attach point go.
using System;
using System.Globalization;
using UnityEngine;

namespace VRTK
{
    public class VRTK_HeadsetFade : MonoBehaviour
    {
        public Color FadeColor { get; private set; }
        public float FadeDuration { get; private set; }

        public void Fade(Color color, float duration)
        {
            FadeColor = color;
            FadeDuration = duration;
            Console.WriteLine(string.Format(CultureInfo.InvariantCulture, "Headset fade to {0} over {1} s", color, duration));
        }
    }

    public class VRTK_SDKManager : MonoBehaviour { }
}

namespace VRTK.GrabAttachMechanics
{
    public class VRTK_TrackObjectGrabAttach : MonoBehaviour
    {
        public float throwMultiplier = 1f;

        public void StopGrab(bool applyGrabbingObjectVelocity)
        {
            foreach (Transform child in transform)
                if (child.name.Contains("[Controller][AttachPoint]"))
                {
                    child.SetParent(null);
                    Destroy(child.gameObject);
                }
        }
    }
}
