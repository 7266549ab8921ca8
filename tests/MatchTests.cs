/*
 * Drives the arena scene through simulated play and checks the visible results of a match. Players
 * ready up with the start button and a buffered PlayerReady RPC. The countdown text then steps
 * through 3, 2, SET and GO!, targets ask for one muffin type and score when hit, and the match
 * timer ends the match and reveals the results panels. Each test first loads a scene with
 * Harness.Load or joins a room with Harness.ArenaInRoom. It then advances simulated time with
 * EngineLoop.Run, RunUntil or Frame before checking object state. Tests that change static
 * settings or subscribe to Events.OnMuffinDamage undo this in finally, so later tests start from
 * the defaults.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Muffin.Data;
using Photon.Pun;
using Photon.Realtime;
using UnityEngine;
using Xunit;

public class MatchTests
{
    /// <summary>
    /// Every station carries its own countdown label, so checking all of them catches a station
    /// whose label fell out of step with the rest.
    /// </summary>
    static void AllShow(Scenes.ArenaScene a, string text) => Assert.All(a.stations, s => Assert.Equal(text, s.countdownText.text));

    static GameObject FromPool(Scenes.ArenaScene a, Enums.MuffinTypes type)
    {
        // Searches the pooled muffins whether active or not. First throws if the pool holds none
        // of the requested type.
        var muffin = a.Muffins.First(m => m.GetComponent<MuffinElement>().MuffinType == type);
        muffin.SetActive(true); // handed out of the pool, as the oven does
        return muffin;
    }

    [Fact]
    public void BelowMinPlayersNothingStartsAndAtMinPlayersTheRoomLocksAndTheCountdownRunsToGo()
    {
        var a = Harness.ArenaInRoom(3);
        var sg = a.startingGame;
        // The same local player presses twice, yet readyPlayers stays at 1 after four seconds, so
        // a repeated press is not counted again and one player is below the minimum.
        Hands.Press(sg.ButtonPressed);
        Hands.Press(sg.ButtonPressed);
        EngineLoop.Run(4);
        Assert.Equal(1, sg.readyPlayers);
        Assert.True(PhotonNetwork.CurrentRoom.IsOpen && a.roomCode.activeSelf && a.preGameBall.activeSelf);
        AllShow(a, "");

        // The buffered RPC is the route by which another player's press reaches this client.
        Hands.Press(() => sg.photonView.RPC("PlayerReady", RpcTarget.AllBuffered)); // the second player's press
        // With two ready players the room closes to joiners and the room code and pre-game ball
        // hide at once, in the same step as the countdown shows "3".
        Assert.False(PhotonNetwork.CurrentRoom.IsOpen || a.roomCode.activeSelf || a.preGameBall.activeSelf);
        AllShow(a, "3");
        EngineLoop.Run(1);
        AllShow(a, "2");
        // One second per step: after "2" the label must reach SET within about two more seconds,
        // and 2.1 leaves a small margin.
        Assert.True(EngineLoop.RunUntil(() => a.stations[0].countdownText.text == "SET", 2.1f));
        AllShow(a, "SET");
        Assert.True(sg.set.isPlaying);
        // Ingredients stay hidden through SET and appear only together with GO!.
        Assert.False(a.IngredientsShown);
        Assert.True(EngineLoop.RunUntil(() => a.IngredientsShown, 2.1f));
        AllShow(a, "GO!");
        Assert.True(sg.go.isPlaying && sg.matchMusic.isPlaying);
        Assert.All(a.stations, s => Assert.True(s.canvas.activeSelf && s.startButton.activeSelf));
        // About a second after GO! the station canvases and start buttons hide; the extra 0.05 s
        // covers frame rounding.
        EngineLoop.Run(1.05f);
        Assert.All(a.stations, s => Assert.False(s.canvas.activeSelf || s.startButton.activeSelf));
    }

    [Fact]
    public void EachLogoToggleFlipsOnlyItsStationsLogo()
    {
        var a = Harness.ArenaInRoom(2);
        var sg = a.startingGame;
        var toggles = new Action[] { sg.RedLogoToggle, sg.BlueLogoToggle, sg.GreenLogoToggle, sg.YellowLogoToggle };
        // Toggle i belongs to station number i, in the order red, blue, green, yellow. The first
        // call turns only that station's logo off, and the second turns it back on.
        for (int i = 0; i < 4; i++)
        {
            toggles[i]();
            Assert.Equal(a.stations.Select(s => s.number != i), a.stations.Select(s => s.logo.activeSelf));
            toggles[i]();
            Assert.True(a.stations[i].logo.activeSelf);
        }
    }

    [Fact]
    public void TheCustomMatchTimerCountsDownFromTheSentTimeOnlyAfterGoAndEndsTheMatchOnce()
    {
        // matchTime is static and shared across tests, so it is set back to 300 in finally.
        CustomGameSettings.matchTime = 20;
        try
        {
            var a = Harness.ArenaInRoom(3);
            a.startingGame.ButtonPressed();
            a.startingGame.photonView.RPC("PlayerReady", RpcTarget.AllBuffered);
            Assert.True(EngineLoop.RunUntil(() => a.stations[0].countdownText.text == "GO!", 6));
            // The timer still holds the full 20 s at GO!, so none of the countdown time was taken
            // from the match.
            Assert.Equal(20, a.timer.remainingTime, 0.05);
            EngineLoop.Run(10.5f);
            Assert.Equal(9.5, a.timer.remainingTime, 0.05);
            // At 9.5 s left the label reads "0:10", not "0:09", so the remainder is not simply
            // truncated to whole seconds.
            Assert.Equal("0:10", a.timer.timerText.text);
            Assert.True(EngineLoop.RunUntil(() => a.timer.remainingTime <= 0, 10));
            EngineLoop.Run(2);
            // Two seconds past zero the value is held at exactly 0 and does not go negative, and
            // "Match over" is logged a single time.
            Assert.Equal(0, a.timer.remainingTime);
            Assert.Equal("0:00", a.timer.timerText.text);
            Assert.Single(Debug.Messages, m => m == "Match over");
        }
        finally
        {
            CustomGameSettings.matchTime = 300;
        }
    }

    [Fact]
    public void AJoiningPlayerStandsAtAFreeStationTakesItsBoardsAndLeavingItFreesIt()
    {
        Harness.Load(2);
        var a = Scenes.Arena;
        var gm = a.gameManager;
        // A room named 54321 that already holds one player; loading scene 2 lets this client join
        // it.
        PhotonServer.AddRoom("54321", new RoomOptions { MaxPlayers = 4 }, 1);
        // The first player's buffered claim of station 0, as it reaches this client.
        gm.photonView.RPC("UpdatePlayerSpawns", RpcTarget.AllBuffered, gm.photonView.ViewID, 0, true);
        Assert.True(EngineLoop.RunUntil(() => a.LocalPlayer != null, 1));
        var me = a.LocalPlayer.GetComponent<PlayerNetworkControl>();
        Assert.Equal("54321", PhotonNetwork.CurrentRoom.Name);
        // Station 0 is claimed, so the joining player is placed at the next free spawn, station 1,
        // and both flags read taken.
        Assert.Equal(a.stations[1].spawn.position, me.transform.position);
        Assert.Equal(new[] { true, true, false, false }, gm.spawnTaken);
        Assert.True(me.PlayerIsMine.activeSelf);
        Assert.False(me.PlayerIsOther.activeSelf);
        // The scoreboard is bound one frame after spawning; the player then holds exactly its own
        // station's board.
        EngineLoop.Frame();
        Assert.Same(a.stations[1].board, me.GetComponent<PlayerPoints>().scoreboards.Single());

        // The first player's rig as the network brings it here: not this client's.
        var other = UnityEngine.Object.Instantiate(Scenes.PlayerPrefab, a.stations[0].spawn.position, Quaternion.identity)
            .GetComponent<PlayerNetworkControl>();
        Assert.True(other.PlayerIsOther.activeSelf);
        Assert.False(other.PlayerIsMine.activeSelf);

        // Moving the rig away and letting one frame pass releases station 1 while station 0 stays
        // claimed.
        me.transform.position = new Vector3(0, 0, -4); // walks out of the station
        EngineLoop.Frame();
        Assert.Equal(new[] { true, false, false, false }, gm.spawnTaken);
    }

    [Fact]
    public void ADemoClientLiftsItsRigShowsTheDummyCameraAndPressesReadyByItself()
    {
        Harness.Load(2);
        var a = Scenes.Arena;
        // Set before the local rig spawns. The rig then rises 2 units above its spawn, shows the
        // other-body and dummy camera, and counts itself as ready.
        DataLoader.Instance.SessionData.DummyAutoPlay = true;
        Assert.True(EngineLoop.RunUntil(() => a.LocalPlayer != null, 1));
        var net = a.LocalPlayer.GetComponent<PlayerNetworkControl>();
        Assert.Equal(a.stations[0].spawn.position + new Vector3(0, 2, 0), net.transform.position);
        Assert.True(net.PlayerIsOther.activeSelf && net.DummyCamera.activeSelf);
        Assert.False(net.PlayerIsMine.activeSelf);
        Assert.Equal(1, a.startingGame.readyPlayers);
    }

    [Fact]
    public void TheSinglePlayerMatchStartsByItselfAndAThrownMuffinOfTheAskedForTypeRaisesTheBoard()
    {
        // Scene 4 runs offline. The match starts without any button press, and GO! comes within
        // seven seconds.
        Harness.Load(4);
        var a = Scenes.Arena;
        Assert.True(EngineLoop.RunUntil(() => a.IngredientsShown, 7));
        Assert.True(PhotonNetwork.OfflineMode && DataLoader.Instance.UserData.Offline);
        AllShow(a, "GO!");
        Assert.False(a.stations[0].logo.activeSelf);
        Assert.True(a.results.TargetScore.activeSelf);

        var target = a.targets[0];
        var board = a.stations[0].board;
        var muffin = FromPool(a, target.TargetType);
        var aim = target.GetComponentInChildren<MuffinTrigger>().transform.position;
        Hands.Grab(muffin);
        // The muffin is placed 1.5 units in front of the trigger along +z and thrown along -z,
        // back through it.
        Hands.Move(muffin, aim + new Vector3(0, 0, 1.5f));
        EngineLoop.Frame();
        Hands.Throw(muffin, new Vector3(0, 0.8f, -8));
        // The board's points must equal the target's Points. The results panel's ScoreCurrent
        // follows one frame later.
        Assert.True(EngineLoop.RunUntil(() => board.playerPoints > 0, 2));
        Assert.Equal(target.Points, board.playerPoints);
        Assert.True(target.VoiceSFX.isPlaying);
        EngineLoop.Frame();
        Assert.Equal(board.playerPoints, a.results.ScoreCurrent);
    }

    [Fact]
    public void ATargetAsksForItsTypeAndPointsGrowsCountsDownThenShrinksAndGoes()
    {
        Harness.Load(4);
        var t = Scenes.Arena.targets[0];
        // Duration is truncated to whole seconds and must lie in 30..44.
        int d = (int)t.Duration;
        Assert.InRange(d, 30, 44);
        // The target text is two lines joined by "\r\n", with the type name upper-cased.
        Assert.Equal($"TOSS {t.TargetType.ToString().ToUpper()} MUFFINS!\r\nEARN {t.Points} POINTS", t.TargetText.text);
        // The target grows to full scale within about a second of spawning.
        Assert.True(EngineLoop.RunUntil(() => t.TargetTransform.localScale == Vector3.one, 1.1f));
        EngineLoop.Run(0.5f);
        Assert.Equal(d.ToString(), t.TargetCounterText.text);
        // The counter runs down from d and shows "BYE" roughly one second after d seconds of scene
        // time.
        Assert.True(EngineLoop.RunUntil(() => t.TargetCounterText.text == "BYE", d));
        Assert.InRange(Time.time, d + 0.9f, d + 1.2f);
        EngineLoop.Frame();
        // One frame after "BYE" the target has begun to shrink, with scale x between 0.9 and 0.99.
        Assert.InRange(t.TargetTransform.localScale.x, 0.9f, 0.99f);
        // After shrinking the object is destroyed, and Unity's overloaded equality then reports it
        // as null.
        Assert.True(EngineLoop.RunUntil(() => t == null, 1.1f));
    }

    [Fact]
    public void AnotherMuffinTypeOnlyRaisesTheDamageEventAndTheTargetRestsASecondBetweenHits()
    {
        Harness.Load(4);
        var a = Scenes.Arena;
        var target = a.targets[0];
        var board = a.stations[0].board;
        var at = target.GetComponentInChildren<MuffinTrigger>().transform.position;
        // Hits are tried only once the target has reached full scale.
        Assert.True(EngineLoop.RunUntil(() => target.TargetTransform.localScale == Vector3.one, 2));
        // Burnt is chosen when the target wants Plain, and Plain otherwise, so the wrong muffin
        // never matches the target type.
        var wrong = FromPool(a, target.TargetType == Enums.MuffinTypes.Plain ? Enums.MuffinTypes.Burnt : Enums.MuffinTypes.Plain);
        var right = FromPool(a, target.TargetType);
        var damage = new List<Enums.DamageTypes>();
        Action<Vector3, Enums.DamageTypes> listen = (p, d) => damage.Add(d);
        Events.OnMuffinDamage += listen;
        try
        {
            // The matching muffin is parked 3 units behind the trigger so only the wrong one
            // touches it first.
            Hands.Move(right, at + new Vector3(0, 0, 3));
            Hands.Move(wrong, at);
            EngineLoop.Frame();
            // A wrong type raises one Normal damage event but scores nothing.
            Assert.Equal(new[] { Enums.DamageTypes.Normal }, damage);
            // The matching muffin arrives inside the one-second rest, so it raises no event and
            // scores no points.
            Hands.Move(right, at); // within the second's rest
            EngineLoop.Frame();
            Assert.Single(damage);
            Assert.Equal(0, board.playerPoints);
            Assert.False(target.VoiceSFX.isPlaying);

            Hands.Move(right, at + new Vector3(0, 0, 3));
            // After a full second away the same muffin counts: a second damage event, the target's
            // points and its voice line.
            EngineLoop.Run(1);
            Hands.Move(right, at);
            EngineLoop.Frame();
            Assert.Equal(2, damage.Count);
            Assert.Equal(target.Points, board.playerPoints);
            Assert.True(target.VoiceSFX.isPlaying);
        }
        finally
        {
            Events.OnMuffinDamage -= listen;
        }
    }

    [Theory]
    [InlineData(0)]
    [InlineData(30)]
    [InlineData(100)]
    public void AtTheEndTheScoreIsStoredAndRevealedOnlyWhenItBeatsTheBest(int best)
    {
        Harness.Load(4);
        var a = Scenes.Arena;
        var r = a.results;
        // SaveData writes after a short delay; the best score is read when the results panel is
        // built.
        DataLoader.Instance.UserData.BestSingleplayerScore = best; // an earlier game's best
        DataLoader.Instance.SaveData();
        // Shortens the match so the results appear within the 11-second wait below.
        a.timer.remainingTime = 10; // a short match
        Assert.True(EngineLoop.RunUntil(() => a.IngredientsShown, 7));
        Assert.Equal("BEST SCORE: " + best + " Points", r.TargetScoreText.text);
        a.stations[0].board.ScoreChange(30); // a target's points
        Assert.True(EngineLoop.RunUntil(() => r.BestScore.activeSelf || r.NotBestScore.activeSelf, 11));
        Assert.Contains("Match over", Debug.Messages);

        // A score of 30 beats only a strictly lower best, so best = 30 takes the "not best" path.
        bool beaten = best < 30;
        var lastStep = beaten ? r.BestParticle3 : r.NotBestCurrentScoreText.gameObject;
        Assert.Equal(30, r.ScoreCurrent);
        Assert.Equal(beaten, r.BestScore.activeSelf);
        Assert.Equal(!beaten, r.NotBestScore.activeSelf);
        // The results appear in steps: the target panel hides and the last step of the chosen
        // panel is still hidden, then shows after about 1.2 s.
        Assert.False(r.TargetScore.activeSelf || lastStep.activeSelf);
        EngineLoop.Run(1.2f);
        Assert.True(lastStep.activeSelf);
        Assert.Equal(beaten ? "30 Points!!!" : $"BEST: {best} Points/CURRENT: 30 Points",
            beaten ? r.BestBestScoreText.text : r.NotBestBestScoreText.text + "/" + r.NotBestCurrentScoreText.text);
        // The stored best is the larger of the old best and the new score.
        Assert.Equal(Math.Max(best, 30), PlayerPrefs.GetInt("_bestSingleplayerScore"));
    }
}
