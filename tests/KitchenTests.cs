/*
 * Runs the kitchen arena through whole scenarios: a test loads a scene through Harness and waits
 * for GO. It then moves items with Hands or by setting positions, steps time with EngineLoop, and
 * checks the pooler, cups, oven, bowl and scoreboard. Most helpers read the static field a, so it
 * must be set after the scene load and before they run. Time passes only inside EngineLoop calls.
 */
using System.Linq;
using Photon.Pun;
using Photon.Realtime;
using UnityEngine;
using Xunit;

public class KitchenTests
{
    /// <summary>
    /// Static, so each test reassigns it after its own load.
    /// </summary>
    static Scenes.ArenaScene a;

    // The arena just loaded; with go, once GO has shown the ingredients.
    static void Go(bool go = true)
    {
        a = Scenes.Arena;
        EngineLoop.Frame();
        // With go false the || skips RunUntil, so only the one frame passes.
        Assert.True(!go || EngineLoop.RunUntil(() => a.IngredientsShown, 10));
    }

    /// <summary>
    /// The i-th pooled ingredient whose name starts with prefix, e.g. Item("chocolate", 1) is the
    /// second chocolate; ElementAt throws if fewer match.
    /// </summary>
    static GameObject Item(string prefab, int i = 0) => a.pooler.spawnedIngredients.Where(o => o.name.StartsWith(prefab)).ElementAt(i);

    /// <summary>
    /// The pool keeps each type as PhotonView ID strings; each is parsed, looked up, and kept only
    /// if active.
    /// </summary>
    static GameObject[] Baked(string type) =>
        a.pooler.muffinDictionary[type].Select(id => PhotonView.Find(int.Parse(id)).gameObject).Where(m => m.activeSelf).ToArray();

    /// <summary>
    /// If the Chocolate Top child is missing, Find gives null and this line throws.
    /// </summary>
    static bool Top(GameObject muffin) => muffin.transform.Find("Chocolate Top").GetComponent<MeshRenderer>().enabled;

    /// <summary>
    /// An inactive item never counts as near, wherever it is.
    /// </summary>
    static bool Near(GameObject item, Vector3 at, float d = 0.2f) => item.activeSelf && Vector3.Distance(item.transform.position, at) < d;

    static bool AtSpawn(GameObject item) => Near(item, item.GetComponent<ResetIngred>().spawnLocation, 0.4f);

    // A held batter cup on the counter with these ingredients touched to it.
    static GameObject Cup(int i, params string[] adds)
    {
        var cup = Item("BatterCup", i);
        Hands.Grab(cup);
        // Cup i sits 0.5·i further along z, so cups 0 and 1 stay apart; the cup is left held for
        // the ingredients.
        Hands.Move(cup, a.counterSpot + new Vector3(0, 0, 0.5f * i));
        EngineLoop.Frame();
        foreach (var name in adds)
        {
            Hands.Grab(a.Spawned(name));
            Hands.Touch(a.Spawned(name), cup);
        }
        return cup;
    }

    static void IntoOven(GameObject cup, float z)
    {
        Hands.Grab(cup);
        // The offset z keeps cups in the oven apart, e.g. -0.15 and 0.15 in the bake test.
        Hands.Move(cup, a.ovenSpot + new Vector3(0, 0, z));
        Hands.Release(cup);
        EngineLoop.Frame();
    }

    static void Door(bool closed)
    {
        a.door.transform.position = closed ? a.doorClosed : a.doorOpen;
        EngineLoop.Frame();
    }

    [Fact]
    public void ThePoolsHoldHiddenIngredientsAndEachTypesMuffinsHandedOutInRotation()
    {
        Harness.Load(4);
        // Go(false) lets the pools be checked as first built; the wait for GO comes before any
        // muffins are handed out.
        Go(false);
        var made = a.pooler.spawnedIngredients;
        Assert.Equal(10, made.Count);
        Assert.All(made, o => Assert.True(!o.activeSelf && o.GetPhotonView().Owner == null
            && o.transform.position == o.GetComponent<ResetIngred>().spawnLocation
            && Vector3.Distance(o.transform.position, a.pooler.transform.position) < 0.35f));
        // Compared in dictionary order; a type whose pool does not hold exactly three entries
        // drops out and fails this check.
        Assert.Equal(new[] { "regularMuffin", "bananaMuffin", "cherryMuffin", "blueberryMuffin", "burntMuffin" },
            a.pooler.muffinDictionary.Where(p => p.Value.Count == 3).Select(p => p.Key));
        Assert.All(a.Muffins, m => Assert.True(!m.activeSelf && m.GetPhotonView().Owner == PhotonNetwork.LocalPlayer));

        Assert.True(EngineLoop.RunUntil(() => a.IngredientsShown, 10));
        var at = new Vector3(1, 2, 3);
        // Four requests from a three-muffin pool give A, B, C, then A again.
        var handed = Enumerable.Range(0, 4).Select(_ => a.pooler.SpawnMuffinFromPool("cherryMuffin", at, Quaternion.identity)).ToArray();
        Assert.Equal(3, handed.Distinct().Count());
        Assert.Same(handed[0], handed[3]);
        Assert.All(handed, m => Assert.True(m.transform.position == at && m.GetComponent<CherryMuffin>() != null));
    }

