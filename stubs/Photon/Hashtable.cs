// Stand-in for ExitGames' Photon Hashtable (a plain dictionary here).
using System.Collections.Generic;

namespace ExitGames.Client.Photon;

public class Hashtable : Dictionary<object, object>
{
}
