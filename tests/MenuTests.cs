/*
 * Exercises the lobby scene, build index 1, and its routes into and out of matches. Menu buttons
 * are pressed through Hands.Press. Some are bound by name with Delegate.CreateDelegate, so one
 * theory can cover every submenu. The tests cover the hand delay between presses, the labels for
 * players online, the next event and the version, quick play into scene 2, hosting and joining by
 * code into scene 3, failed joins, and leaving the arena back to the lobby. Static custom-game
 * settings changed here are restored in finally.
 */
using System;
using System.Globalization;
using System.Linq;
using Photon.Pun;
using Photon.Realtime;
using UnityEngine;
using UnityEngine.SceneManagement;
using VRTK;
using Xunit;

public class MenuTests
{
    // The lobby once its room list has come, as a new user finds it.
    static Scenes.LobbyScene InLobby()
    {
        // One frame after reaching the lobby, the room list has been delivered.
        Harness.Load(1);
        Assert.True(EngineLoop.RunUntil(() => PhotonNetwork.InLobby, 1));
        EngineLoop.Frame();
        return Scenes.Lobby;
    }

    /// <summary>
    /// Binds the named parameterless instance method of the menu. CreateDelegate throws if no such
    /// method exists.
    /// </summary>
    static Action Button(MainMenuControl menu, string name) => (Action)Delegate.CreateDelegate(typeof(Action), menu, name);

    /// <summary>
    /// Being in a room is required as well, so a scene load alone does not count.
    /// </summary>
    static bool InScene(int index) => SceneManager.GetActiveScene().buildIndex == index && PhotonNetwork.InRoom;

    [Theory]
    [InlineData("Credits", "LoadMainMenu", "MainMenu", true)]
    [InlineData(null, "CustomGameMenu", "CustomMenu", true)]
    [InlineData(null, "HostGame", "HostGame", true)]
    [InlineData(null, "JoinGame", "JoinGame", true)]
    [InlineData(null, "AreYouSure", "AreYouSure", true)]
    [InlineData(null, "Settings", "Settings", true)]
    [InlineData(null, "Credits", "Credits", false)]
    public void EachButtonShowsItsSubmenuAlone(string before, string button, string submenu, bool logo)
    {
        Harness.Load(1);
        var lobby = Scenes.Lobby;
        // The Credits submenu is opened first so that LoadMainMenu has a submenu to leave. The 0.6
        // s wait lets the hand delay pass before the next press.
        if (before != null)
        {
            Hands.Press(Button(lobby.menu, before));
            EngineLoop.Run(0.6f);
        }

        Hands.Press(Button(lobby.menu, button));
        EngineLoop.Run(0.2f);

        // Exactly one submenu is active, and it is the named one; the main logo hides only for
        // Credits.
        Assert.Equal(new[] { submenu }, lobby.subMenus.Where(m => m.activeSelf).Select(m => m.name));
        Assert.Equal(logo, lobby.mainLogo.activeSelf);
    }

    [Fact]
    public void ASecondPressDuringTheHandDelayDoesNothing()
    {
        Harness.Load(1);
        var lobby = Scenes.Lobby;
        var finger = lobby.rightHand.GetChild(0).gameObject;

        // The first press hides the pointing finger, the hand's first child, for the length of the
        // delay.
        Hands.Press(lobby.menu.Credits);
        Assert.False(finger.activeSelf);
        // This press falls inside the delay and is dropped: no log line, and Credits stays open.
        Hands.Press(lobby.menu.Settings);
        EngineLoop.Run(0.6f);

        Assert.True(lobby.SubMenu("Credits").activeSelf);
        Assert.DoesNotContain("User selected Settings", Debug.Messages);
        Assert.True(finger.activeSelf);
        // Once the finger is back, presses are accepted again.
        Hands.Press(lobby.menu.Settings);
        EngineLoop.Run(0.2f);
        Assert.True(lobby.SubMenu("Settings").activeSelf);
    }

    [Fact]
    public void TheMenuFadesInAndItsLabelsShowPlayersOnlineTheNextEventAndTheVersion()
    {
        Harness.Load(1);
        var lobby = Scenes.Lobby;
        var fader = lobby.menu.GetComponent<VRTK_HeadsetFade>();
        Assert.Equal((Color.clear, 0.5f), (fader.FadeColor, fader.FadeDuration));
        EngineLoop.Frame();
        Assert.Equal("PLAYERS ONLINE: ...", lobby.userCount.text);
        Assert.Equal("VERSION: 4.0.3.0", lobby.version.text);

        // Three players in the room plus this client give a total of 4 online once the label
        // refreshes.
        PhotonServer.AddRoom("54321", new RoomOptions { MaxPlayers = 4 }, 3);
        EngineLoop.Run(1);
        Assert.Equal("PLAYERS ONLINE: 4", lobby.userCount.text);

        // The weekly event: Mondays 22:30 to 22:45 UTC.
        var now = DateTime.UtcNow;
        Assert.StartsWith("NEXT EVENT @ MON 2PM MST\r\n", lobby.countDown.text);
        // The second line of the label is either "EVENT IS LIVE" or a dd.hh:mm:ss countdown.
        var next = lobby.countDown.text.Split("\r\n")[1];
        if (next == "EVENT IS LIVE")
        {
            Assert.True(now.DayOfWeek == DayOfWeek.Monday && now.TimeOfDay >= new TimeSpan(22, 30, 0) && now.TimeOfDay < new TimeSpan(22, 45, 0));
        }
        else
        {
            // Adding the countdown to now must land on Monday at 22:30 UTC. The -2..+1 second
            // window covers time spent between the label's update and this check.
            var start = now + TimeSpan.ParseExact(next, @"dd\.hh\:mm\:ss", CultureInfo.InvariantCulture);
            Assert.Equal(DayOfWeek.Monday, start.DayOfWeek);
            Assert.InRange(start.TimeOfDay.TotalSeconds, 22 * 3600 + 30 * 60 - 2, 22 * 3600 + 30 * 60 + 1);
        }
    }

