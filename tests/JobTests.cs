/*
 * Plays the game through the host's Game commands and the Play helpers, one test per feature, and
 * checks what the stubs record: the active scene name, PlayerPrefs values, lines in Debug.lines,
 * which buttons are shown or interactable and the state of scene objects. Each test starts from
 * the menu that the Play constructor reaches and sets its own PlayerPrefs before tapping. The
 * stubs hold this state in statics, which is why the assembly turns off parallel test runs.
 */
using System.Linq;
using Tabtale;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

/// <summary>One test a job of shared/JOBS.md, through the scenes and input of the example host.</summary>
public class JobTests : Play
{
    [Fact]
    public void Title_OpensTheMenuOnceSetupIsDone()
    {
        // The Play constructor has already started the game and waited 0.1 s, so the menu should
        // be up and Setup logged, while AppIsReady should still be unlogged three seconds on.
        Assert.Equal("MainMenu", SceneManager.GetActiveScene().name);
        Assert.True(Logged("PSDK Setup()"));
        Game.Wait(3);
        Assert.False(Logged("PSDK AppIsReady()"));
    }

    [Fact]
    public void LevelGrid_GroupsPairsLocksAndCentresOnTheCurrentLevel()
    {
        Tap("Levels");
        // With empty PlayerPrefs the grid should hold seven Level buttons, read 0/3 and keep
        // buttons 4 and 6 locked.
        Assert.Equal(7, Game.Buttons("Level").Length);
        Assert.Contains("0/3", Game.State());
        Assert.False(Game.Buttons("4")[0].IsInteractable());
        Assert.False(Game.Buttons("6")[0].IsInteractable());

        // Level0 = 15 sets bits 0 to 3 and Level1 = 16 | 32 = 48 sets bits 4 and 5; with these
        // stored, the reopened grid should read 6/3, unlock button 6 and mark 4 passed.
        PlayerPrefs.SetInt("Level0", 15);
        PlayerPrefs.SetInt("Level1", 1 << 4 | 1 << 5);
        Tap("Levels");
        Assert.Contains("6/3", Game.State());
        Assert.True(Game.Buttons("6")[0].IsInteractable());
        Assert.Contains("Level [4, passed]", Game.State());
        Game.Wait(0.1f);
        Assert.Equal(300, ((RectTransform)Find("Content").transform).anchoredPosition.y);

        // The button label is one below the scene number: tapping 5 loads Level6, whose title
        // reads Level 5.
        Tap("5");
        Assert.Equal("Level6", SceneManager.GetActiveScene().name);
        Game.Wait(0.1f);
        Assert.Contains("Level 5", Game.State());
    }

    [Fact]
    public void LevelGrid_DebugSwitchOpensEveryGroup()
    {
        // The Play constructor sets this static back to false, so the switch holds for this test
        // only.
        DebugToggleLevels.showAllLevels = true;
        Tap("Levels");
        Assert.True(Game.Buttons("4")[0].IsInteractable());
    }

    [Fact]
    public void LevelStart_AppliesBoardSkinTitleBannersAndBackButton()
    {
        PlayerPrefs.SetInt("BoardSkin", 2);
        PlayerPrefs.SetInt("Tutorial", 1);
        OpenLevel("1");
        var skin = GameManager.Instance.boardSkins.GetSkin(2);
        Assert.Equal(skin.background, Find("Background").GetComponent<Image>().sprite);
        Assert.Equal(skin.material, Find("Block").GetComponent<MeshRenderer>().sharedMaterial);
        Assert.Equal(skin.topShadow, Find("TopShadow").GetComponent<Image>().color);
        // 56/255 is about 0.2196; the precision argument 3 compares the alpha rounded to three
        // decimals.
        Assert.Equal(56 / 255f, Find("ShapeBackground").GetComponent<Image>().color.a, 3);
        Assert.Contains("texts: Level 1", Game.State());
        Assert.False(PSDKWrapper.Instance.BannersShown);
        Assert.True(Shown("Back"));

        // 3 << 4 is 48, the same bits 4 and 5 as in the grid test; with them stored, the reopened
        // level should show banners.
        PlayerPrefs.SetInt("Level0", 15);
        PlayerPrefs.SetInt("Level1", 3 << 4);
        Tap("Back");
        OpenLevel("1");
        Assert.True(PSDKWrapper.Instance.BannersShown);
    }

