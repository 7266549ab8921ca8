// Stand-in for Unity's scene management (no Unity here): LoadScene at the end of the frame; the host builds scenes in sceneLoaded.
using UnityEngine.Events;

namespace UnityEngine.SceneManagement;

public enum LoadSceneMode { Single, Additive }

public struct Scene
{
    public int buildIndex { get; internal set; }
}

public static class SceneManager
{
    static int active, pending = -1;

    public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;
    public static Scene GetActiveScene() => new Scene { buildIndex = active };

    // A later request in the same frame replaces an earlier one.
    public static void LoadScene(int sceneBuildIndex) => pending = sceneBuildIndex;

    internal static void LoadPending()
    {
        if (pending < 0) return;
        active = pending;
        pending = -1;
        World.Unload();
        sceneLoaded?.Invoke(GetActiveScene(), LoadSceneMode.Single);
    }

    internal static void Clear()
    {
        active = 0;
        pending = -1;
    }
}
