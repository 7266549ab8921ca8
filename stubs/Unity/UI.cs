// Stand-in for Unity's UI components (no Unity here): Text, Toggle and Slider keep their values and draw nothing.
namespace UnityEngine.UI;

public class Text : MonoBehaviour
{
    public string text = "";
}

public class Toggle : MonoBehaviour
{
    public bool isOn = true;
}

public class Slider : MonoBehaviour
{
    public float value, minValue, maxValue = 1f;
}
