/*
 * Builds the Loading and Game scenes as GameObject hierarchies and registers their build methods
 * in Engine.scenes, so Loading is index 0 and Game is index 1. LoadScene(0) and the name lookup in
 * LoadSceneAsync both depend on that order. Boot resets the engine and queues scene 0, and the
 * scene swap happens at the end of the Frame it calls. BuildGame creates every object and sprite
 * that GameManager holds in its fields and assigns them before that script's Start runs on a later
 * frame. It nests widgets under their panels so that switching a panel off hides everything inside
 * it. The small helpers create and name objects, and Tree turns tuples into task lists.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// Builds the game's two scenes in code, as the editor would have laid them out
/// </summary>
public static class Scenes
{
    /// <summary>
    /// Registers the scenes in build order and loads the first one
    /// </summary>
    public static void Boot()
    {
        Engine.Clear();
        Engine.scenes.Clear();
        Engine.scenes.Add(("Loading", BuildLoading));
        Engine.scenes.Add(("Game", BuildGame));
        // LoadScene only records the index. The Frame below destroys any objects and calls
        // BuildLoading as its last step, so LoadingScript first starts on the following frame.
        SceneManager.LoadScene(0);
        Engine.Frame();
    }

    /// <summary>
    /// Runs frames until the Game scene is up and its scripts have started
    /// </summary>
    public static void WaitForGame()
    {
        // The limit of 600 frames is ten seconds of game time. The loop stops as soon as the
        // active scene is named "Game".
        for (int i = 0; i < 600 && SceneManager.GetActiveScene().name != "Game"; i++)
        {
            Engine.Frame();
        }
        // The scene swap builds Game at the end of a frame, so one more frame is needed for its
        // behaviours to run Start.
        Engine.Frame();
    }

    static void BuildLoading()
    {
        Label("loadingText", null, "Loading...");
        LoadingScript loading = Obj("LoadingScript").AddComponent<LoadingScript>();
        loading.loadingSlider = Obj("loadingSlider").AddComponent<Slider>();
        loading.menuScene = "Game";
    }

    static void BuildGame()
    {
        Obj("Main Camera").AddComponent<Camera>().transform.position = new Vector3(0f, 2.5f, -10f);
        RenderSettings.skybox = new Material("skybox");
        // Ground whose top is at y = 0
        GameObject ground = Obj("ground");
        ground.transform.position = new Vector3(0f, -1f, 0f);
        ground.AddComponent<BoxCollider>().size = new Vector3(100f, 1f, 100f);

        GameObject managerObj = Obj("GameManager");
        managerObj.AddComponent<AudioSource>();
        GameManager gm = managerObj.AddComponent<GameManager>();
        gm.comboSound = new AudioClip("combo");

        // Vase prefab, kept out of the scene
        gm.vase = Obj("vase");
        GameObject vaseBody = Obj("vase_0_def", gm.vase);
        vaseBody.AddComponent<VaseBreaker>();
        vaseBody.AddComponent<Rigidbody>();
        // 2.5 high: a stacked vase stands between cameraYOffset and cameraYOffset + vaseSpawnYOffset
        // above the one below. A little wider than the outline's swing of 1, so that a drop at
        // the very end of the swing may still catch the edge of a centred tower.
        vaseBody.AddComponent<BoxCollider>().size = new Vector3(1.06f, 2.5f, 1f);
        // The vase and its body are removed from the scene list one by one, because each
        // GameObject is listed on its own. Once removed, the prefab's VaseBreaker never runs and
        // FindObjectOfType and PrintScreen skip it. Clones made by Instantiate build new
        // GameObjects, which add themselves to the list, so the clones do run.
        Engine.objects.Remove(gm.vase);
        Engine.objects.Remove(vaseBody);

        gm.vaseOutline = Obj("vaseOutline", null, false);
        gm.backgroundObjects = Obj("backgroundObjects");
        gm.cloudsObject = Obj("cloudsObject").AddComponent<ParticleSystem>();
        gm.tutorialPanel = Label("tutorialPanel", null, "Tap to drop the vase").gameObject;
        gm.timePowerUpHazePanel = Picture("timePowerUpHazePanel", null, new Sprite("haze"), false).gameObject;

        // Main menu
        gm.mainMenuPanel = Obj("mainMenuPanel");
        gm.playButton = Label("playButton", gm.mainMenuPanel, "PLAY").gameObject.AddComponent<Button>();
        gm.playButton.interactable = false;
        gm.bestText = Label("bestText", gm.mainMenuPanel);
        gm.coinsText = Label("coinsText", gm.mainMenuPanel);
        gm.destrButtons = new[] { new Sprite("demolition_on"), new Sprite("demolition_off") };
        // The button starts with sprite 0 of destrButtons. The sound button below follows the same
        // pattern.
        gm.destrButton = Picture("destrButton", gm.mainMenuPanel, gm.destrButtons[0]);
        gm.soundButtons = new[] { new Sprite("sound_on"), new Sprite("sound_off") };
        gm.soundButton = Picture("soundButton", gm.mainMenuPanel, gm.soundButtons[0]);
        gm.attentionBadge = Label("attentionBadge", gm.mainMenuPanel, "!", false).gameObject;
        gm.allTasksCompleted = Label("allTasksCompleted", gm.mainMenuPanel, "All tasks completed!", false).gameObject;
        gm.taskDisplay = new GameManager.TaskDisplay[3];
        for (int i = 0; i < gm.taskDisplay.Length; i++)
        {
            GameManager.TaskDisplay slot = gm.taskDisplay[i] = new GameManager.TaskDisplay();
            // A slot's row hangs under its label, shown once the tasks menu is built
            slot.taskTextLabel = Label("taskTextLabel" + i, gm.mainMenuPanel, "", false);
            // The button is a child of the label, so while the label is inactive the button, its
            // text and its coin image are all hidden.
            slot.taskButton = Obj("taskButton" + i, slot.taskTextLabel.gameObject).AddComponent<Button>();
            slot.taskButtonText = Label("taskButtonText" + i, slot.taskButton.gameObject);
            slot.taskCoinImage = Picture("taskCoinImage" + i, slot.taskButton.gameObject, new Sprite("coin"), false).gameObject;
        }
        // Each tuple holds a task's text, its goal count and its coin reward. For example, the
        // second "games" task completes at 25 and pays 150.
        gm.taskList = new[]
        {
            Tree("games", ("Start 5 games", 5, 50), ("Start 25 games", 25, 150), ("Start 100 games", 100, 400)),
            Tree("score100", ("Reach a score of 100", 1, 300), ("Reach 100 points 3 times", 3, 600)),
            Tree("score25", ("Reach a score of 25", 1, 100), ("Reach 25 points 5 times", 5, 250), ("Reach 25 points 10 times", 10, 500)),
            Tree("perfect", ("Make 10 perfect drops", 10, 100), ("Make 50 perfect drops", 50, 300), ("Make 200 perfect drops", 200, 800)),
            Tree("timepower", ("Buy a slow-time power-up", 1, 200), ("Buy 5 slow-time power-ups", 5, 800)),
            Tree("speedpower", ("Buy a slow-speed power-up", 1, 150), ("Buy 5 slow-speed power-ups", 5, 600)),
        };

        // In-game menu
        gm.inGameMenu = Obj("inGameMenu", null, false);
        gm.scoreText = Label("scoreText", gm.inGameMenu, "0");
        gm.comboText = Label("comboText", gm.inGameMenu);
        gm.comboText.gameObject.AddComponent<Animation>();
        gm.pupTimeObj = PowerUp("pupTimeObj", gm.inGameMenu);
        // Finds the PriceText child that PowerUp creates by that exact name. Renaming it in
        // PowerUp would leave this lookup empty.
        gm.pupTimePriceLabel = gm.pupTimeObj.transform.Find("PriceText").gameObject;
        gm.pupTimeTimerLabel = Label("pupTimeTimerLabel", gm.pupTimeObj, "", false).gameObject;
        gm.pupSpeedObj = PowerUp("pupSpeedObj", gm.inGameMenu);

        // Game-over menu
        gm.gameOverMenu = Obj("gameOverMenu", null, false);
        gm.gameOverScoreText = Label("gameOverScoreText", gm.gameOverMenu);
        gm.gameOverBestText = Label("gameOverBestText", gm.gameOverMenu);
        gm.newRecordBadge = Label("newRecordBadge", gm.gameOverMenu, "NEW RECORD!", false).gameObject;
        gm.rewardVideoButton = Label("rewardVideoButton", gm.gameOverMenu, "Watch a video for coins", false).gameObject;
        // This panel sits at the root rather than under gameOverMenu, so it shows or hides
        // independently of that menu.
        gm.videoRewardPanel = Obj("videoRewardPanel", null, false);
        gm.videoRewardText = Label("videoRewardText", gm.videoRewardPanel);
    }

    static GameObject Obj(string name, GameObject parent = null, bool active = true)
    {
        GameObject go = new GameObject(name);
        // A null parent makes a root object. The Transform parent setter also adds the object to
        // the parent's children list, which Find, cloning and destroying rely on.
        go.transform.parent = parent?.transform;
        go.SetActive(active);
        return go;
    }

    static Text Label(string name, GameObject parent, string text = "", bool active = true)
    {
        Text label = Obj(name, parent, active).AddComponent<Text>();
        label.text = text;
        return label;
    }

    static Image Picture(string name, GameObject parent, Sprite sprite, bool active = true)
    {
        Image image = Obj(name, parent, active).AddComponent<Image>();
        image.sprite = sprite;
        return image;
    }

    static GameObject PowerUp(string name, GameObject parent)
    {
        GameObject button = Obj(name, parent);
        button.AddComponent<Button>();
        Label("PriceText", button);
        return button;
    }

    static GameManager.TaskList Tree(string name, params (string displayName, int goal, int reward)[] tasks)
    {
        return new GameManager.TaskList
        {
            taskName = name,
            tasks = tasks.Select(t => new GameManager.TaskList.Task { displayName = t.displayName, goalValue = t.goal, rewardAmount = t.reward }).ToArray(),
        };
    }
}
