using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Starts the game as the example host does, past the title, before each test.</summary>
public abstract class Play
{
    protected Play()
    {
        Game.Start();
        DebugToggleLevels.showAllLevels = false;
        Game.Wait(0.1f);
    }

    protected static void Tap(string name) => Assert.Equal("tapped " + name, Game.Do("tap " + name));

    protected static bool Shown(string button) => Game.Buttons(button).Length > 0;

    protected static bool Logged(string line) => Debug.lines.Contains(line);

    protected static GameObject Find(string name) => GameObject.Find(name);

    protected static PullRope Rope => Object.FindObjectOfType<PullRope>();

    protected static bool Lit(string pin) => Find(pin).GetComponent<Pin>().IsOn;

    /// <summary>Opens the level whose grid slot shows the label, and lets it start.</summary>
    protected static void OpenLevel(string label)
    {
        Tap("Levels");
        Tap(label);
        Game.Wait(0.1f);
    }

    /// <summary>Pulls the rope from its start through the handle targets, one second each, holding on.</summary>
    protected static void Pull(params (float x, float y)[] handleTargets)
    {
        if (!Input.GetMouseButton(0))
            Game.Pointer(Scenes.StartPin.x, Scenes.StartPin.y, true);
        foreach (var (x, y) in handleTargets)
        {
            Game.Pointer(x, y - 0.5f, true);
            Game.Wait(1);
        }
    }

    protected static readonly (float, float)[] AroundPin1 = { (-1.2f, -0.5f), (1f, 0.3f) };
    protected static readonly (float, float)[] AroundPin2ToDock = { (2.4f, 1.2f), (1.5f, 2.8f), (0, 3.5f) };

    /// <summary>Pulls around every pin into the dock and releases: the level completes.</summary>
    protected static void Solve()
    {
        Pull(AroundPin1.Concat(AroundPin2ToDock).ToArray());
        Game.Do("release");
    }

    protected static void Release(float seconds)
    {
        Game.Do("release");
        Game.Wait(seconds);
    }
}
