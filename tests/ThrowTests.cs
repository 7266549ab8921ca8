// Throwing muffins in the open arena: the local player at station 0 throws, two more players stand
// at stations 1 and 2; each muffin comes from the pool as the oven hands it out.
using System;
using System.Collections.Generic;
using System.Linq;
using EllaVia.Motion;
using Photon.Pun;
using UnityEngine;
using Xunit;

/// <summary>
/// Disposable so the damage subscription made in the constructor is removed when each test ends.
/// </summary>
public class ThrowTests : IDisposable
{
    /// <summary>
    /// Holds the damage types in the order OnMuffinDamage reported them. xUnit builds a new
    /// instance for every test, so each test starts with an empty list.
    /// </summary>
    readonly List<Enums.DamageTypes> hits = new List<Enums.DamageTypes>();

    public ThrowTests() => Events.OnMuffinDamage += Hit;

    /// <summary>
    /// Without this the handler would outlive its test and keep recording hits raised by later
    /// tests.
    /// </summary>
    public void Dispose() => Events.OnMuffinDamage -= Hit;

    void Hit(Vector3 at, Enums.DamageTypes type) => hits.Add(type);

    // The local player and two who joined at stations 1 and 2; the stations point them at their boards.
    static GameObject[] Players(Scenes.ArenaScene a)
    {
        // The order fixes the indices the tests use: p[0] is the local thrower at station 0, and
        // p[1] and p[2] are the targets at stations 1 and 2.
        var players = new[] { a.LocalPlayer, Join(a, 1), Join(a, 2) };
        // One frame passes so the joined players have run their setup before a test moves them or
        // throws at them.
        EngineLoop.Frame();
        return players;
    }

    static GameObject Join(Scenes.ArenaScene a, int station) =>
        PhotonNetwork.Instantiate("Player", a.stations[station].spawn.position, Quaternion.identity);

    /// <summary>
    /// Boards start at 0, so a hit player's board goes negative and the thrower's board 0 goes up
    /// by the same amount.
    /// </summary>
    static int Board(Scenes.ArenaScene a, int station) => a.stations[station].board.playerPoints;

    /// <summary>
    /// Takes the muffin straight from the pool at the oven spot, with no cooking and no started
    /// match, so board 0 holds no baking points.
    /// </summary>
    static GameObject Bake(Scenes.ArenaScene a, string entry, bool chocolate = false) =>
        Show(a, a.pooler.SpawnMuffinFromPool(entry, a.ovenSpot, Quaternion.identity), chocolate);

    // As OvenCook hands a pooled muffin out: chocolate top, station 0's boards as the thrower's, shown.
    static GameObject Show(Scenes.ArenaScene a, GameObject muffin, bool chocolate = false)
    {
        // The RPCs carry the view ID so every client applies the change to the same muffin.
        int id = muffin.GetPhotonView().ViewID;
        if (chocolate)
        {
            // Sent buffered, so clients that join later also receive the chocolate top.
            a.oven.photonView.RPC("ChocolateTopSync", RpcTarget.AllBuffered, id, true);
        }
        // Station 0's scoreboards become the owner's, which is why every throw's points land on
        // board 0.
        muffin.GetComponent<MuffinThrowTrigger>().ownerScoreboards = a.oven.stationScoreboards;
        // Shown last, so the muffin appears with its top and owner already set.
        a.oven.photonView.RPC("ObjectActivitySync", RpcTarget.AllBuffered, id, true);
        return muffin;
    }

