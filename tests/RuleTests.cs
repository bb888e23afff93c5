/*
 * Checks the limits and refusals behind the features JobTests covers, starting from the same menu:
 * the press radius, docking and rope length, unwrapping, locked buttons, the passed-level bit, the
 * level's back handler and the hint threshold.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

/// <summary>The rules and error paths that the jobs rest on.</summary>
public class RuleTests : Play
{
    [Fact]
    public void Press_CountsOnlyWithin160PixelsOfTheHandle()
    {
        OpenLevel("1");
        // The two presses are 0.1 apart in world y and should fall on either side of the 160-pixel
        // radius.
        Game.Do("press 0 -2.6");
        Game.Wait(0.5f);
        Assert.False(Rope.LineRenderer.enabled);
        Release(0.1f);
        Game.Do("press 0 -2.7");
        Assert.True(Rope.LineRenderer.enabled);
    }

    [Fact]
    public void Docking_OntoItsOwnStartNeedsHalfARope()
    {
        OpenLevel("1");
        // Pull moves 0.5 below each target, so the first release is at y = -3.7 near the start and
        // the second at y = 3.0.
        Pull((0, -3.2f));
        Release(1);
        Assert.False(Rope.IsDocked);
        Pull((0, 3.5f));
        Release(1);
        Assert.True(Rope.IsDocked);
    }

    [Fact]
    public void RopeLength_StopsThePullAndShowsTheLimit()
    {
        OpenLevel("1");
        Pull(AroundPin1.Concat(AroundPin2ToDock).Append((-2.5f, -4.5f)).ToArray());
        Assert.InRange(Rope.CalculateDistToCursor(), 9.5f, 10.2f);
        Assert.Contains(Rope.GetComponentsInChildren<Transform>(), t => t.name == "Limit");
        Assert.Equal(0, Rope.GetComponentInChildren<UnityEngine.UI.Image>().fillAmount);
    }

    [Fact]
    public void PullingBackOffAPin_UnwrapsAndUnlightsIt()
    {
        OpenLevel("1");
        Pull(AroundPin1);
        Assert.True(Lit("Pin1"));
        Pull(AroundPin1[0]);
        Assert.False(Lit("Pin1"));
        Assert.Equal(2, Rope.ConnectedPoints.Length);
    }

    [Fact]
    public void LockedLevelOrSkin_DoesNothingWhenClicked()
    {
        Tap("Levels");
        Assert.Equal("4 is not interactable", Game.Do("tap 4"));
        // Invoking onClick directly skips the interactable check that Game.Do makes, so these
        // lines check that the listeners themselves refuse locked items.
        Game.Buttons("4")[0].onClick.Invoke();
        Assert.Equal("MainMenu", SceneManager.GetActiveScene().name);

        Tap("Skins");
        Game.Buttons("Skin")[2].onClick.Invoke();
        Assert.False(PlayerPrefs.HasKey("BoardSkin"));
    }

    [Fact]
    public void PassedLevel_BitIsNotAddedTwice()
    {
        // Level0 already holds bit 0; solving again must leave 1, not 2.
        PlayerPrefs.SetInt("Level0", 1);
        PlayerPrefs.SetInt("Tutorial", 1);
        OpenLevel("0");
        Solve();
        Game.Wait(3);
        Tap("Skip");
        Assert.Equal("MainMenu", SceneManager.GetActiveScene().name);
        Assert.Equal(1, PlayerPrefs.GetInt("Level0"));
    }

    [Fact]
    public void LevelBackHandler_RefusesWhileItsButtonIsHidden()
    {
        OpenLevel("1");
        Assert.Equal("back not handled", Game.Do("back"));
        Assert.Equal("Level2", SceneManager.GetActiveScene().name);
    }

    [Fact]
    public void HintButton_StaysHiddenBelowLevelIndexFour()
    {
        // Label 2 is scene Level3, below index four.
        OpenLevel("2");
        Game.Wait(12);
        Assert.False(Shown("Hint"));
    }
}
