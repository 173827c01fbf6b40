using System;
using System.IO;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Each test launches the game in a fresh world with its own saved data, drives it through the host's
/// commands as a user would, and reads what it printed.
/// </summary>
public abstract class GameTest : IDisposable
{
    readonly StringWriter output = new StringWriter();
    readonly TextWriter console = Console.Out;
    protected readonly string dataPath = Path.Combine(Path.GetTempPath(), "bingo-test-" + Guid.NewGuid().ToString("N"));

    protected GameTest()
    {
        Environment.SetEnvironmentVariable("PERSISTENT_DATA_PATH", dataPath);
        Environment.SetEnvironmentVariable("FB_GRAPH", null);
        Console.SetOut(output);
    }

    protected void Launch(bool online = false, bool tablet = false, RuntimePlatform platform = RuntimePlatform.Android)
    {
        Host.Start(online, tablet, platform);
    }

    /// <summary>Host commands, one a line; false when the game ended.</summary>
    protected bool Do(params string[] commands)
    {
        foreach (string command in commands)
            if (!Host.Command(command))
                return false;
        return true;
    }

    protected string Output { get { return output.ToString(); } }

    /// <summary>Buys the cards and waits for play to start.</summary>
    protected void StartRound(int cards)
    {
        Do("wait 2", "GameManager.SelectNumberOfCards " + cards, "wait 14");
        Assert.Equal(InGameState.GameScene, manager.currentGameState);
    }

    /// <summary>Taps every drawn number on the cards, as a player following the balls does.</summary>
    protected void DaubDrawnNumbers()
    {
        foreach (Card card in manager.cards)
            for (int i = 0; i < 25; i++)
                if (!card.daubed[i] && manager.spawnedBalls[card.numbers[i] - 1])
                    Do(card.name + ".TapCell " + i);
    }

    /// <summary>Plays along until the result screen shows.</summary>
    protected void PlayToTheEnd()
    {
        for (int second = 0; second < 300 && manager.currentGameState != InGameState.ResultScreen; second++)
        {
            Do("wait 1");
            DaubDrawnNumbers();
        }
    }

    protected static GameManager manager { get { return GameManager.instance; } }

    public void Dispose()
    {
        Console.SetOut(console);
        if (Directory.Exists(dataPath))
            Directory.Delete(dataPath, true);
        Assert.Empty(Engine.exceptions);
    }
}