    [Fact]
    public void LevelStart_HintFadesInAfterTenSecondsFromLevelIndexFour()
    {
        // Label 3 opens scene Level4; counting the 0.1 s of OpenLevel, the hint should still be
        // absent 9.9 s in and fully faded in and tappable 11.1 s in.
        OpenLevel("3");
        Game.Wait(9.8f);
        Assert.False(Shown("Hint"));
        Game.Wait(1.2f);
        Assert.True(Game.Buttons("Hint")[0].IsInteractable());
        Assert.Equal(1, Find("Hint").GetComponent<CanvasGroup>().alpha);
    }

    [Fact]
    public void RopePulling_WrapsLightsShowsTheGaugeAndReturns()
    {
        OpenLevel("1");
        // Pull moves the pointer 0.5 below each target; wrapping Pin1 should light it, log a light
        // haptic, add a bend to the rope and fill the gauge partway.
        Pull(AroundPin1);
        Assert.True(Lit("Pin1"));
        Assert.True(Logged("Haptic LightImpact"));
        Assert.True(Rope.ConnectedPoints.Length > 2);
        Assert.InRange(Rope.GetComponentInChildren<Image>().fillAmount, 0.1f, 0.9f);
        Assert.True(Rope.LineRenderer.enabled);

        Release(3);
        Assert.False(Lit("Pin1"));
        Assert.False(Lit("StartPin"));
        Assert.Equal(2, Rope.ConnectedPoints.Length);
        Assert.False(Rope.LineRenderer.enabled);
        Assert.Equal(Scenes.StartPin, Rope.GetComponentsInChildren<Transform>().First(t => t.name == "Handle").position);
    }

    [Fact]
    public void Completion_OnFirstPlayHandsOverToTheNextLevelThenReturnsToTheMenu()
    {
        // Label 0 is scene Level1; in the order of the LogMissionCompleted signature, the logged
        // arguments are mission 1, 0 stars, 0 hints, 0 skips and 1 pull.
        OpenLevel("0");
        Solve();
        Assert.True(Rope.IsDocked);
        Assert.True(new[] { "StartPin", "Pin1", "Pin2", "DockPin" }.All(Lit));
        Assert.NotNull(Object.FindObjectOfType<Illustration>());
        Assert.True(Logged("Analytics LogMissionCompleted(1, 0, 0, 0, 1)"));
        // On a first play, Skip should go on to Level2 and leave bit 0 in Level0.
        Game.Wait(3);
        Tap("Skip");
        Assert.Equal("Level2", SceneManager.GetActiveScene().name);
        Assert.True(Logged("PSDK LoadingCanvas.Toggle(True)"));
        Assert.Equal(1, PlayerPrefs.GetInt("Level0"));

        // After the second level, Skip returns to the menu with Level0 holding 3 (bits 0 and 1)
        // and two levels counted.
        Game.Wait(0.1f);
        Solve();
        Game.Wait(3);
        Tap("Skip");
        Assert.Equal("MainMenu", SceneManager.GetActiveScene().name);
        Assert.Equal(3, PlayerPrefs.GetInt("Level0"));
        Assert.Equal(1, PlayerPrefs.GetInt("Tutorial"));
        Assert.Equal(2, GameManager.Instance.LevelsCompleted);
    }

