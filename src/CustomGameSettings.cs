using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The host game menu. SetValues copies its controls into the static settings that ObjPooler reads
/// in the custom scene.
/// </summary>
public class CustomGameSettings : MonoBehaviour
{
    public Toggle blueberryToggle;
    public Toggle cherryToggle;
    public Toggle bananaToggle;
    public Toggle chocolateToggle;
    public Slider matchTimeSlider;

    public static bool blueberry = true;
    public static bool cherry = true;
    public static bool banana = true;
    public static bool chocolate = true;
    /// <summary>
    /// Match length in seconds.
    /// </summary>
    public static float matchTime = 300;

    public void SetValues()
    {
        blueberry = blueberryToggle.isOn;
        cherry = cherryToggle.isOn;
        banana = bananaToggle.isOn;
        chocolate = chocolateToggle.isOn;
        matchTime = matchTimeSlider.value;
    }
}