    // Once the match has started: a batter cup, with the ingredient touched to it, baked in station 0's
    // oven (left in to burn if asked); the muffin the oven handed out. The bake's points stay on board 0.
    static GameObject FromOven(Scenes.ArenaScene a, string ingredient = null, bool burn = false)
    {
        var cup = a.Spawned("BatterCup");
        Hands.Grab(cup);
        Hands.Move(cup, a.counterSpot);
        EngineLoop.Frame();
        if (ingredient != null)
        {
            Hands.Grab(a.Spawned(ingredient));
            Hands.Touch(a.Spawned(ingredient), cup);
        }
        Hands.Move(cup, a.ovenSpot);
        Hands.Release(cup);
        EngineLoop.Frame();
        // Closing the door starts the bake. Running 0.1 s past cookTime, or past cookTime plus
        // burnTime when burning, makes sure the oven has finished that stage before the door
        // opens.
        a.door.transform.position = a.doorClosed;
        EngineLoop.Run(a.oven.cookTime + (burn ? a.oven.burnTime : 0) + 0.1f);
        a.door.transform.position = a.doorOpen;
        // A frame after opening lets the oven hand the muffin out.
        EngineLoop.Frame();
        // Single fails unless exactly one pooled muffin is active, so this also checks that the
        // oven handed out just one.
        return a.Muffins.Single(m => m.activeSelf);
    }

    static void StartMatch(Scenes.ArenaScene a)
    {
        // The local press plus a ready RPC on the second player's behalf. The shown ingredients
        // are the sign, waited for up to 10 s, that the match began.
        Hands.Press(a.startingGame.ButtonPressed);
        Hands.Press(() => a.startingGame.photonView.RPC("PlayerReady", RpcTarget.AllBuffered)); // the second player's
        Assert.True(EngineLoop.RunUntil(() => a.IngredientsShown, 10));
    }

    static void Throw(GameObject muffin, Vector3 from, Vector3 velocity)
    {
        Hands.Grab(muffin);
        Hands.Move(muffin, from);
        // The release velocity decides whether the muffin goes live; the trigger-speed test pins
        // the threshold.
        Hands.Throw(muffin, velocity);
    }

    // Straight at the player from two steps in front of it.
    static void ThrowAt(GameObject muffin, GameObject player) =>
        Throw(muffin, player.transform.position + new Vector3(-2, 1.2f, 0), new Vector3(4, 0, 0));

    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void APlainMuffinScoresTheHitPlayerDownAndTheThrowerUpFlashesAndGoesBack(bool burnt)
    {
        var a = Harness.ArenaInRoom(2);
        var p = Players(a);
        StartMatch(a);
        var muffin = FromOven(a, burn: burnt);
        // Leaving the muffin in past burnTime is what gives it a burnt name.
        Assert.Equal(burnt, muffin.name.Contains("Burnt"));
        // Board 0 already holds the bake's points, so later checks subtract this baseline.
        int baked = Board(a, 0);

        ThrowAt(muffin, p[1]);

        // Trail and sound right after release show that the throw made the muffin live.
        Assert.True(muffin.GetComponent<MuffinThrowTrigger>().trail.activeSelf);
        Assert.True(muffin.GetComponent<AudioSource>().isPlaying);
        Assert.True(EngineLoop.RunUntil(() => hits.Count > 0, 1));
        // A plain hit moves 10 points: board 1 goes to -10, board 0 goes up 10, and board 2 is
        // untouched.
        Assert.Equal((-10, 10, 0), (Board(a, 1), Board(a, 0) - baked, Board(a, 2)));
        Assert.Equal(new[] { Enums.DamageTypes.Normal }, hits);
        Assert.True(p[1].GetComponent<DamageFlash>().flash.activeSelf);
        // Only a muffin that is not burnt plays the splat.
        Assert.Equal(!burnt, muffin.transform.Find("Splat!").GetComponent<ParticleSystem>().isPlaying);
        Assert.True(EngineLoop.RunUntil(() => !muffin.activeSelf, 4.5f));
        // The scores are unchanged after the muffin went back, so the hit scored once.
        Assert.Equal((-10, 10), (Board(a, 1), Board(a, 0) - baked));
        // The flag is reset on return, so the pooled muffin can go live again.
        Assert.False(muffin.GetComponent<MuffinThrowTrigger>().wasTriggered);
    }

