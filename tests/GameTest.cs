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

    protected static GameManager manager { get { return GameManager.instance; } }

    public void Dispose()
    {
        Console.SetOut(console);
        Assert.Empty(Engine.exceptions);
    }
}
