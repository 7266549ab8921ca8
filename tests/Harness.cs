// Shared start for the tests: one engine for all, so no parallel runs; each test begins from a
// freshly loaded scene with no stored settings.
using Photon.Pun;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public static class Harness
{
    public static void Load(int scene)
    {
        EngineLoop.Reset();
        PlayerPrefs.DeleteAll();
        Scenes.Install();
        SceneManager.LoadScene(scene);
        EngineLoop.Frame();
    }

    // The open or custom arena with the player already in a room, as after the lobby.
    public static Scenes.ArenaScene ArenaInRoom(int scene)
    {
        EngineLoop.Reset();
        PlayerPrefs.DeleteAll();
        Scenes.Install();
        PhotonNetwork.ConnectUsingSettings();
        EngineLoop.Frame();
        PhotonNetwork.CreateRoom("12345", new Photon.Realtime.RoomOptions { MaxPlayers = 4 });
        SceneManager.LoadScene(scene);
        EngineLoop.Frame();
        EngineLoop.Frame();
        return Scenes.Arena;
    }
}