    [Fact]
    public void ABlueberryMuffinScattersMiniMuffinsThatScoreForTheThrowerThenGathersThemAndHides()
    {
        var a = Harness.ArenaInRoom(2);
        var p = Players(a);
        var muffin = Bake(a, "blueberryMuffin");
        var minis = muffin.GetComponent<BlueberryMuffin>().miniMuffins;
        // Kept to check that the minis are put back in place after gathering.
        var spots = minis.Select(m => m.transform.localPosition).ToArray();

        ThrowAt(muffin, p[1]);

        // For the first 0.25 s no mini shows; within the next 0.1 s all of them do.
        EngineLoop.Run(0.25f);
        Assert.DoesNotContain(minis, m => m.activeSelf);
        Assert.True(EngineLoop.RunUntil(() => minis.All(m => m.activeSelf), 0.1f));
        // Each mini leaves with its parent's velocity.
        Assert.All(minis, m => Assert.Equal(muffin.GetComponent<Rigidbody>().velocity, m.GetComponent<Rigidbody>().velocity));
        // The parent shrinks to 0.2 while split and is back to 0.4 once it returns.
        Assert.Equal(0.2f, muffin.transform.localScale.x, 3);
        Assert.True(EngineLoop.RunUntil(() => !muffin.activeSelf, 2.5f));
        // Four hits of 10 each, the muffin itself plus three minis, so board 1 ends at -40 and
        // board 0 at 40.
        Assert.Equal(3, hits.Count(h => h == Enums.DamageTypes.MiniBlueBerry));
        Assert.Equal((-40, 40), (Board(a, 1), Board(a, 0)));
        Assert.Equal(0.4f, muffin.transform.localScale.x, 3);
        Assert.Equal(spots, minis.Select(m => m.transform.localPosition));
        Assert.DoesNotContain(minis, m => m.activeSelf);
    }

    [Theory]
    [InlineData(1f, false, -10)]
    [InlineData(3f, false, 0)]
    [InlineData(3f, true, -15)]
    public void ACherryMuffinExplodesAfterItsFuseScoringEachPlayerWithinItsRadiusWiderWithChocolate(float away, bool chocolate, int scored)
    {
        var a = Harness.ArenaInRoom(2);
        var p = Players(a);
        var muffin = Bake(a, "cherryMuffin", chocolate);
        var cherry = muffin.GetComponent<CherryMuffin>();
        p[2].transform.position = p[1].transform.position + new Vector3(0, 0, 0.6f); // both in the blast, on board 1

        // Lobbed straight up that far from the player, so it lands there.
        Throw(muffin, p[1].transform.position + new Vector3(-away, 1, 0), new Vector3(0, 3, 0));

        // At 0.95 s the fuse is still burning and no one has been hit; by 1.05 s one of the two
        // explosions shows.
        EngineLoop.Run(0.95f);
        Assert.True(cherry.sparkler.isPlaying);
        Assert.Empty(hits);
        Assert.True(EngineLoop.RunUntil(() => cherry.regExplosion.activeSelf || cherry.chocoExplosion.activeSelf, 0.1f));
        Assert.Equal(chocolate, cherry.chocoExplosion.activeSelf);
        // Both players score on board 1 and the thrower gains the total. With chocolate, board 1
        // gets 2 × -15 = -30 and board 0 gets 30. At 3 m without chocolate the blast misses and
        // nothing changes.
        Assert.Equal((2 * scored, -2 * scored, 0), (Board(a, 1), Board(a, 0), Board(a, 2)));
        // Two damage events when the blast reaches the players, none when it misses.
        Assert.Equal(scored == 0 ? 0 : 2, hits.Count);
        // The muffin stays 0.45 s after the blast, then is gone within 0.1 s more with its
        // explosions hidden.
        EngineLoop.Run(0.45f);
        Assert.True(muffin.activeSelf);
        Assert.True(EngineLoop.RunUntil(() => !muffin.activeSelf, 0.1f));
        Assert.False(cherry.regExplosion.activeSelf || cherry.chocoExplosion.activeSelf);
    }