    [Fact]
    public void HintAndSkip_ReturnTheRopeHintPinsAndShowTheEndScreen()
    {
        OpenLevel("3");
        Game.Wait(11);
        Pull(AroundPin1.Append((0, 3.5f)).ToArray());
        Release(0.5f);
        Assert.True(Rope.IsDocked);
        // The ad stub calls onDone at once, so the hint runs; four seconds later the rope should
        // be undone and a particle effect should mark Pin1 but not Pin2.
        Tap("Hint");
        Assert.True(Logged("Ad ShowADVideo()"));
        Game.Wait(4);
        Assert.Equal(2, Rope.ConnectedPoints.Length);
        Assert.False(Lit("Pin1"));
        Assert.True(Find("Pin1").GetComponentsInChildren<ParticleSystem>().Any());
        Assert.False(Find("Pin2").GetComponentsInChildren<ParticleSystem>().Any());
        // While Skip is not interactable, Game.Do answers with a refusal text instead of tapping;
        // Skip opens 8 s later.
        Assert.Equal("Skip is not interactable", Game.Do("tap Skip"));

        Game.Wait(8);
        Tap("Skip");
        Assert.True(Shown("Continue"));
        Tap("Continue");
        Assert.Equal("MainMenu", SceneManager.GetActiveScene().name);
    }

    [Fact]
    public void TutorialDemo_BendsAroundPinsHidesOnPressAndReturns()
    {
        OpenLevel("0");
        Game.Wait(1.5f);
        var demo = Object.FindObjectOfType<Tutorial>();
        Assert.True(demo.ConnectedPoints.Length > 2);
        Assert.True(Lit("Pin1"));

        // Pressing at the start pin and moving to y = -3.0 should remove the demo and unlight
        // Pin1; two seconds after release the demo should be back.
        Pull((0, -2.5f));
        Assert.Null(Object.FindObjectOfType<Tutorial>());
        Assert.False(Lit("Pin1"));
        Release(2);
        Assert.NotNull(Object.FindObjectOfType<Tutorial>());
    }

    [Fact]
    public void Skins_UnlockByPassedLevelsAndTheLevelUsesTheChoice()
    {
        // Level0 = 3 sets two bits, so the locked third skin should read 2/5; the second skin is
        // stored as index 1.
        PlayerPrefs.SetInt("Level0", 3);
        Tap("Skins");
        Assert.Equal(3, Game.Buttons("Skin").Length);
        Assert.Contains("Skin(Clone) [locked, 2/5]", Game.State());
        Assert.Equal("tapped Skin 2", Game.Do("tap Skin 2"));
        Assert.Equal(1, PlayerPrefs.GetInt("BoardSkin"));
        Assert.Equal("selected", Game.Buttons("Skin")[1].GetComponentInChildren<Text>().text);

        Tap("Strings");
        Game.Do("tap Skin 2");
        Tap("Pins");
        Game.Do("tap Skin 2");
        Assert.Equal(1, PlayerPrefs.GetInt("StringSkin"));
        Assert.Equal(1, PlayerPrefs.GetInt("PinSkin"));

        Tap("Close");
        OpenLevel("1");
        Assert.Equal(GameManager.Instance.boardSkins.GetSkin(1).background, Find("Background").GetComponent<Image>().sprite);
        Assert.Equal("StringSkin1", Rope.LineRenderer.sharedMaterial.name);
        Assert.Equal("PinSkin1(Clone)", Find("Pin1").transform.GetChild(2).name);
    }

    [Fact]
    public void Settings_OpeningShowsAnAdAndHidesTheMenu()
    {
        Tap("Settings");
        Assert.True(Logged("Ad ShowAD(AD_Screen_Setting)"));
        Assert.False(Shown("Levels"));
        Tap("Close");
        Assert.True(Shown("Levels"));
    }

    [Fact]
    public void BackButton_GoesToTheNewestOpenScreen()
    {
        Tap("Skins");
        Assert.Equal("back handled", Game.Do("back"));
        Assert.True(Shown("Levels"));

        Tap("Quit");
        Tap("Settings");
        // Back closes the newest screen first: Settings, then the quit popup, and with neither
        // open nothing handles it.
        Game.Do("back");
        Assert.True(Shown("Yes"));
        Game.Do("back");
        Assert.False(Shown("Yes"));
        Assert.Equal("back not handled", Game.Do("back"));

        PlayerPrefs.SetInt("Tutorial", 1);
        OpenLevel("1");
        // With Tutorial set, back in a level is handled and returns to the menu; compare
        // RuleTests, where back is refused without it.
        Assert.Equal("back handled", Game.Do("back"));
        Assert.Equal("MainMenu", SceneManager.GetActiveScene().name);
    }

