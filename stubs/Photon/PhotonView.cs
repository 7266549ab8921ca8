// Stand-in for Photon PUN 2's PhotonView, RPCs and callback behaviours (no Photon server can be reached here): one client, so an RPC runs locally at once.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Photon.Realtime;
using UnityEngine;

namespace Photon.Pun;

[AttributeUsage(AttributeTargets.Method)]
public class PunRPC : Attribute
{
}

public enum RpcTarget
{
    All,
    Others,
    MasterClient,
    AllBuffered,
    OthersBuffered,
    AllViaServer,
    AllBufferedViaServer
}

public class PhotonView : MonoBehaviour
{
    static readonly Dictionary<Type, List<MethodInfo>> rpcMethods = new Dictionary<Type, List<MethodInfo>>();

    // Not serialized, so a clone starts without an ID or owner and gets its own.
    int viewId;
    Player owner;

    // Handed out (and registered) on first need: Awake, PhotonNetwork.Instantiate or a read,
    // whichever comes first, so a view under a still inactive root has an ID when asked for one.
    public int ViewID
    {
        get
        {
            if (viewId == 0 && this != null && !gameObject.IsAsset)
            {
                viewId = PhotonNetwork.Register(this);
            }
            return viewId;
        }
    }

    public Player Owner => owner;
    public bool IsMine => owner != null ? owner.IsLocal : PhotonNetwork.IsMasterClient;

    public void RequestOwnership() => owner = PhotonNetwork.LocalPlayer;

    public static PhotonView Find(int viewID) => PhotonNetwork.GetPhotonView(viewID);
    public static PhotonView Get(Component component) => component.GetComponent<PhotonView>();
    public static PhotonView Get(GameObject gameObj) => gameObj.GetComponent<PhotonView>();

    internal void SetUp(Player newOwner)
    {
        owner = newOwner;
        _ = ViewID;
    }

    void Awake() => _ = ViewID;

    void OnDestroy() => PhotonNetwork.Unregister(viewId);

    // Runs every [PunRPC] method of that name taking these arguments on the scripts of this object
    // (active or not). Other clients exist only as room player counts, so "Others" reaches no one.
    public void RPC(string methodName, RpcTarget target, params object[] parameters)
    {
        if (target == RpcTarget.Others || target == RpcTarget.OthersBuffered
            || (target == RpcTarget.MasterClient && !PhotonNetwork.IsMasterClient))
        {
            return;
        }
        object[] args = parameters ?? new object[0];
        var calls = gameObject.GetComponentsInChildren<MonoBehaviour>(true).Where(s => s.gameObject == gameObject)
            .SelectMany(s => RpcMethods(s.GetType()).Where(m => m.Name == methodName && Fits(m.GetParameters(), args)).Select(m => (s, m)))
            .ToList();
        if (calls.Count == 0)
        {
            Debug.LogError($"PhotonView {ViewID} on '{gameObject.name}' has no [PunRPC] method {methodName} taking {args.Length} such argument(s)");
        }
        foreach ((MonoBehaviour script, MethodInfo method) in calls)
        {
            method.Invoke(script, BindingFlags.DoNotWrapExceptions, null, args, null);
        }
    }

    static bool Fits(ParameterInfo[] ps, object[] args)
    {
        return ps.Length == args.Length && ps.Zip(args, (p, a) => a == null
            ? !p.ParameterType.IsValueType : p.ParameterType.IsInstanceOfType(a)).All(ok => ok);
    }

    static List<MethodInfo> RpcMethods(Type type)
    {
        if (!rpcMethods.TryGetValue(type, out List<MethodInfo> list))
        {
            var seen = new HashSet<MethodInfo>();
            list = rpcMethods[type] = new List<MethodInfo>();
            for (Type t = type; t != typeof(MonoBehaviour); t = t.BaseType)
            {
                // An override is listed once, from the most derived class.
                list.AddRange(t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .Where(m => m.IsDefined(typeof(PunRPC), true) && seen.Add(m.GetBaseDefinition())));
            }
        }
        return list;
    }
}

public static class PunExtensions
{
    public static PhotonView GetPhotonView(this GameObject gameObj) => gameObj.GetComponent<PhotonView>();
}

public class MonoBehaviourPun : MonoBehaviour
{
    PhotonView cachedView;

    public PhotonView photonView
    {
        get
        {
            if (cachedView == null)
            {
                cachedView = GetComponent<PhotonView>();
            }
            return cachedView;
        }
    }
}

// Receives PhotonNetwork's callbacks while enabled and active.
public class MonoBehaviourPunCallbacks : MonoBehaviourPun, ILobbyCallbacks
{
    public virtual void OnEnable() => PhotonNetwork.AddTarget(this);
    public virtual void OnDisable() => PhotonNetwork.RemoveTarget(this);

    public virtual void OnConnectedToMaster() { }
    public virtual void OnDisconnected(DisconnectCause cause) { }
    public virtual void OnJoinedLobby() { }
    public virtual void OnLeftLobby() { }
    public virtual void OnRoomListUpdate(List<RoomInfo> roomList) { }
    public virtual void OnCreatedRoom() { }
    public virtual void OnCreateRoomFailed(short returnCode, string message) { }
    public virtual void OnJoinedRoom() { }
    public virtual void OnJoinRoomFailed(short returnCode, string message) { }
    public virtual void OnJoinRandomFailed(short returnCode, string message) { }
    public virtual void OnLeftRoom() { }
}

public interface IPunObservable
{
    void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info);
}

public struct PhotonMessageInfo
{
}

// A writing stream keeps what SendNext gets; a reading one hands its data back in that order.
public class PhotonStream
{
    readonly List<object> data;
    int readIndex;

    public PhotonStream(bool write, object[] incomingData)
    {
        IsWriting = write;
        data = incomingData == null ? new List<object>() : new List<object>(incomingData);
    }

    public bool IsWriting { get; }
    public bool IsReading => !IsWriting;

    public void SendNext(object obj) => data.Add(obj);
    public object ReceiveNext() => readIndex < data.Count ? data[readIndex++] : null;
    public object[] ToArray() => data.ToArray();
}