    [Fact]
    public void ABananaMuffinHomesOntoAPlayerScoresOnceKnocksItBackLeavesItsPeelAndGoesBack()
    {
        var a = Harness.ArenaInRoom(2);
        var p = Players(a);
        var muffin = Bake(a, "bananaMuffin");
        var banana = muffin.GetComponent<BananaMuffin>();

        // Aimed to pass beside the player: only the homing brings it in.
        Throw(muffin, p[1].transform.position + new Vector3(-2, 1.2f, 0.6f), new Vector3(4, 0, 0));

        // Homing runs without gravity; gravity is back on once the muffin has returned.
        Assert.False(muffin.GetComponent<Rigidbody>().useGravity);
        Assert.True(banana.bananaHum.isPlaying);
        Assert.True(EngineLoop.RunUntil(() => hits.Count > 0, 1));
        Assert.Equal((-10, 10), (Board(a, 1), Board(a, 0)));
        Assert.False(banana.bananaHum.isPlaying);
        Assert.True(p[1].GetComponent<DamageFlash>().flash.activeSelf);
        // The trigger collider and the enabled banana controller are the knockback on the hit
        // player.
        Assert.True(p[1].GetComponent<CapsuleCollider>().isTrigger);
        Assert.True(p[1].GetComponent<CharacterControllerBanana>().enabled);
        Assert.False(banana.muffinHitInterface.GetComponent<OPPMNavigation>().IsSkidding);
        // The peel appears within 1.1 s, and the muffin leaves within 1.5 s after that.
        Assert.True(EngineLoop.RunUntil(() => banana.bananaPeel.activeSelf, 1.1f));
        Assert.True(EngineLoop.RunUntil(() => !muffin.activeSelf, 1.5f));
        Assert.Equal(1f, muffin.GetComponent<MeshRenderer>().material.GetFloat("_Effect"));
        Assert.True(muffin.GetComponent<Rigidbody>().useGravity);
        Assert.Equal((-10, 10), (Board(a, 1), Board(a, 0)));
        // Only one hit, even though the muffin homed in and lingered.
        Assert.Single(hits);
    }

    // The oven turns the chocolate top on after the pool made the muffin.
    [Theory]
    [InlineData("regularMuffin", 1)]
    [InlineData("blueberryMuffin", 4)]
    [InlineData("bananaMuffin", 1)]
    public void AChocolateTopAddsItsPointsToEachHitBothWays(string entry, int count)
    {
        var a = Harness.ArenaInRoom(2);
        var p = Players(a);
        var muffin = Bake(a, entry, chocolate: true);

        ThrowAt(muffin, p[1]);

        Assert.True(EngineLoop.RunUntil(() => !muffin.activeSelf, 4.5f));
        // Hits per throw are one for a plain or banana muffin and four for blueberry (itself and
        // three minis). Each hit moves 15 instead of 10, so blueberry ends at -60 and 60.
        Assert.Equal(count, hits.Count);
        Assert.Equal((-15 * count, 15 * count), (Board(a, 1), Board(a, 0)));
    }

    [Theory]
    [InlineData(1.9f, 0)]
    [InlineData(2f, -10)]
    public void OnlyAThrowAtTheTriggerSpeedOrFasterMakesTheMuffinLive(float speed, int scored)
    {
        var a = Harness.ArenaInRoom(2);
        var p = Players(a);
        var muffin = Bake(a, "regularMuffin");

        // Released 0.6 m in front of the player. At 2 m/s it arrives within the 0.3 s run; at 1.9
        // m/s it stays below the trigger speed and nothing scores.
        Throw(muffin, p[1].transform.position + new Vector3(-0.6f, 1.2f, 0), new Vector3(speed, 0, 0));

        EngineLoop.Run(0.3f);
        Assert.Equal((scored, -scored), (Board(a, 1), Board(a, 0)));
        // The trail and wasTriggered follow the same threshold as the points.
        Assert.Equal(scored != 0, muffin.GetComponent<MuffinThrowTrigger>().trail.activeSelf);
        Assert.Equal(scored != 0, muffin.GetComponent<MuffinThrowTrigger>().wasTriggered);
        Assert.Equal(scored == 0 ? 0 : 1, hits.Count);
    }