    [Fact]
    public void DiscordOpensItsLinkAndExitQuits()
    {
        Harness.Load(1);
        var lobby = Scenes.Lobby;

        // Opens one link and shows the panel asking the user to take the headset off.
        Hands.Press(lobby.menu.ShowDiscord);
        EngineLoop.Run(0.6f);
        Assert.Equal(new[] { "https://discord.gg/example" }, Application.OpenedURLs);
        Assert.True(lobby.removeHeadset.activeSelf);

        Hands.Press(lobby.menu.ExitGame);
        EngineLoop.Run(0.6f);
        // ExitGame ends play mode in the simulated engine.
        Assert.False(Application.isPlaying);
    }

    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void QuickPlayEndsInAFilledOpenSceneInARoom(bool freeRoom)
    {
        var lobby = InLobby();
        // With freeRoom, an open room with two players already exists for quick play to find.
        var other = freeRoom ? PhotonServer.AddRoom("open", new RoomOptions { MaxPlayers = 4 }, 2) : null;

        Hands.Press(lobby.menu.QuickPlay);

        Assert.True(EngineLoop.RunUntil(() => InScene(2) && Scenes.Arena.pooler.muffinDictionary.Count > 0, 3));
        var room = PhotonNetwork.CurrentRoom;
        Assert.Equal(4, room.MaxPlayers);
        // With a free room, quick play must join that room; without one, this check passes
        // trivially.
        Assert.Same(other ?? room, room);
        // A joining client spawns no ingredients, while the room's creator spawns 10.
        Assert.Equal(freeRoom ? 0 : 10, Scenes.Arena.pooler.spawnedIngredients.Count);
        Assert.Equal(15, Scenes.Arena.Muffins.Count());
        Assert.NotNull(Scenes.Arena.LocalPlayer);
    }

    [Fact]
    public void HostingEndsInTheCustomSceneWithTheChosenSettings()
    {
        var lobby = InLobby();
        try
        {
            Hands.Press(lobby.menu.CustomGameMenu);
            EngineLoop.Run(0.6f);
            Hands.Press(lobby.menu.HostGame);
            EngineLoop.Run(0.6f);
            // Cherry and chocolate are turned off and the match time set to 240 before the match
            // starts.
            lobby.cherry.isOn = false;
            lobby.chocolate.isOn = false;
            lobby.matchTime.value = 240;
            Hands.Press(lobby.menu.StartCustomMatch);

            Assert.True(EngineLoop.RunUntil(() => InScene(3) && Scenes.Arena.pooler.spawnedIngredients.Count > 0, 3));
            var room = PhotonNetwork.CurrentRoom;
            Assert.Matches("^[0-9]{5}$", room.Name);
            // The room is visible, holds four players and carries isPrivate as the string "true",
            // not a bool.
            Assert.Equal((true, 4, "true"), (room.IsVisible, room.MaxPlayers, room.CustomProperties["isPrivate"]));
            var names = Scenes.Arena.pooler.spawnedIngredients.Select(o => o.name).ToList();
            Assert.Equal(6, names.Count);
            // The spawned ingredients leave out both disabled types.
            Assert.DoesNotContain(names, n => n.StartsWith("cherry") || n.StartsWith("chocolate"));
            Assert.Equal(240, Scenes.Arena.timer.remainingTime);
        }
        finally
        {
            CustomGameSettings.blueberry = CustomGameSettings.cherry = CustomGameSettings.banana = CustomGameSettings.chocolate = true;
            CustomGameSettings.matchTime = 300;
        }
    }

    [Fact]
    public void HostingBeforeTheRoomListHasComeLoadsTheCustomSceneOnce()
    {
        Harness.Load(1);
        Assert.True(EngineLoop.RunUntil(() => PhotonNetwork.InLobby, 1)); // the list comes on the next frame
        int loads = 0;
        // Counts every scene load, so a second load of the custom scene would be caught.
        UnityEngine.Events.UnityAction<Scene, LoadSceneMode> count = (s, m) => loads++;
        SceneManager.sceneLoaded += count;
        try
        {
            // Hosting is triggered before the room list arrives, a case that must still load scene
            // 3 only once.
            Scenes.Lobby.rooms.HostRoom();
            Assert.True(EngineLoop.RunUntil(() => InScene(3), 1));
            EngineLoop.Frame();
            Assert.Equal(1, loads);
        }
        finally
        {
            SceneManager.sceneLoaded -= count;
        }
    }

