// Stand-in for UnityEngine.Events (no Unity here): the delegate type of SceneManager.sceneLoaded.
namespace UnityEngine.Events;

public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);
