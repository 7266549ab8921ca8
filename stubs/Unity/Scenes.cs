// Stand-in for Unity's scene management (no Unity here): LoadScene at the end of the frame; the host builds scenes in sceneLoaded.
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine.SceneManagement;

public enum LoadSceneMode { Single, Additive }

public struct Scene
{
    public int buildIndex { get; internal set; }
}

public static class SceneManager
{
    static int active;
    static readonly Queue<int> pending = new Queue<int>();

    public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;
    public static Scene GetActiveScene() => new Scene { buildIndex = active };

    // Each request of the frame is carried out in turn, as in Unity.
    public static void LoadScene(int sceneBuildIndex) => pending.Enqueue(sceneBuildIndex);

    internal static void LoadPending()
    {
        for (int due = pending.Count; due > 0; due--)
        {
            active = pending.Dequeue();
            World.Unload();
            sceneLoaded?.Invoke(GetActiveScene(), LoadSceneMode.Single);
        }
    }

    internal static void Clear()
    {
        active = 0;
        pending.Clear();
    }
}
