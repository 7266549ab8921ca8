/*
 * Runs the whole example from the program's entry point. The single-player choice in the lobby has
 * to lead to a finished match, and no offline-mode error may be logged. The results panel must
 * show either the best or the not-best score, and that score must be above zero.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class StartTests
{
    [Fact]
    public void TheExamplePlaysFromTheLobbyToTheSinglePlayerResults()
    {
        Harness.Load(1);

        Assert.Equal(0, Program.Main());

        Assert.Contains(Debug.Messages, m => m.Contains("User selected SinglePlayer"));
        Assert.DoesNotContain(Debug.Messages, m => m.StartsWith("Error: OfflineMode")); // set only once disconnected
        Assert.Contains(Debug.Messages, m => m.Contains("Match over"));
        Assert.True(Scenes.Arena.results.BestScore.activeSelf || Scenes.Arena.results.NotBestScore.activeSelf);
        Assert.True(Scenes.Arena.results.ScoreCurrent > 0);
    }
}