    [Fact]
    public void AClientInAnotherMastersRoomMakesOnlyItsMuffinsAndClosesOnlyADoorItOwns()
    {
        // Quick play into a room another player made.
        Harness.Load(2);
        PhotonServer.AddRoom("54321", new RoomOptions { MaxPlayers = 4 }, 1);
        EngineLoop.Run(0.2f);
        a = Scenes.Arena;
        Assert.False(PhotonNetwork.IsMasterClient);
        Assert.Empty(a.pooler.spawnedIngredients);
        // 15 is five muffin types times three: the client builds its own muffins but no
        // ingredients.
        Assert.Equal(15, a.Muffins.Count(m => m.GetPhotonView().IsMine));

        Door(true);
        Assert.False(a.doorChecker.closingDoor.isPlaying);
        // Reopened so the next close is a new change; only the close after taking the door's
        // ownership plays the sound.
        Door(false);
        a.door.GetPhotonView().RequestOwnership();
        Door(true);
        Assert.True(a.doorChecker.closingDoor.isPlaying);
    }

    [Fact]
    public void AnIngredientTouchedToAHeldCupAddsItsToppingAndGoesBack()
    {
        Harness.Load(4);
        Go();
        var used = new[] { a.Spawned("cherry"), a.Spawned("chocolate") };
        var cup = Cup(0, "cherry", "chocolate");
        var mix = cup.GetComponent<MuffinCombiner>();
        // Cherry shows only the second topping slot; chocolate swaps the batter instead.
        Assert.Equal(new[] { false, true, false }, mix.toppings.Select(t => t.toppingObj.activeSelf));
        Assert.True(mix.chocolateBatter.activeSelf && !mix.regBatter.activeSelf && mix.hasChocolate);
        Assert.Equal("cherry", mix.activeIngredient);
        Assert.All(used, i => Assert.True(!Hands.Holds(i) && AtSpawn(i)));

        cup.GetComponent<ResetIngred>().ResetToSpawn();
        Assert.DoesNotContain(mix.toppings, t => t.toppingObj.activeSelf);
        Assert.True(!mix.chocolateBatter.activeSelf && mix.regBatter.activeSelf);
        Assert.False(mix.hasIngredient || mix.hasChocolate);
    }

    [Fact]
    public void ACupTakesOneToppingAndOneChocolateAndOnlyWhileBothAreHeld()
    {
        Harness.Load(4);
        Go();
        var cup = Cup(0, "banana", "chocolate");
        // A second topping and a second chocolate are refused and stay in the hand.
        var second = new[] { Item("blueberry"), Item("chocolate", 1) };
        foreach (var item in second)
        {
            Hands.Grab(item);
            Hands.Touch(item, cup);
            Assert.True(Hands.Holds(item));
        }
        Assert.Equal("banana", cup.GetComponent<MuffinCombiner>().activeIngredient);

        var other = Item("BatterCup", 1);
        // The blueberry, still held, first touches the unheld cup 1, and then touches the held cup
        // 1 after being released; either way the cup takes nothing.
        Hands.Move(other, a.counterSpot + new Vector3(0, 0, -0.5f));
        EngineLoop.Frame();
        Hands.Touch(second[0], other);
        Hands.Grab(other);
        Hands.Release(second[0]);
        Hands.Touch(second[0], other);
        Assert.False(other.GetComponent<MuffinCombiner>().hasIngredient);
    }