    [Theory]
    [InlineData("regularMuffin")]
    [InlineData("bananaMuffin")]
    public void AMuffinHittingSomethingThatIsNotAPlayerScoresNothingAndGoesBackWhenItsTimeIsUp(string entry)
    {
        var a = Harness.ArenaInRoom(2);
        Players(a);
        var muffin = Bake(a, entry);

        // At the pooler's table, a box in the middle of the arena.
        Throw(muffin, new Vector3(2, 0.5f, 3), new Vector3(-4, 0, 0));

        // At 3.5 s the muffin is still out; it goes back within the next second.
        EngineLoop.Run(3.5f);
        Assert.True(muffin.activeSelf);
        // Thrown from x 2 toward lower x, it is still beyond x 1, so the table stopped it.
        Assert.True(muffin.transform.position.x > 1);
        Assert.True(EngineLoop.RunUntil(() => !muffin.activeSelf, 1));
        Assert.Empty(hits);
        Assert.Equal((0, 0, 0), (Board(a, 0), Board(a, 1), Board(a, 2)));
        // Hitting a non-player must not log an exception.
        Assert.DoesNotContain(Debug.Messages, m => m.Contains("Exception"));
    }

    // The first throw hits player 1 or misses everyone; then the oven hands the same muffin out again.
    [Theory]
    [InlineData("regularMuffin", null, false)]
    [InlineData("blueberryMuffin", "blueberry", true)]
    [InlineData("cherryMuffin", "cherry", true)]
    [InlineData("bananaMuffin", "banana", false)]
    public void APooledMuffinHandedOutAgainIsInertUntilThrownAndThenScoresAgain(string entry, string ingredient, bool hitFirst)
    {
        var a = Harness.ArenaInRoom(2);
        var p = Players(a);
        StartMatch(a);
        var muffin = FromOven(a, ingredient);
        // Only blueberry muffins have minis; for the others the empty array makes the mini checks
        // pass at once.
        var minis = muffin.GetComponent<BlueberryMuffin>()?.miniMuffins ?? new GameObject[0];
        if (hitFirst)
        {
            ThrowAt(muffin, p[1]);
        }
        else
        {
            // The same table miss as in the non-player test, so no board changes.
            Throw(muffin, new Vector3(2, 0.5f, 3), new Vector3(-4, 0, 0));
        }
        Assert.True(EngineLoop.RunUntil(() => !muffin.activeSelf, 4.5f));
        // Board 1 is negative exactly when the first throw was a hit.
        Assert.Equal(hitFirst, Board(a, 1) < 0);

        // The pool's queue holds view IDs as strings. Spawning skips the muffins ahead of this one
        // until it is next, so the oven hands out the same object.
        var queue = a.pooler.muffinDictionary[entry];
        while (queue.Peek() != muffin.GetPhotonView().ViewID.ToString())
        {
            a.pooler.SpawnMuffinFromPool(entry, a.ovenSpot, Quaternion.identity);
        }
        Assert.Same(muffin, FromOven(a, ingredient));
        // Handed out again, the muffin has no trail: it stays inert until thrown.
        Assert.False(muffin.GetComponent<MuffinThrowTrigger>().trail.activeSelf);
        var boards = (Board(a, 1), Board(a, 0));
        // 1.2 m/s is below the trigger speed, so this slow throw must change neither board.
        Throw(muffin, p[1].transform.position + new Vector3(-0.6f, 1.2f, 0), new Vector3(1.2f, 0, 0));
        EngineLoop.Run(1.5f);
        Assert.Equal(boards, (Board(a, 1), Board(a, 0)));

        ThrowAt(muffin, p[2]);

        // Waits for either the return or, for blueberry, all minis showing, then checks that the
        // minis are rendered.
        Assert.True(EngineLoop.RunUntil(() => !muffin.activeSelf || minis.All(m => m.activeSelf), 4.5f));
        Assert.All(minis, m => Assert.True(m.GetComponent<MeshRenderer>().enabled));
        Assert.True(EngineLoop.RunUntil(() => !muffin.activeSelf, 4.5f));
        Assert.True(Board(a, 2) < 0);
        // Whatever board 2 lost, board 0 gained on top of its earlier total.
        Assert.Equal(boards.Item2 - Board(a, 2), Board(a, 0));
    }
}
