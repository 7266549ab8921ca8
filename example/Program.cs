// The start: plays the engine's part (the scenes come from Scenes) and scripts what a new player does
// in single player, from the lobby menu to the results, printing "> ..." per step beside the game's log.
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;

public static class Program
{
    public static int Main()
    {
        Scenes.Install();
        SceneManager.LoadScene(1);
        EngineLoop.Run(0.5f);

        Say("Menu: pressing Single Player");
        Hands.Press(Scenes.Lobby.menu.SinglePlayer);
        Need(EngineLoop.RunUntil(() => SceneManager.GetActiveScene().buildIndex == 4, 5), "the single-player arena loads");
        var arena = Scenes.Arena;
        Need(EngineLoop.RunUntil(() => arena.IngredientsShown, 10), "the ingredients show");
        EngineLoop.Run(0.5f);
        Say("GO! Ingredients are out; " + string.Join(", ", arena.targets.Select(t => t.TargetType + " " + t.Points)));

        // A target asking for a muffin the oven makes (all three burnt: bake one and leave it in).
        var target = arena.targets.FirstOrDefault(t => t.TargetType != Enums.MuffinTypes.Burnt) ?? arena.targets[0];
        var type = target.TargetType;
        Say($"Target: {target.name} wants {type} for {target.Points} points");

        var cup = arena.Spawned("BatterCup");
        Hands.Grab(cup);
        Hands.Move(cup, arena.counterSpot);
        EngineLoop.Run(0.1f);
        var combiner = cup.GetComponent<MuffinCombiner>();
        string topping = type == Enums.MuffinTypes.BlueBerry ? "blueberry"
            : type == Enums.MuffinTypes.Cherry ? "cherry" : type == Enums.MuffinTypes.Banana ? "banana" : null;
        foreach (var name in new[] { topping, "chocolate" }.Where(n => n != null))
        {
            var ingredient = arena.Spawned(name);
            Hands.Grab(ingredient);
            Hands.Touch(ingredient, cup);
            Say($"Touched {name} to the cup: topping {combiner.activeIngredient ?? "none"}, chocolate {combiner.hasChocolate}");
        }

        Hands.Move(cup, arena.ovenSpot);
        Hands.Release(cup);
        EngineLoop.Run(0.2f);
        arena.door.transform.position = arena.doorClosed;
        var board = arena.stations[0].board;
        Need(EngineLoop.RunUntil(() => arena.oven.cookRunning, 0.5f), "the oven starts cooking");
        Say($"Oven door closed with the cup inside; cooking for {arena.oven.cookTime} s");
        GameObject muffin = null;
        Need(EngineLoop.RunUntil(() => (muffin = Baked(arena, type)) != null, arena.oven.cookTime + arena.oven.burnTime + 1), "the muffin bakes");
        bool chocolateTop = muffin.transform.Find("Chocolate Top").GetComponent<MeshRenderer>().enabled;
        Say($"Baked: {muffin.name} ({muffin.GetComponent<MuffinElement>().MuffinType}, chocolate top {chocolateTop}); board {board.playerPoints}");
        arena.door.transform.position = arena.doorOpen;
        EngineLoop.Frame();

        // Stand a step in front of the target and throw the muffin through its trigger.
        var aim = target.GetComponentInChildren<MuffinTrigger>().transform.position;
        var from = aim + new Vector3(0, 0, 1.5f);
        Hands.Grab(muffin);
        Hands.Move(muffin, from);
        EngineLoop.Frame();
        int before = board.playerPoints;
        Hands.Throw(muffin, (aim - from).normalized * 8 + new Vector3(0, 0.8f, 0));
        Need(EngineLoop.RunUntil(() => board.playerPoints > before, 2), "the throw scores");
        Say($"Hit: {target.name} took the {type} muffin, +{board.playerPoints - before}; board {board.playerPoints}");

        var results = arena.results;
        Need(EngineLoop.RunUntil(() => results.BestScore.activeSelf || results.NotBestScore.activeSelf, arena.timer.remainingTime + 2), "the results show");
        EngineLoop.Run(1.2f);
        Say(results.BestScore.activeSelf
            ? $"Final score: {results.ScoreCurrent} - new best! ({results.BestBestScoreText.text})"
            : $"Final score: {results.ScoreCurrent} - best stays {results.ScoreBest}");
        return 0;
    }

    // The pooled muffin the oven handed out for this target: active, of the asked-for type, and
    // (unless burnt) owned by the station's scoreboards.
    static GameObject Baked(Scenes.ArenaScene arena, Enums.MuffinTypes type) => arena.Muffins.FirstOrDefault(m =>
        m.activeSelf && m.GetComponent<MuffinElement>().MuffinType == type
        && (type == Enums.MuffinTypes.Burnt || m.GetComponent<MuffinThrowTrigger>().ownerScoreboards != null));

    static void Say(string line) => Console.WriteLine("> " + line);

    static void Need(bool reached, string what)
    {
        if (!reached)
        {
            throw new InvalidOperationException("The play got stuck: " + what + " did not happen in time");
        }
    }
}