    [Fact]
    public void TheOvenBakesEveryCupInsideAndBurnsMuffinsLeftIn()
    {
        Harness.Load(4);
        Go();
        var board = a.stations[0].board;
        var cups = new[] { Cup(0, "cherry", "chocolate"), Item("BatterCup", 1) };
        IntoOven(cups[0], -0.15f);
        IntoOven(cups[1], 0.15f);
        // Both cups count, the empty one too.
        Assert.Equal(2, a.ovenCount.muffinsInOven);

        Door(true);
        Assert.True(a.oven.cookRunning);
        // Stopping at cookTime - 0.1 and then running 0.2 more brackets the bake to within 0.1 s
        // of cookTime.
        EngineLoop.Run(a.oven.cookTime - 0.1f);
        Assert.Equal(0, board.playerPoints);
        EngineLoop.Run(0.2f);
        var muffins = new[] { Assert.Single(Baked("cherryMuffin")), Assert.Single(Baked("regularMuffin")) };
        Assert.True(Top(muffins[0]) && !Top(muffins[1]));
        Assert.All(muffins, m => Assert.Same(a.oven.stationScoreboards, m.GetComponent<MuffinThrowTrigger>().ownerScoreboards));
        Assert.Equal(10 + 5 + 3 + 10, board.playerPoints);
        Assert.All(cups, c => Assert.True(AtSpawn(c) && !c.GetComponent<MuffinCombiner>().hasChocolate));

        EngineLoop.Run(a.oven.burnTime);
        Assert.All(muffins, m => Assert.False(m.activeSelf));
        Assert.Equal(2, Baked("burntMuffin").Length);
        // 10 + 5 + 3 + 10 gave 28 for the two bakes; burning both takes 5 twice, leaving 18.
        Assert.Equal(28 - 5 - 5, board.playerPoints);
        Assert.True(a.oven.smoke.isPlaying);
    }

    [Theory]
    [InlineData("banana", false, "bananaMuffin", 13)]
    [InlineData("blueberry", true, "blueberryMuffin", 18)]
    [InlineData(null, true, "regularMuffin", 15)]
    public void WhatACupHoldsDecidesItsMuffinAndScore(string topping, bool chocolate, string type, int score)
    {
        Harness.Load(4);
        Go();
        // Nulls drop out: (banana, false) adds only banana, and (null, true) adds only chocolate.
        IntoOven(Cup(0, new[] { topping, chocolate ? "chocolate" : null }.Where(n => n != null).ToArray()), 0);
        Door(true);
        EngineLoop.Run(a.oven.cookTime + 0.1f);
        Assert.Equal(chocolate, Top(Assert.Single(Baked(type))));
        Assert.Equal(score, a.stations[0].board.playerPoints);
    }

    [Fact]
    public void OpeningTheDoorStopsCookingAndBurning()
    {
        Harness.Load(4);
        Go();
        IntoOven(Cup(0), 0);
        Door(true);
        EngineLoop.Run(1);
        // After 1 s closed, opening the door stops the cook; with cookTime more open, 1 + cookTime
        // passes in all, yet no muffin appears.
        Door(false);
        Assert.False(a.oven.cookRunning || a.oven.speaker.isPlaying);
        EngineLoop.Run(a.oven.cookTime);
        Assert.DoesNotContain(a.Muffins, m => m.activeSelf);

        Door(true);
        // A full bake with the door closed, then burnTime + 1 with it open: the muffin stays
        // regular and scores 10.
        EngineLoop.Run(a.oven.cookTime + 0.1f);
        Door(false);
        EngineLoop.Run(a.oven.burnTime + 1);
        var muffin = Assert.Single(Baked("regularMuffin"));
        Assert.Empty(Baked("burntMuffin"));
        Assert.Equal(10, a.stations[0].board.playerPoints);
        Hands.Move(muffin, a.counterSpot);
        EngineLoop.Frame();
        Assert.Equal(0, a.ovenCount.muffinsInOven);
    }

    // The bowl's muffins are copies of the prefab, which stands at the origin.
    static int BowlMuffins() =>
        Physics.OverlapSphere(Vector3.zero, 1).Where(c => c.CompareTag("Muffin")).Select(c => c.gameObject).Distinct().Count();

    static void Tip(float z)
    {
        // 180 is upside down; 0.1 s follows for a muffin to appear.
        a.bowl.transform.parent.rotation = Quaternion.Euler(0, 0, z);
        EngineLoop.Run(0.1f);
    }

