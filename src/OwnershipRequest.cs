using Photon.Pun;

/// <summary>
/// Lets the local player take over this object's view, e.g. before moving it.
/// </summary>
public class OwnershipRequest : MonoBehaviourPun
{
    public void GrabTakeoverRequest()
    {
        photonView.RequestOwnership();
    }
}