    [Fact]
    public void QuitPopup_YesQuitsNoCloses()
    {
        Tap("Quit");
        Tap("No");
        Assert.False(Shown("Yes"));
        Assert.False(Application.quitRequested);
        Tap("Quit");
        Tap("Yes");
        Assert.True(Application.quitRequested);
    }

    [Fact]
    public void RateUsPopup_RateNeverAndLater()
    {
        Tap("Rate");
        Tap("Later");
        Assert.False(Shown("Later"));
        Assert.DoesNotContain(Debug.lines, l => l.Contains("RateUs"));
        Tap("Rate");
        Tap("Rate");
        Assert.True(Logged("PSDK RequestRateUs(True)"));
        Tap("Rate");
        Tap("Never");
        Assert.True(PSDKWrapper.Instance.RateUsNeverShow);
        Assert.False(Shown("Never"));
    }

    [Fact]
    public void Haptics_TheSettingsSwitchSilencesThemUntilSwitchedBack()
    {
        Tap("Settings");
        Assert.Null(Find("HapticsOff"));
        Tap("Haptics");
        Assert.NotNull(Find("HapticsOff"));
        // Read with default 1, so the assertion fails unless the switch actually stored 0.
        Assert.Equal(0, PlayerPrefs.GetInt("Vibrate", 1));
        Tap("Close");
        Vibrations.MediumVibration();
        Vibrations.HeavyVibration();
        Vibrations.FailureVibration();
        Vibrations.SelectionVibration();
        Vibrations.SuccessVibration();
        Vibrations.WarningVibration();
        OpenLevel("1");
        Solve();
        Assert.DoesNotContain(Debug.lines, l => l.StartsWith("Haptic"));
        Game.Wait(3);
        Tap("Skip");
        Tap("Settings");
        Game.Wait(0.1f);
        Assert.NotNull(Find("HapticsOff"));
        Tap("Haptics");
        Assert.Null(Find("HapticsOff"));
        Tap("Close");
        OpenLevel("1");
        Pull(AroundPin1);
        Assert.True(Logged("Haptic LightImpact"));
    }

    [Theory]
    [InlineData(RuntimePlatform.IPhonePlayer, 1125, 2436, -100)]
    [InlineData(RuntimePlatform.IPhonePlayer, 1080, 1920, 0)]
    [InlineData(RuntimePlatform.Android, 1125, 2436, 0)]
    public void IPhoneNudge_OnlyOnTallIPhoneScreens(RuntimePlatform platform, int width, int height, float y)
    {
        // Only the 1125 × 2436 iPhone screen (about 2.17 tall per wide, against 1.78 for 1080 ×
        // 1920) should push the top bar down 100; the same size on Android should not.
        Application.platform = platform;
        Screen.width = width;
        Screen.height = height;
        SceneManager.LoadScene(1);
        Game.Wait(0.1f);
        Assert.Equal(y, ((RectTransform)Find("TopBar").transform).anchoredPosition.y);
    }

    [Fact]
    public void SceneField_EqualByNameAndConvertsToIt()
    {
        var levels = GameManager.Instance.levelsConfig.AllGroups[0].AllLevels;
        var copy = new SceneField();
        // Sets the private m_SceneName by reflection, so renaming that field breaks this test.
        typeof(SceneField).GetField("m_SceneName", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).SetValue(copy, "Level1");
        Assert.True(levels[0].scene.Equals(copy));
        Assert.False(levels[1].scene.Equals(copy));
        Assert.Equal("Level1", (string)copy);
        Assert.Equal("", (string)(SceneField)null);
    }
}