    [Fact]
    public void JoiningACodeFromTheLobbyLoadsTheCustomSceneInThatRoom()
    {
        var lobby = InLobby();
        var other = PhotonServer.AddRoom("54321", new RoomOptions { MaxPlayers = 4 }, 1);
        EngineLoop.Frame();
        // The second update lists only 11111, so 54321 must still be known from the earlier update
        // for the join to succeed.
        PhotonServer.AddRoom("11111", new RoomOptions { MaxPlayers = 4 }, 1); // the next update names only this one
        EngineLoop.Frame();
        Hands.Press(lobby.menu.JoinGame);
        EngineLoop.Run(0.6f);

        Hands.Press(() => lobby.rooms.JoinGame("54321"));

        // The headset fades to black as soon as the join starts, before the scene loads.
        Assert.Equal(Color.black, lobby.rooms.GetComponent<VRTK_HeadsetFade>().FadeColor);
        Assert.True(EngineLoop.RunUntil(() => InScene(3), 2));
        Assert.Same(other, PhotonNetwork.CurrentRoom);
        // This client joins as the room's second player.
        Assert.Equal(2, other.PlayerCount);
    }

    /// <summary>
    /// The cases are a code with no room, a code too short to match, and a matching room that is
    /// closed.
    /// </summary>
    [Theory]
    [InlineData("99999", true)]
    [InlineData("543", true)]
    [InlineData("54321", false)]
    public void AJoinThatCannotBeMadeShowsTheFailedPanelWhichFades(string code, bool open)
    {
        Harness.Load(1);
        var lobby = Scenes.Lobby;
        PhotonServer.AddRoom("54321", new RoomOptions { MaxPlayers = 4, IsOpen = open }, 1);
        // Joining waits until the room list holds the one room, so a failure cannot come from a
        // missing list.
        Assert.True(EngineLoop.RunUntil(() => lobby.rooms.currentRoomList?.Count == 1, 1));

        Hands.Press(() => lobby.rooms.JoinGame(code));

        // The failed panel shows fully and then fades out within about a second.
        Assert.True(EngineLoop.RunUntil(() => lobby.joinFailed.alpha == 1, 1));
        Assert.True(EngineLoop.RunUntil(() => lobby.joinFailed.alpha <= 0, 1));
        // The headset fade is cleared, and the client stays in the lobby scene outside any room.
        Assert.Equal(Color.clear, lobby.rooms.GetComponent<VRTK_HeadsetFade>().FadeColor);
        Assert.False(PhotonNetwork.InRoom);
        Assert.Equal(1, SceneManager.GetActiveScene().buildIndex);
    }

    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public void LeavingTheArenaReturnsToTheLobby(bool byExitTrigger)
    {
        var arena = Harness.ArenaInRoom(3);
        EngineLoop.Run(0.5f);

        if (byExitTrigger)
        {
            // Walking the rig into the exit trigger starts a one-second fade to black before
            // leaving.
            arena.rig.transform.position = arena.exitTrigger.transform.position;
            EngineLoop.Frame();
            Assert.Equal((Color.black, 1f), (arena.rig.HeadsetFader.FadeColor, arena.rig.HeadsetFader.FadeDuration));
        }
        else
        {
            // The other way out: ResetScene.LoadGame called directly.
            ScriptableObject.CreateInstance<ResetScene>().LoadGame();
        }

        Assert.True(EngineLoop.RunUntil(() => SceneManager.GetActiveScene().buildIndex == 1, 2));
        // This client was the room's only player, so leaving removes the room from the server.
        Assert.Empty(PhotonServer.Rooms);
        Assert.True(EngineLoop.RunUntil(() => PhotonNetwork.InLobby, 1));
    }

    [Theory]
    [InlineData("lobby")]
    [InlineData("connected")]
    [InlineData("disconnected")]
    public void TheExitTriggerOutsideARoomStillReturnsToTheLobby(string state)
    {
        // Scene 3 is loaded without any room. The three cases cover being in the lobby, connected
        // but outside it, and disconnected; each must still end in the lobby.
        Harness.Load(3);
        var arena = Scenes.Arena;
        if (state != "disconnected")
        {
            PhotonNetwork.ConnectUsingSettings();
            EngineLoop.Frame();
        }
        if (state == "lobby")
        {
            PhotonNetwork.JoinLobby();
            EngineLoop.Frame();
        }

        arena.rig.transform.position = arena.exitTrigger.transform.position;

        Assert.True(EngineLoop.RunUntil(() => SceneManager.GetActiveScene().buildIndex == 1, 2));
        Assert.True(EngineLoop.RunUntil(() => PhotonNetwork.InLobby, 1));
    }
}
