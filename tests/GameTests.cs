/*
 * Drives the game end to end: each test points PlayerPrefs at its own temporary file, boots the
 * scenes, advances the simulated frame loop with Engine.Frame and Engine.Run, and then checks UI
 * state and saved prefs. Load seeds the encrypted coin total before booting, so the game reads it
 * on start. DropWhen and DropPerfect aim vase drops by waiting for the moving outline to reach an
 * x position. Parallel runs are disabled because PlayerPrefs, the active scene and Time.timeScale
 * are static state that every test shares.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// The game's jobs, run through the scenes that host/ builds and the frame loop
/// </summary>
public class GameTests
{
    /// <summary>
    /// Boots the game with fresh prefs, and the given coins saved before the scene loads
    /// </summary>
    static GameManager Load(int coins = 0)
    {
        // A fresh empty file, and the path setter clears the cached values, so no coins, tasks or
        // settings leak in from an earlier test.
        PlayerPrefs.path = Path.GetTempFileName();
        // Written before Boot so the starting scene finds it; with the default of 0 the coin label
        // starts at "0".
        PlayerPrefsEncrypted.SetEncryptedValue("Total_Coins", coins.ToString());
        Scenes.Boot();
        Scenes.WaitForGame();
        return Object.FindObjectOfType<GameManager>();
    }

    static int Coins(GameManager gm)
    {
        // Reads the coin label rather than the prefs, so tests check what the player sees;
        // int.Parse throws if the label is not a whole number.
        return int.Parse(gm.coinsText.text);
    }

    static Transform TopVase(GameManager gm)
    {
        // Unity's Transform.Find returns null when no such child exists;
        // MissedDropEndsTheRunAndSavesTheBest relies on that once a vase has been smashed.
        return gm.lastVase.transform.Find("vase_0_def");
    }

    /// <summary>
    /// Runs frames until the outline's x is where the test wants it, then drops a vase
    /// </summary>
    static void DropWhen(GameManager gm, System.Func<float, bool> aimed)
    {
        // The 6000-frame cap ends the wait if the outline never gets there; the vase is then
        // dropped wherever the outline happens to be.
        for (int i = 0; i < 6000 && !aimed(gm.vaseOutline.transform.position.x); i++)
        {
            Engine.Frame();
        }
        gm.PlaceVaseCall();
    }

    static void DropPerfect(GameManager gm)
    {
        // Aims within 0.05 of the top vase's x, close enough for the game to count a perfect drop.
        float top = TopVase(gm).position.x;
        DropWhen(gm, x => Mathf.Abs(x - top) < 0.05f);
        // Gives the dropped vase time to fall and land, so that scoring has happened before the
        // next assertion or drop.
        Engine.Run(2f);
    }

    [Fact]
    public void LoadingScreenFillsAndOpensTheGameScene()
    {
        PlayerPrefs.path = Path.GetTempFileName();
        Scenes.Boot();
        // Taken while the Loading scene is still active; the reference is read again after the
        // scene switch.
        Slider slider = Object.FindObjectOfType<Slider>();
        Assert.Equal("Loading", SceneManager.GetActiveScene().name);

        Scenes.WaitForGame();
        // A completely filled bar, 1, is expected once the Game scene has opened.
        Assert.Equal(1f, slider.value);
        Assert.Equal("Game", SceneManager.GetActiveScene().name);
        Assert.Null(Object.FindObjectOfType<LoadingScript>());
        Assert.NotNull(Object.FindObjectOfType<GameManager>());
    }

    [Fact]
    public void FirstStartOffersThreeTasksAndEnablesPlay()
    {
        GameManager gm = Load();
        string[] shown = gm.taskDisplay.Select(t => t.taskTextLabel.text).ToArray();
        Assert.All(gm.taskDisplay, t => Assert.True(t.taskTextLabel.gameObject.activeInHierarchy));
        // Three distinct, non-empty task labels, matching the three distinct ids saved
        // comma-separated in Current_Tasks.
        Assert.Equal(3, shown.Distinct().Count(s => s.Length > 0));
        Assert.Equal(3, PlayerPrefsEncrypted.GetDecryptedValue("Current_Tasks").Split(',').Distinct().Count());

        // The play button is expected to stay locked at 0.2 s and unlock by 0.3 s.
        Engine.Run(0.2f);
        Assert.False(gm.playButton.interactable);
        Engine.Run(0.1f);
        Assert.True(gm.playButton.interactable);
    }

    [Fact]
    public void StartGameShowsInGameMenuAndCountsTheGame()
    {
        GameManager gm = Load();
        // Activates tree 0's first task so that starting a game counts toward it.
        gm.taskList[0].tasks[0].active = true;
        gm.StartGame();
        // Called twice on purpose; the progress check below expects 1, not 2.
        gm.StartGame();
        Engine.Run(1f);
        Assert.True(gm.inGameMenu.activeSelf);
        // The main menu stays visible for between 1 and 1.25 s after start.
        Assert.True(gm.mainMenuPanel.activeSelf);
        Engine.Run(0.25f);
        Assert.False(gm.mainMenuPanel.activeSelf);

        // Counted once, and saved
        Assert.Equal(1, gm.taskList[0].tasks[0].progress);
        // The saved form is three flags and the progress joined by '|'; here the first flag is
        // True and the progress is 1.
        Assert.Equal("True|False|False|1", PlayerPrefsEncrypted.GetDecryptedValue("task_start_5_games"));
    }

    [Fact]
    public void PauseStopsTimeAndResumeRestoresIt()
    {
        GameManager gm = Load();
        gm.StartGame();
        gm.PauseGame(true);
        Assert.Equal(0f, Time.timeScale);
        float x = gm.vaseOutline.transform.position.x;
        Engine.Run(1f);
        // With timeScale at 0, a whole second of frames leaves the outline where it was.
        Assert.Equal(x, gm.vaseOutline.transform.position.x);
        gm.PauseGame(false);
        Assert.Equal(1f, Time.timeScale);
    }

    [Fact]
    public void SlowTimeNeedsCoinsSlowsTimeAndEnds()
    {
        // 1600 coins pays for one slow-time (1600 - 1500 = 100) but not for a second one.
        GameManager gm = Load(1600);
        gm.SlowTimePowp();
        // Before StartGame the power-up does nothing.
        Assert.Equal(1f, Time.timeScale);

        gm.StartGame();
        gm.SlowTimePowp();
        Assert.Equal(0.5f, Time.timeScale);
        Assert.Equal(100, Coins(gm));
        Assert.Equal(100, PlayerPrefsEncrypted.GetDecryptedInt("Total_Coins"));
        Assert.False(gm.pupTimeObj.GetComponent<Button>().interactable);

        // A pause during slow time resumes at the slowed rate
        gm.PauseGame(true);
        gm.PauseGame(false);
        Assert.Equal(0.5f, Time.timeScale);

        // The slow-down outlasts Engine.Run(4.5f), with the timer already at "00:00", and has
        // ended after a further 0.6 s.
        Engine.Run(4.5f);
        Assert.Equal(0.5f, Time.timeScale);
        Assert.Equal("00:00", gm.pupTimeTimerLabel.GetComponent<Text>().text);
        Engine.Run(0.6f);
        Assert.Equal(1f, Time.timeScale);
        Assert.True(gm.pupTimeObj.GetComponent<Button>().interactable);
        Assert.False(gm.timePowerUpHazePanel.activeSelf);

        // 100 coins are too few
        gm.SlowTimePowp();
        Assert.Equal(1f, Time.timeScale);
        Assert.Equal(100, Coins(gm));
    }

    [Fact]
    public void SlowSpeedHalvesTheSpeedAndRaisesThePrice()
    {
        // 2500 coins minus the 1000 price leaves 1500; the next price shown is 1200.
        GameManager gm = Load(2500);
        gm.StartGame();
        float speed = gm.outlineSpeed;
        gm.SlowSpeedPowp();
        Engine.Frame();
        Assert.Equal(speed / 2, gm.outlineSpeed);
        Assert.Equal(1500, Coins(gm));
        Assert.Equal("1200", gm.pupSpeedObj.transform.Find("PriceText").GetComponent<Text>().text);
        Assert.False(gm.pupSpeedObj.GetComponent<Button>().interactable);

        // Below speed 3 it can't be bought again
        gm.SlowSpeedPowp();
        Assert.Equal(1500, Coins(gm));
    }

    [Fact]
    public void SoundAndDemolitionSettingsSurviveRestart()
    {
        GameManager gm = Load();
        // Both calls toggle from the defaults: demolition off, sound off.
        gm.DestructionControll();
        gm.EnableSound();
        gm.Restart();
        Engine.Run(0.1f);

        GameManager reloaded = Object.FindObjectOfType<GameManager>();
        // A new manager shows the scene really reloaded, so the checks below read values loaded
        // from prefs.
        Assert.NotSame(gm, reloaded);
        Assert.True(reloaded.noVaseDemolition);
        Assert.Equal("demolition_off", reloaded.destrButton.sprite.name);
        Assert.Equal("sound_off", reloaded.soundButton.sprite.name);
        Assert.Equal(0f, AudioListener.volume);
    }

    [Fact]
    public void SkippedTaskIsClaimedPaidAndReplaced()
    {
        GameManager gm = Load();
        // The first entry of Current_Tasks is the tree shown in slot 0.
        int tree = int.Parse(PlayerPrefsEncrypted.GetDecryptedValue("Current_Tasks").Split(',')[0]);
        GameManager.TaskList.Task task = gm.taskList[tree].tasks[0];
        Assert.False(gm.taskDisplay[0].taskButton.interactable);

        // Skipping marks the task done: the claim button unlocks, shows the reward and raises the
        // badge.
        gm.SkipTask(0);
        Assert.True(gm.taskDisplay[0].taskButton.interactable);
        Assert.Equal(task.rewardAmount.ToString(), gm.taskDisplay[0].taskButtonText.text);
        Assert.True(gm.attentionBadge.activeSelf);

        gm.ClaimTask(0);
        // The coins started at 0, so the total equals the reward.
        Assert.Equal(task.rewardAmount, Coins(gm));
        Assert.True(task.claimed);
        Assert.False(gm.attentionBadge.activeSelf);
        Assert.NotEqual(task.displayName, gm.taskDisplay[0].taskTextLabel.text);
        // The replacement task starts at zero progress.
        Assert.Equal("0/", gm.taskDisplay[0].taskButtonText.text.Substring(0, 2));

        // The claim is saved and loaded by the next start
        gm.Restart();
        Engine.Run(0.1f);
        GameManager reloaded = Object.FindObjectOfType<GameManager>();
        Assert.True(reloaded.taskList[tree].tasks[0].claimed);
    }

    [Fact]
    public void ClaimTellsTwoDigitTreesFromOneDigitTrees()
    {
        GameManager gm = Load();
        // Twelve trees, of which 0, 10 and 11 are open; the slots show 11, 0 and 10
        gm.taskList = Enumerable.Range(0, 12).Select(i => new GameManager.TaskList
        {
            taskName = "tree" + i,
            treeCompleted = i > 0 && i < 10,
            tasks = new[] { "first", "second" }.Select(n => new GameManager.TaskList.Task { displayName = n + " " + i, goalValue = 1 }).ToArray(),
        }).ToArray();
        // Trees 1 to 9 are completed, so only 0, 10 and 11 are open, and all three are already on
        // display.
        gm.taskList[11].tasks[0].active = true;
        PlayerPrefsEncrypted.SetEncryptedValue("Current_Tasks", "11,0,10");

        // Tree 11 is the only one left for slot 0, and gives its next task
        gm.SkipTask(0);
        gm.ClaimTask(0);
        // An unchanged list shows slot 0 kept tree 11 rather than being handed tree 1, 10 or 0.
        Assert.Equal("11,0,10", PlayerPrefsEncrypted.GetDecryptedValue("Current_Tasks"));
        Assert.Equal("second 11", gm.taskDisplay[0].taskTextLabel.text);

        // Tree 1 can still be picked beside tree 11
        Assert.Contains(1, Enumerable.Range(0, 300).Select(_ => gm.UniqueRandomTaskId(12, "11,")));
    }

    [Fact]
    public void RewardedVideoPaysFiftyToNinetyNineCoins()
    {
        GameManager gm = Load();
        gm.ShowRewardAd();
        int coins = Coins(gm);
        // Starting from 0 coins, the total equals the reward, which is also shown as "+N" and
        // saved.
        Assert.InRange(coins, 50, 99);
        Assert.True(gm.videoRewardPanel.activeSelf);
        Assert.Equal("+" + coins, gm.videoRewardText.text);
        Assert.Equal(coins, PlayerPrefsEncrypted.GetDecryptedInt("Total_Coins"));
    }

    [Fact]
    public void ResetAllDataStartsOver()
    {
        GameManager gm = Load(500);
        gm.DestructionControll();
        gm.ResetAllData();
        Engine.Run(0.1f);

        GameManager reloaded = Object.FindObjectOfType<GameManager>();
        // 500 coins and the demolition setting are wiped, and a new set of three tasks is picked.
        Assert.Equal(0, Coins(reloaded));
        Assert.False(reloaded.noVaseDemolition);
        Assert.Equal(3, PlayerPrefsEncrypted.GetDecryptedValue("Current_Tasks").Split(',').Length);
    }

    [Fact]
    public void EncryptedPrefsRoundTripHidePlainValuesAndSurviveReload()
    {
        PlayerPrefs.path = Path.GetTempFileName();
        PlayerPrefsEncrypted.SetEncryptedValue("Best_score", "4321");
        // Stored under the same key, but neither the cached value nor the file holds the plain
        // text.
        Assert.DoesNotContain("4321", PlayerPrefs.GetString("Best_score"));
        Assert.DoesNotContain("4321", File.ReadAllText(PlayerPrefs.path));

        // Assigning the path to itself clears the cache, forcing the values below to be read back
        // from the file.
        PlayerPrefs.path = PlayerPrefs.path;
        Assert.Equal("4321", PlayerPrefsEncrypted.GetDecryptedValue("Best_score"));
        Assert.Equal(4321, PlayerPrefsEncrypted.GetDecryptedInt("Best_score"));
        // A missing key gives an empty string and 0, not an exception.
        Assert.Equal("", PlayerPrefsEncrypted.GetDecryptedValue("missing"));
        Assert.Equal(0, PlayerPrefsEncrypted.GetDecryptedInt("missing"));
    }

    [Fact]
    public void VaseLandingOnTheTowerScores()
    {
        GameManager gm = Load();
        gm.StartGame();
        Engine.Run(1f);
        DropWhen(gm, x => Mathf.Abs(x - 0.5f) < 0.05f);
        // The vase is still falling, so a second placement is refused and the spawn count stays at
        // 2.
        Assert.False(gm.CanPlace());
        gm.PlaceVaseCall();
        Assert.Equal(2, gm.vasesSpawned);

        Engine.Run(2f);
        Assert.Equal("1", gm.scoreText.text);
        Assert.True(gm.CanPlace());
        Assert.Equal(2.5f, TopVase(gm).position.y, 3);
        // An offset of about 0.5 is far from the 0.05 that counts as perfect, so there is no combo
        // text and no coins.
        Assert.Equal("", gm.comboText.text);
        Assert.Equal(0, Coins(gm));
    }

    [Fact]
    public void PerfectDropsPayAndChainIntoCombos()
    {
        GameManager gm = Load();
        gm.StartGame();
        Engine.Run(1f);
        DropPerfect(gm);
        Assert.Equal("PERFECT!", gm.comboText.text);
        // A perfect drop pays 10; the second, a combo, pays 11 more, making 21.
        Assert.Equal(10, Coins(gm));
        DropPerfect(gm);
        Assert.Equal("COMBO x2!", gm.comboText.text);
        Assert.Equal(21, Coins(gm));
        Assert.Equal(21, PlayerPrefsEncrypted.GetDecryptedInt("Total_Coins"));
    }

    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void MissedDropEndsTheRunAndSavesTheBest(bool noDemolition)
    {
        GameManager gm = Load();
        if (noDemolition)
        {
            gm.DestructionControll();
        }
        gm.StartGame();
        Engine.Run(1f);
        DropPerfect(gm);
        // A wider swing, so that the drop clears the whole tower
        gm.outlineAmplitude = 2.5f;
        DropWhen(gm, x => x > 2f);
        Engine.Run(3f);

        Assert.True(gm.gameOver);
        Assert.True(gm.gameOverMenu.activeSelf);
        Assert.True(gm.newRecordBadge.activeSelf);
        Assert.Equal("1", gm.gameOverScoreText.text);
        Assert.Equal("Best: 1", gm.gameOverBestText.text);
        Assert.Equal(1, PlayerPrefsEncrypted.GetDecryptedInt("Best_score"));

        // Smashed on the ground, or left whole there
        Transform missed = TopVase(gm);
        Assert.Equal(noDemolition, missed != null);
        if (noDemolition)
        {
            // Left whole, the vase rests on the ground at height 0.
            Assert.Equal(0f, missed.position.y);
        }
    }

    [Fact]
    public void ReachingTwentyFiveAdvancesTheScoreTask()
    {
        GameManager gm = Load();
        GameObject firstVase = gm.lastVase;
        // Tree 2's first task is the one advanced by reaching a score of 25.
        gm.taskList[2].tasks[0].active = true;
        gm.StartGame();
        Engine.Run(1f);
        for (int i = 0; i < 25; i++)
        {
            DropPerfect(gm);
        }
        Assert.Equal("25", gm.scoreText.text);
        Assert.True(gm.taskList[2].tasks[0].completed);
        // Old vases stop simulating
        Assert.True(firstVase.transform.Find("vase_0_def").GetComponent<Rigidbody>().isKinematic);
        // Only the newest vase keeps simulating; older ones are kinematic, as the first vase
        // shows.
        Assert.False(TopVase(gm).GetComponent<Rigidbody>().isKinematic);
    }
}
