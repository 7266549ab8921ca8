// Stand-in for EllaVia.Motion, the locomotion package (not to be had here): plain behaviours and a settings asset.
using UnityEngine;

namespace EllaVia.Motion;

public class OPPMNavigation : MonoBehaviour
{
    public bool IsSkidding { get; private set; } = true;
    public void StopSkidding() => IsSkidding = false;
}

public class CharacterControllerBanana : MonoBehaviour { }

public class ConfiguredScriptTransfer : ScriptableObject { }