    [Theory]
    [InlineData(180, 1)]
    [InlineData(155, 1)]
    [InlineData(0, 0)]
    public void TippingTheMixingBowlOverMakesOneMuffinPerFilling(float z, int made)
    {
        Harness.Load(4);
        Go();
        Tip(180);
        Assert.Equal(0, BowlMuffins());
        Tip(0);
        Hands.Move(Item("cherry"), a.bowl.transform.position);
        EngineLoop.Frame();
        Tip(z);
        Assert.Equal(made, BowlMuffins());
        Tip(0);
        Tip(180);
        // Tips of 180 and 155 already made their muffin and a tip of 0 makes it now, so every row
        // ends at 1 for one filling.
        Assert.Equal(1, BowlMuffins());
    }

    [Fact]
    public void EachIngredientTypeGoesIntoTheBowlOnce()
    {
        Harness.Load(4);
        Go();
        var items = new[] { Item("cherry"), Item("chocolate"), Item("cherry", 1) };
        foreach (var item in items)
        {
            Hands.Move(item, a.bowl.transform.position);
            EngineLoop.Frame();
        }
        // Object's != treats a destroyed item as null: the cherry and the chocolate are expected
        // taken, and the second cherry kept.
        Assert.Equal(new[] { false, false, true }, items.Select(i => i != null));
    }

    static GameObject PooledMuffin()
    {
        var muffin = a.pooler.SpawnMuffinFromPool("regularMuffin", a.counterSpot, Quaternion.identity);
        // Activated because Near ignores inactive items.
        muffin.SetActive(true);
        return muffin;
    }

    // Lets go of it over the floor at x.
    static void Drop(GameObject item, float x)
    {
        Hands.Grab(item);
        // The tests then expect the item resting at a height of 0.1, within Near's 0.2.
        Hands.Move(item, new Vector3(x, 0.5f, -2));
        Hands.Release(item);
    }

    [Fact]
    public void AnIngredientLeftOnTheFloorGoesBackAfter3sAndAMuffinAfter5s()
    {
        Harness.Load(4);
        Go();
        var cherry = a.Spawned("cherry");
        var muffin = PooledMuffin();
        Drop(cherry, 2);
        Drop(muffin, 3);
        // The cherry is still down at 3 s and back at spawn by 3.5 s; the muffin, still down at
        // 3.5 s, is gone by 5.5 s.
        EngineLoop.Run(3);
        Assert.True(Near(cherry, new Vector3(2, 0.1f, -2)));
        EngineLoop.Run(0.5f);
        Assert.True(AtSpawn(cherry));
        Assert.True(Near(muffin, new Vector3(3, 0.1f, -2)));
        EngineLoop.Run(2);
        Assert.False(muffin.activeSelf);
    }

    // Picked up and dropped again, an item waits its whole time anew; put on the counter, it stays.
    [Theory]
    [InlineData("cherry", 3)]
    [InlineData("muffin", 5)]
    public void ThingsPickedUpFromTheFloorInTimeStay(string kind, float wait)
    {
        Harness.Load(4);
        Go();
        var item = kind == "muffin" ? PooledMuffin() : a.Spawned(kind);
        Drop(item, 2);
        // 1 s plus a full wait runs past wait, so the item can only still lie there if the second
        // drop restarted its timer.
        EngineLoop.Run(1);
        Drop(item, 2);
        EngineLoop.Run(wait);
        Assert.True(Near(item, new Vector3(2, 0.1f, -2)));

        Hands.Grab(item);
        Hands.Move(item, a.counterSpot);
        Hands.Release(item);
        EngineLoop.Run(wait);
        Assert.True(Near(item, a.counterSpot));
    }

    [Fact]
    public void AScoreChangeShowsTheTotalAndAPopupForASecond()
    {
        Harness.Load(4);
        Go();
        var board = a.stations[0].board;
        // 7 and -3 give 4, each with its own popup in call order.
        board.ScoreChange(7);
        board.ScoreChange(-3);
        Assert.Equal("4", board.score.text);
        EngineLoop.Frame();
        var popups = board.GetComponentsInChildren<PointsToScore>();
        Assert.Equal(new[] { "PointsToAdd(Clone) 7", "PointsToRemove(Clone) -3" }, popups.Select(p => p.name + " " + p.textString.text));
        EngineLoop.Run(1);
        Assert.Empty(board.GetComponentsInChildren<PointsToScore>());

        // With animation off the total still becomes 4 + 1 = 5, but no popup is made.
        board.IsAnimated = false;
        board.ScoreChange(1);
        Assert.Equal("5", board.score.text);
        Assert.Empty(board.GetComponentsInChildren<PointsToScore>());
    }
}
