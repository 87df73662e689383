/*
 * Runs one round of a vase-stacking game and its menus. Start restores coins, sound, the
 * demolition setting and task state from PlayerPrefsEncrypted, then spawns the first vase. Each
 * frame, Update swings the spawn outline sideways, follows the top vase with the camera, thins the
 * skybox atmosphere and ends the round when the top vase falls too far below its spawn height.
 * Taps go through PlaceVaseCall, which spawns a new vase only after the previous one reports a
 * collision. Combos, score and shop purchases change coins and task progress. Task trees are saved
 * per task, and the three shown trees are kept as a comma-separated list of tree ids under
 * Current_Tasks.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class GameManager : MonoBehaviour
{
    [Header("Game Objects")]
    public GameObject vase;
    public GameObject vaseOutline;
    public GameObject lastVase;
    public GameObject pupTimePriceLabel;
    public GameObject pupTimeTimerLabel;
    public GameObject backgroundObjects;
    public ParticleSystem cloudsObject;
    public GameObject pupTimeObj;
    public GameObject pupSpeedObj;

    [Header("UI Elements")]
    public Image destrButton;
    public Sprite[] destrButtons;
    public Image soundButton;
    public Sprite[] soundButtons;
    public Text coinsText;
    public Text comboText;
    public Text scoreText;
    public Text gameOverScoreText;
    public Text bestText;
    public Text gameOverBestText;
    public Text videoRewardText;
    public Button playButton;
    public GameObject rewardVideoButton;
    public GameObject videoRewardPanel;
    public GameObject newRecordBadge;
    public GameObject inGameMenu;
    public GameObject gameOverMenu;
    public GameObject mainMenuPanel;
    public GameObject allTasksCompleted;
    public GameObject attentionBadge;
    public GameObject tutorialPanel;
    public GameObject timePowerUpHazePanel;

    [Header("PowerUps Values")]
    public int timePowerPrice = 1500;
    /// <summary>
    /// Starting coin cost of the outline-slowing powerup; SlowSpeedPowp raises it by a fifth per
    /// purchase.
    /// </summary>
    public int speedPowerPrice = 1000;
    /// <summary>
    /// Combined with timePowerTimeScale into calcTimerPowerDur in Start; the slow-time effect lasts
    /// this many real seconds.
    /// </summary>
    public float timePowerDuration = 5f;
    /// <summary>
    /// Time.timeScale while slow-time is active; the label timer divides by it, so it must be above
    /// zero.
    /// </summary>
    public float timePowerTimeScale = 0.5f;
    /// <summary>
    /// Horizontal outline speed in units per second; each vase adds 0.05 and the speed powerup
    /// halves it.
    /// </summary>
    public float outlineSpeed = 5f;
    /// <summary>
    /// The outline swings on x between minus and plus this value.
    /// </summary>
    public float outlineAmplitude = 1f;
    public float gameOverFov = 80f;
    public float gameOverVaseOffset = 3f;
    /// <summary>
    /// Height of the outline above the camera target, and also how far the top vase may fall below
    /// its spawn height before the round ends.
    /// </summary>
    public float vaseSpawnYOffset = 2.5f;
    /// <summary>
    /// The camera target sits this far above the top vase.
    /// </summary>
    public float cameraYOffset = 2f;
    public int vaseDisableAfter = 10;

    /// <summary>
    /// UI for one task slot; taskDisplay is indexed by slot, so it needs an entry for every id in
    /// Current_Tasks.
    /// </summary>
    [System.Serializable]
    public class TaskDisplay
    {
        public Text taskTextLabel;
        public Button taskButton;
        public Text taskButtonText;
        public GameObject taskCoinImage;
    }
    public TaskDisplay[] taskDisplay;

    // Lists Data
    [System.Serializable]
    public class TaskList
    {
        /// <summary>
        /// A tree of tasks taken in array order; its index in taskList is the tree id stored in
        /// Current_Tasks and passed to AddTaskProgress.
        /// </summary>
        public string taskName;
        /// <summary>
        /// Set when the last task of the tree is claimed; completed trees are left out of
        /// ReturnAwailableTrees.
        /// </summary>
        public bool treeCompleted;
        /// <summary>
        /// active marks the task currently shown for its tree, completed means progress reached
        /// goalValue, claimed means its reward was paid.
        /// </summary>
        [System.Serializable]
        public class Task
        {
            public string displayName;
            public int goalValue;
            public int progress;
            public bool completed;
            public int rewardAmount;
            public bool claimed;
            public bool active;
        }
        public Task[] tasks;
    }
    public TaskList[] taskList; // Tasks Data List

    // Local Vars
    public bool noVaseDemolition;

    //Aud
    public AudioClip comboSound;
    AudioSource aus;

    // Game Vars
    private int curScore;
    /// <summary>
    /// Count of consecutive perfect placements; ComboReset sets it back to zero.
    /// </summary>
    private int perfectCombo;
    /// <summary>
    /// Vases spawned this round, counting the one placed by Start; each new vase also gets this
    /// count as its id.
    /// </summary>
    public int vasesSpawned;
    public bool gameOver;
    /// <summary>
    /// Camera target height, also the base for the outline height and for lastVaseSpawnY.
    /// </summary>
    private float newCamYPos = 2.5f;
    /// <summary>
    /// Spawn height of the latest vase, used by the fall check in Update; the first vase leaves it
    /// at 1.
    /// </summary>
    private float lastVaseSpawnY = 1f; 
    public float gameOverCamY = 15f;
    private bool gameStarted;
    /// <summary>
    /// Position of the spawn outline and of the next vase; it starts at the first vase's spawn
    /// point.
    /// </summary>
    private Vector3 vaseOutPos = new Vector3(0f, 3.1f, 0f);
    /// <summary>
    /// Time scale saved by PauseGame, so unpausing during slow-time returns to the slowed rate.
    /// </summary>
    private float lastTimeScale = 1f;
    private bool movingRight;

    // Shop Vars
    private float atmThic = 2.75f;
    private int curCoins;
    private bool timePupActive;
    private float timePupTimer;
    /// <summary>
    /// Slow-time length in scaled seconds, set in Start.
    /// </summary>
    private float calcTimerPowerDur;
    private bool soundEnabled;

    private void Start()
    {
        // Hidden first; LoadTasks or SaveTasks turns it back on if any active task is completed
        // but unclaimed.
        attentionBadge.SetActive(false);

        // Check if task prefs are empty
        if (PlayerPrefsEncrypted.GetDecryptedValue("Current_Tasks").Length <= 0)
        {
            // Nothing is stored under Current_Tasks yet, so three trees are picked and fresh task
            // state is saved.
            CreateRandomTasks();
        }
        else
        {
            // Reads each task's flags and progress back from its own key.
            LoadTasks();
        }

        curCoins = PlayerPrefsEncrypted.GetDecryptedInt("Total_Coins");
        string noVase = PlayerPrefsEncrypted.GetDecryptedValue("Destr_set");
        // 0 means sound on and any other value means off, matching what EnableSound stores.
        int soundSetting = PlayerPrefsEncrypted.GetDecryptedInt("Sound_setting");

        // Set sound
        if(soundSetting == 0)
        {
            soundEnabled = true;
            soundButton.sprite = soundButtons[0];
            // AudioListener.volume is global, so this mutes or unmutes every audio source.
            AudioListener.volume = 1f;
        }
        else
        {
            soundEnabled = false;
            soundButton.sprite = soundButtons[1];
            AudioListener.volume = 0f;
        }

        // Set destr
        if (noVase == "True")
        {
            // Destr_set holds bool.ToString output, so only the exact text True turns this on.
            noVaseDemolition = true;
            destrButton.sprite = destrButtons[1];
        }
        else
        {
            noVaseDemolition = false;
            destrButton.sprite = destrButtons[0];
        }

        coinsText.text = curCoins.ToString(); // Get coins

        // Show ad banner with delay
        Invoke("ShowAdBanner", 0.25f);

        // Init shop labels
        pupTimeObj.transform.Find("PriceText").GetComponent<Text>().text = timePowerPrice.ToString();
        pupSpeedObj.transform.Find("PriceText").GetComponent<Text>().text = speedPowerPrice.ToString();

        // Calc powerup vars
        calcTimerPowerDur = timePowerDuration * timePowerTimeScale;

        // In game stuff
        curScore = vasesSpawned;
        aus = GetComponent<AudioSource>();
        // The skybox material is reset to the starting thickness and atmThic is read back from it,
        // so each scene load begins with the same sky.
        RenderSettings.skybox.SetFloat("_AtmosphereThickness", 2.75f);
        atmThic = RenderSettings.skybox.GetFloat("_AtmosphereThickness");
        // Best score
        bestText.text = "Best: " + PlayerPrefsEncrypted.GetDecryptedInt("Best_score");

        // Spawns vase 1 before the game starts. It takes the first-vase branch of PlaceVase, so
        // lastVaseSpawnY stays 1, and with the default offset the round ends if this vase reaches
        // y -1.5 or lower.
        PlaceVase(); // First vase
    }

    /// <summary>
    /// Runs 0.25 s after Start and also enables the play button, so StartGame can't be pressed
    /// before then.
    /// </summary>
    private void ShowAdBanner() // Show baner
    {
        playButton.interactable = true;
        AdmobAds.ShowBannerAd();
    }

    /// <summary>
    /// Camera position eased toward once the round is over.
    /// </summary>
    private Vector3 camPosGameOver = new Vector3(0, 7, -15);

    private void Update()
    {
        // Get vars
        Vector3 camPos = Camera.main.transform.position;
        Quaternion camRot = Camera.main.transform.rotation;
        float atmThicLerp = RenderSettings.skybox.GetFloat("_AtmosphereThickness");

        // Lerp athmosphere
        atmThicLerp = Mathf.Lerp(atmThicLerp, atmThic, 0.25f);
        // Moves a quarter of the remaining gap each frame and never goes below 0.3. From 2.75 at
        // 0.05 per vase, the target reaches 0.3 after 49 vases.
        if (atmThicLerp <= 0.3f)
        {
            atmThicLerp = 0.3f;
        }
        RenderSettings.skybox.SetFloat("_AtmosphereThickness", atmThicLerp);

        if(gameStarted)
        {
            if(gameOver)
            {
                // Game over stuff
                Camera.main.fieldOfView = Mathf.Lerp(Camera.main.fieldOfView, gameOverFov, 0.01f);
                camRot.x = Mathf.Lerp(camRot.x, 0.25f, 0.1f);
                // These eases use fixed per-frame factors, so how fast they move depends on frame
                // rate.
                camPos = Vector3.Lerp(camPos, camPosGameOver, 0.01f);
                Camera.main.transform.position = camPos;
                Camera.main.transform.rotation = camRot;
            }
            else
            {
                Vector3 outlinePos = vaseOutPos;

                // Get pos
                if(vasesSpawned != 0)
                {
                    // The tracked point is the top vase's vase_0_def child, not the vase root.
                    outlinePos = lastVase.transform.Find("vase_0_def").transform.position;
                    newCamYPos = outlinePos.y + cameraYOffset;
                }
                else
                {
                    // Before any vase exists the camera aims at the outline height.
                    newCamYPos = outlinePos.y;
                }

                // Ends the round once the top vase is vaseSpawnYOffset or more below its spawn
                // height. For example, a vase spawned at 10.5 with offset 2.5 ends it at y 8 or
                // lower.
                if(outlinePos.y <= lastVaseSpawnY - vaseSpawnYOffset)
                {
                    GameOver(); // Game over ?
                }
                // The camera closes 3% of the gap per frame; x and z keep their current values.
                camPos.y = Mathf.Lerp(camPos.y, newCamYPos, 0.03f);
                Camera.main.transform.position = camPos;

                if(vasesSpawned != 0)
                {
                    // The outline rides vaseSpawnYOffset above the camera target, so it climbs
                    // with the stack.
                    vaseOutPos.y = newCamYPos + vaseSpawnYOffset;
                }

                // Disable background objects
                if (vasesSpawned >= 25)
                {
                    // From 25 vases on the ground scenery is switched off; GameOver turns it back
                    // on.
                    backgroundObjects.SetActive(false);
                }

                // Hide clouds
                if(vasesSpawned >= 85)
                {
                    // At 85 vases the cloud particles stop.
                    cloudsObject.Stop();
                }

                // Horizontal move
                if (vaseOutPos.x >= outlineAmplitude)
                    movingRight = false;

                // Direction flips at either edge. At speed 5 and amplitude 1 the outline crosses
                // the 2-unit span in 0.4 s.
                if (vaseOutPos.x <= -outlineAmplitude)
                    movingRight = true;

                if (movingRight)
                {
                    // Time.deltaTime is scaled, so slow-time also slows the outline.
                    vaseOutPos.x += Time.deltaTime * outlineSpeed;
                }
                else
                {
                    vaseOutPos.x -= Time.deltaTime * outlineSpeed;
                }

                vaseOutline.transform.position = vaseOutPos; // Outline pos

                // Slow outline speed powerup controll
                if(outlineSpeed < 3f)
                {
                    // The speed powerup halves the speed, and below 3 its button is locked here.
                    // PlaceVase unlocks it once vases push the speed back to 3.
                    pupSpeedObj.GetComponent<Button>().interactable = false;
                }

                // Update time pow label
                if(timePupActive)
                {
                    // Update timer
                    timePupTimer -= Time.deltaTime / timePowerTimeScale;
                    // timePupTimer counts real seconds, because dividing the scaled deltaTime by
                    // the scale undoes the slowdown. It is shown as mm:ss, so 4.3 s left reads
                    // 00:04.
                    pupTimeTimerLabel.GetComponent<Text>().text = Mathf.Floor(timePupTimer / 60).ToString("00") + ":" + Mathf.Floor(timePupTimer % 60).ToString("00");
                }
            }
        }
    }

    /// <summary>
    /// Starts game
    /// </summary>
    public void StartGame()
    {
        // Only the first call acts: it adds a step to task tree 0, shows the in-game UI and hides
        // the main menu 1.2 s later.
        if(!gameStarted) // Start game
        {
            AddTaskProgress(0);
            AdmobAds.HideBannerAd();
            inGameMenu.SetActive(true);
            vaseOutline.SetActive(true);
            gameStarted = true;
            Invoke("HideMainMenu", 1.2f);
        }
    }

    /// <summary>
    /// Restarts game
    /// </summary>
    public void Restart()
    {
        // Time.timeScale survives scene loads, so it is reset before this scene reloads and Start
        // runs again with fresh state.
        Time.timeScale = 1f;
        AdmobAds.ShowInterstitialAd();
        SceneManager.LoadScene(SceneManager.GetActiveScene().buildIndex); 
    }

    /// <summary>
    /// Game Over
    /// </summary>
    public void GameOver()
    {
        // Cancels any slow-time and restores the scenery on every call; the rest runs only on the
        // first call.
        Time.timeScale = 1f;
        backgroundObjects.SetActive(true);
        if (!gameOver)
        {
            // Disable time pow haze
            timePowerUpHazePanel.SetActive(false);

            AdmobAds.ShowBannerAd();
            // Restores the sky target, so Update eases the atmosphere back to its start value.
            atmThic = 2.75f;
            inGameMenu.SetActive(false);

            // The rewarded-video button is offered only if an ad is ready at this moment.
            if (AdmobAds.IsRewardedLoaded())
            {
                rewardVideoButton.SetActive(true);
            }

            Debug.Log("Game Over");

            int loadScore = PlayerPrefsEncrypted.GetDecryptedInt("Best_score");
            // Strictly greater, so tying the best score shows no record badge.
            if (curScore > loadScore) // New record
            {
                // Send ach
                FirebaseLogEvents.NewScore(curScore);

                newRecordBadge.SetActive(true);
                PlayerPrefsEncrypted.SetEncryptedValue("Best_score", curScore.ToString());
                gameOverScoreText.text = curScore.ToString();
                gameOverBestText.text = "Best: " + curScore.ToString();
            }
            else
            {
                gameOverScoreText.text = curScore.ToString();
                gameOverBestText.text = "Best: " + loadScore.ToString();
            }
            // The outline is destroyed, not hidden; the game-over branch of Update does not touch
            // it.
            Destroy(vaseOutline);
            gameOverMenu.SetActive(true);
            // Once this is set, Update runs the game-over camera path from the next frame.
            gameOver = true;
        }
    }

    /// <summary>
    /// Pauses the game
    /// </summary>
    /// <param name="pause">Should pause game</param>
    public void PauseGame(bool pause)
    {
        if (pause)
        {
            // Saving the current scale lets unpausing restore a slowed rate instead of always 1.
            lastTimeScale = Time.timeScale;
            Time.timeScale = 0f;
        }
        else
        {
            Time.timeScale = lastTimeScale;
        }
    }

    /// <summary>
    /// Increase combo and count
    /// </summary>
    public void ComboAdd()
    {
        // The first perfect gives 10 coins, and later ones give 10 + (combo - 1) capped at 20. For
        // example, combo 2 gives 11, combo 5 gives 14, and combo 11 or more gives 20. Each call
        // also adds a step to task tree 3.
        perfectCombo++;
        AddTaskProgress(3);
        if (perfectCombo == 1)
        {
            aus.pitch = 0.8f;
            comboText.text = "PERFECT!";
            // Stopping before playing restarts the popup animation even while it is still running.
            comboText.gameObject.GetComponent<Animation>().Stop();
            comboText.gameObject.GetComponent<Animation>().Play();
            curCoins += 10;
        }
        if (perfectCombo >= 2)
        {
            comboText.text = "COMBO x" + perfectCombo.ToString() + "!";
            comboText.gameObject.GetComponent<Animation>().Stop();
            comboText.gameObject.GetComponent<Animation>().Play();

            // Calc coins for combo
            if (10 + (perfectCombo - 1) <= 20)
            {
                curCoins += 10 + (perfectCombo - 1);
            }
            else
            {
                curCoins += 20;
            }
                
        }

        // Pitch rises 0.05 per combo from 0.8. It is last raised at combo 25 (2.05) and stays
        // there until a combo starts again at 1.
        if (aus.pitch <= 2f)
        {
            aus.pitch = 0.8f + (perfectCombo * 0.05f);
        }

        aus.PlayOneShot(comboSound);

        // Coins are saved on every combo, not only at round end.
        PlayerPrefsEncrypted.SetEncryptedValue("Total_Coins", curCoins.ToString());
        coinsText.text = curCoins.ToString();
    }

    /// <summary>
    /// Reset combo
    /// </summary>
    public void ComboReset()
    {
        perfectCombo = 0;
    }

    /// <summary>
    /// Add 1 to score
    /// </summary>
    public void AddScore()
    {
        // Score stops counting after game over.
        if (!gameOver)
        {
            curScore += 1;

            // Each threshold adds one step to its tree once per round: tree 2 at 25 points and
            // tree 1 at 100.
            if (curScore == 25) // 2nd Task
            {
                AddTaskProgress(2);
            }
            if (curScore == 100) // 1st Task
            {
                AddTaskProgress(1);
            }

            scoreText.text = curScore.ToString();
        }
    }

    /// <summary>
    /// Load up tasks data
    /// </summary>
    public void LoadTasksMenu()
    {
        // Reloads every task's state before rebuilding the menu from the saved slot list.
        string curTasks = PlayerPrefsEncrypted.GetDecryptedValue("Current_Tasks");
        LoadTasks();
        BuildTasksMenu(curTasks);
    }

    /// <summary>
    /// Convert string to boolean
    /// </summary>
    /// <param name="input">Input string</param>
    /// <returns>Returns boolen</returns>
    private bool StringToBool(string input)
    {
        // Ignores case and surrounding spaces, so True from bool.ToString and true from SaveTasks'
        // tree flags both parse; anything else, including an empty string, gives false.
        if (input.Trim().ToLower() == "true")
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Old vases double smash mode
    /// </summary>
    public void DestructionControll()
    {
        // Sprite index 1 goes with noVaseDemolition true and index 0 with false, as in Start.
        noVaseDemolition = !noVaseDemolition;

        if(noVaseDemolition)
        {
            destrButton.sprite = destrButtons[1];
        }
        else
        {
            destrButton.sprite = destrButtons[0];
        }

        Debug.Log(noVaseDemolition);
        // Saved as True or False text, which Start compares against True.
        PlayerPrefsEncrypted.SetEncryptedValue("Destr_set", noVaseDemolition.ToString());
    }

    /// <summary>
    /// Toggle game sounds
    /// </summary>
    public void EnableSound()
    {
        soundEnabled = !soundEnabled;
        // Stores 0 for on and 1 for off, the values Start reads.
        int soundSetting = 0;
        if (soundEnabled)
        {
            soundButton.sprite = soundButtons[0];
            soundSetting = 0;
            AudioListener.volume = 1f;
        }
        else
        {
            soundButton.sprite = soundButtons[1];
            soundSetting = 1;
            AudioListener.volume = 0f;
        }
        PlayerPrefsEncrypted.SetEncryptedValue("Sound_setting", soundSetting.ToString());
    }

    /// <summary>
    /// Hides Main Menu (After 1.2sec)
    /// </summary>
    private void HideMainMenu()
    {
        mainMenuPanel.SetActive(false);
    }

    /// <summary>
    /// Checks for vase and Places if can be placed
    /// </summary>
    public void PlaceVaseCall()
    {
        // A new vase needs the previous one to have collided, the game to be running and the round
        // not over. The tutorial panel hides on every tap, even one that places nothing.
        if (CanPlace() && gameStarted && !gameOver)
        {
            PlaceVase();
        }
        tutorialPanel.SetActive(false);
    }

    /// <summary>
    /// Check if can place vase
    /// </summary>
    /// <returns>Returns boolean place or not</returns>
    public bool CanPlace()
    {
        // Each new vase waits until the VaseBreaker on the latest vase reports a collision.
        if(lastVase != null)
        {
            // Check if last vase has collided
            if (lastVase.transform.Find("vase_0_def").GetComponent<VaseBreaker>().collided)
            {
                return true;
            }
        }
        // if not spawned
        if(vasesSpawned == 0)
        {
            // With nothing spawned yet, any tap may place.
            return true;
        }
        return false;
    }

    /// <summary>
    /// Spawn vase
    /// </summary>
    private void PlaceVase()
    {
        // Get position and vase
        if (vasesSpawned == 0)
        {
            lastVase = Instantiate(vase, vaseOutPos, Quaternion.identity);
        }
        else
        {
            lastVase = Instantiate(vase, vaseOutPos, Quaternion.identity);
            // Records the spawn height for the fall check in Update; it equals vaseOutPos.y, since
            // Update set both from newCamYPos.
            lastVaseSpawnY = newCamYPos + vaseSpawnYOffset;
        }
        // Each vase lowers the sky target by 0.05 and raises the outline speed by 0.05. After 40
        // vases with no powerup the speed is 5 + 2 = 7.
        atmThic -= 0.05f; // Decrease atmosphere thickness
        vasesSpawned++;
        outlineSpeed += 0.05f;

        if (outlineSpeed >= 3f)
        {
            // Unlocks the speed powerup once the speed is back to 3 or more. After halving 5.2 to
            // 2.6, this takes about 8 more vases.
            pupSpeedObj.GetComponent<Button>().interactable = true;
        }

        // Vases get ids 1, 2, 3 and so on in spawn order.
        lastVase.transform.Find("vase_0_def").GetComponent<VaseBreaker>().myId = vasesSpawned;
    }

    /// <summary>
    /// Show Reward ad
    /// </summary>
    public void ShowRewardAd()
    {
        AdmobAds.ShowRewardAd();
    }

    /// <summary>
    /// Reward user for watching video
    /// </summary>
    /// <param name="am">Amount to reward with</param>
    /// <param name="tp">Item to reward with</param>
    public void RewardUserVid(int am, string tp)
    {
        Debug.Log("User rewarded with: " + am + " " + tp);
        // The integer Random.Range excludes its upper bound, so the reward is 50 to 99 coins; am
        // and tp are only logged.
        int rewardCoins = Random.Range(50, 100);
        curCoins += rewardCoins;
        PlayerPrefsEncrypted.SetEncryptedValue("Total_Coins", curCoins.ToString());
        coinsText.text = curCoins.ToString();

        videoRewardPanel.SetActive(true);
        videoRewardText.text = "+" + rewardCoins;
    }

    /// <summary>
    /// Powerup for slowing time
    /// </summary>
    public void SlowTimePowp()
    {
        if (!gameOver && gameStarted)
        {
            // Buyable only when coins cover the price; the button stays disabled until
            // EndSlowTimePowp runs.
            if (curCoins - timePowerPrice >= 0)
            {
                timePowerUpHazePanel.SetActive(true);
                FirebaseLogEvents.BuyTimePowerup();
                AddTaskProgress(4); // Add bought powerup task

                pupTimePriceLabel.SetActive(false);
                pupTimeTimerLabel.SetActive(true);
                pupTimeObj.GetComponent<Button>().interactable = false;
                curCoins -= timePowerPrice;
                PlayerPrefsEncrypted.SetEncryptedValue("Total_Coins", curCoins.ToString());
                coinsText.text = curCoins.ToString();
                // With the defaults, calcTimerPowerDur is 5 × 0.5 = 2.5. Invoke waits 2.5 scaled
                // seconds, which at scale 0.5 is 5 real seconds, and the label timer starts at 2.5
                // / 0.5 = 5.
                Time.timeScale = timePowerTimeScale;
                timePupTimer = calcTimerPowerDur / timePowerTimeScale; // / because needs to calculate
                timePupActive = true;
                Invoke("EndSlowTimePowp", calcTimerPowerDur);
            }
            else
            {
                Debug.Log("Not enough coins!");
            }
        }
    }

    /// <summary>
    /// End time slow
    /// </summary>
    private void EndSlowTimePowp()
    {
        pupTimePriceLabel.SetActive(true);
        pupTimeTimerLabel.SetActive(false);
        timePowerUpHazePanel.SetActive(false);
        pupTimeObj.GetComponent<Button>().interactable = true;
        // Restores normal time and the shop button after the Invoke delay from SlowTimePowp.
        Time.timeScale = 1f;
    }

    /// <summary>
    /// Shop slow outline speed
    /// </summary>
    public void SlowSpeedPowp()
    {
        if(!gameOver && gameStarted)
        {
            // Also needs the outline speed to be at least 3, so a second purchase waits until
            // vases speed it back up.
            if (curCoins - speedPowerPrice >= 0 && outlineSpeed >= 3f)
            {
                FirebaseLogEvents.BuySpeedPowerup();
                AddTaskProgress(5); // Add bought speedpowerup task

                curCoins -= speedPowerPrice;
                // Integer division raises 1000 to 1200, then 1440, then 1728. The new price lives
                // only in this scene object, and Start shows the inspector value again after a
                // reload.
                speedPowerPrice = speedPowerPrice + (speedPowerPrice / 5);
                pupSpeedObj.transform.Find("PriceText").GetComponent<Text>().text = speedPowerPrice.ToString();
                PlayerPrefsEncrypted.SetEncryptedValue("Total_Coins", curCoins.ToString());
                coinsText.text = curCoins.ToString();
                // Halving 6 gives 3, which keeps the button usable; any speed below 6 drops under
                // 3, and Update then locks the button.
                outlineSpeed = outlineSpeed / 2;
            }
            else
            {
                Debug.Log("Not enough coins!");
            }
        }
    }

    /// <summary>
    /// Shares score
    /// </summary>
    public void ShareScore()
    {
        FirebaseLogEvents.PressShareButton();
        ShareScript.ShareText(curScore);
    }

    /// <summary>
    /// Shows achievements menu
    /// </summary>
    public void ShowAchMenu()
    {
        PlayServicesScript.ShowAchievementsUI();
    }

    /// <summary>
    /// Shows leadeboard menu
    /// </summary>
    public void ShowLeadMenu()
    {
        PlayServicesScript.ShowLeaderboardUI();
    }

    /// <summary>
    /// Signs in to Google Play services
    /// </summary>
    public void GpSignIn()
    {
        PlayServicesScript.SignIn();
    }

    /// <summary>
    /// Add progress to task
    /// </summary>
    /// <param name="taskId">Task id in task trees</param>
    private void AddTaskProgress(int taskId)
    {
        // Advances only the first task in the tree that is active, unfinished and unclaimed, by
        // one step. On reaching goalValue the task is clamped to the goal and marked completed.
        // Nothing is saved if no task qualifies.
        for(int i = 0; i < taskList[taskId].tasks.Length; i++)
        {
            if(taskList[taskId].tasks[i].active && !taskList[taskId].tasks[i].completed && !taskList[taskId].tasks[i].claimed && taskList[taskId].tasks[i].progress < taskList[taskId].tasks[i].goalValue)
            {
                taskList[taskId].tasks[i].progress += 1;
                if(taskList[taskId].tasks[i].progress >= taskList[taskId].tasks[i].goalValue)
                {
                    Debug.Log("Task: " + taskList[taskId].tasks[i].displayName + " Completed!");
                    // Logs the tree name and the task's index within its tree.
                    FirebaseLogEvents.CompleteTask(taskList[taskId].taskName, i);
                    taskList[taskId].tasks[i].progress = taskList[taskId].tasks[i].goalValue;
                    taskList[taskId].tasks[i].completed = true;
                }
                SaveTasks();
                break;
            }
        }
    }

    /// <summary>
    /// Generates random tasks
    /// </summary>
    private void CreateRandomTasks()
    {
        allTasksCompleted.SetActive(false);
        string tasks = string.Empty;
        // Builds a list such as 4,0,2 of three different tree ids and activates the first task of
        // each; UniqueRandomTaskId can find three different ids only if taskList has at least
        // three trees.
        for (int i = 0; i < 3; i++)
        {
            int taskId = UniqueRandomTaskId(taskList.Length, tasks);
            tasks += taskId.ToString() + ",";
            SetActiveTask(taskId, 0);
        }
        tasks = tasks.TrimEnd(',');
        PlayerPrefsEncrypted.SetEncryptedValue("Current_Tasks", tasks);

        // Writes every task's key, which LoadTasks reads on the next launch.
        SaveTasks();
        BuildTasksMenu(tasks);
    }

    /// <summary>
    /// Sets task to active
    /// </summary>
    /// <param name="treeId">Main Tree id</param>
    /// <param name="taskId">Taks id in branch</param>
    private void SetActiveTask(int treeId, int taskId)
    {
        taskList[treeId].tasks[taskId].active = true;
    }

    /// <summary>
    /// Returns randomized id
    /// </summary>
    /// <param name="max">Max id</param>
    /// <param name="tasks">Current tasks string</param>
    /// <returns>Returns unique id</returns>
    public int UniqueRandomTaskId(int max, string tasks)
    {
        // The integer Random.Range returns 0 to max - 1, and the draw repeats until the id is not
        // already listed.
        int taskId = Random.Range(0, max);
        // Matches the whole id between commas, so "1" is not found inside "11,".
        while (("," + tasks).Contains("," + taskId + ","))
        {
            taskId = Random.Range(0, max);
        }
        return taskId;
    }

    /// <summary>
    /// Creates task menu
    /// </summary>
    /// <param name="curTasks">Creates current task in UI menu</param>
    private void BuildTasksMenu(string curTasks)
    {
        // Slot i of the list drives taskDisplay[i]. A full slot or a completed tree hides the
        // label. Otherwise the tree's first active task is shown: completed but unclaimed gives an
        // enabled claim button with its reward, and any other state gives a disabled button with
        // progress such as 3/10.
        string[] createdTasks = curTasks.Split(',');
        int total = 0;   
        for (int i = 0; i < createdTasks.Length; i++)
        {
            if(createdTasks[i] == "full")
            {
                total++;
                taskDisplay[i].taskTextLabel.gameObject.SetActive(false);
            }
            else
            {
                int taskId = int.Parse(createdTasks[i]);
                if (taskList[taskId].treeCompleted)
                {
                    taskDisplay[i].taskTextLabel.gameObject.SetActive(false);
                }
                else
                {
                    for (int k = 0; k < taskList[taskId].tasks.Length; k++)
                    {
                        // A tree with no active task leaves this slot's display as it was.
                        if (taskList[taskId].tasks[k].active)
                        {
                            if (taskList[taskId].tasks[k].completed && !taskList[taskId].tasks[k].claimed)
                            {
                                taskDisplay[i].taskTextLabel.gameObject.SetActive(true);
                                taskDisplay[i].taskTextLabel.text = taskList[taskId].tasks[k].displayName;
                                taskDisplay[i].taskButton.interactable = true;
                                taskDisplay[i].taskButtonText.text = taskList[taskId].tasks[k].rewardAmount.ToString();
                                taskDisplay[i].taskCoinImage.SetActive(true);
                            }
                            else
                            {
                                taskDisplay[i].taskTextLabel.gameObject.SetActive(true);
                                taskDisplay[i].taskTextLabel.text = taskList[taskId].tasks[k].displayName;
                                taskDisplay[i].taskButton.interactable = false;
                                taskDisplay[i].taskButtonText.text = taskList[taskId].tasks[k].progress.ToString() + "/" + taskList[taskId].tasks[k].goalValue.ToString();
                                taskDisplay[i].taskCoinImage.SetActive(false);
                            }
                            break;
                        }
                    }
                }
            }
        }
        // Only full slots are counted, so the all-done panel appears when all three slots are
        // full.
        if(total >= 3)
        {
            allTasksCompleted.SetActive(true);
        }
    }

    /// <summary>
    /// Claim buttons function
    /// </summary>
    /// <param name="id">Id of button pressed</param>
    public void ClaimTask(int id)
    {
        string curTasks = PlayerPrefsEncrypted.GetDecryptedValue("Current_Tasks");
        string[] createdTasks = curTasks.Split(',');

        // Maps the pressed slot to its tree id through the saved list.
        int taskId = int.Parse(createdTasks[id]);

        for (int i = 0; i < taskList[taskId].tasks.Length; i++)
        {
            // Pays each active, unclaimed task at or past its goal and deactivates it, so
            // AddNewRandomTask looks for the next untouched task.
            if (taskList[taskId].tasks[i].active && !taskList[taskId].tasks[i].claimed && taskList[taskId].tasks[i].progress >= taskList[taskId].tasks[i].goalValue)
            {
                taskList[taskId].tasks[i].progress = taskList[taskId].tasks[i].goalValue;
                taskList[taskId].tasks[i].claimed = true;
                taskList[taskId].tasks[i].active = false;
                taskList[taskId].tasks[i].completed = true;
                Debug.Log("Claiming task: " + taskList[taskId].tasks[i].displayName);
                FirebaseLogEvents.ClaimTask(taskList[taskId].taskName, i);
                attentionBadge.SetActive(false);
                // Claiming the last task in the tree's array closes the tree, removing it from
                // future picks.
                if (i >= taskList[taskId].tasks.Length - 1)
                {
                    taskList[taskId].treeCompleted = true;
                }
                RewardUserForTask(taskList[taskId].tasks[i].rewardAmount);
            }
        }
        // The slot is refilled before saving, and the menu is rebuilt from the newly stored list.
        AddNewRandomTask(createdTasks, id); // Add new random task
        SaveTasks();

        BuildTasksMenu(PlayerPrefsEncrypted.GetDecryptedValue("Current_Tasks")); // Rebuild menu
    }

    /// <summary>
    /// Skips task
    /// </summary>
    /// <param name="id">Id of button pressed</param>
    public void SkipTask(int id)
    {
        string curTasks = PlayerPrefsEncrypted.GetDecryptedValue("Current_Tasks");
        string[] createdTasks = curTasks.Split(',');

        int taskId = int.Parse(createdTasks[id]);

        // Skipping only completes the active task; the player still claims it, and gets its
        // reward, through ClaimTask.
        for (int i = 0; i < taskList[taskId].tasks.Length; i++)
        {
            if (taskList[taskId].tasks[i].active) // Make it completed and ready for claim
            {
                taskList[taskId].tasks[i].progress = taskList[taskId].tasks[i].goalValue;
                taskList[taskId].tasks[i].completed = true;
            }
        }
        SaveTasks();
        // The slot list is unchanged, so the string read at the start is reused.
        BuildTasksMenu(curTasks);
    }

    /// <summary>
    /// Add new random task when completed
    /// </summary>
    /// <param name="curTasks">Current tasks</param>
    /// <param name="slotId">Slot of the current task which needs replaced</param>
    private void AddNewRandomTask(string[] curTasks, int slotId)
    {
        // Get empty trees
        string tasksAll = ReturnAwailableTrees();
        // An empty string still splits into one empty entry, so below the empty case is found by
        // string length.
        string[] trees = tasksAll.Split(',');

        // With two or fewer unfinished trees, the slot keeps its own tree and takes that tree's
        // next untouched task. It becomes full when none is left or no tree is unfinished.
        if (trees.Length <= 2)
        {
            if (tasksAll.Length <= 0)
            {
                SetNewTaskSave(curTasks, slotId, "full");
                Debug.Log("All tasks has been completed!");
                allTasksCompleted.SetActive(true);
            }
            else
            {
                // Current tree ID
                int curTreeId = int.Parse(curTasks[slotId]); // Get value from curTasks by slotId

                // Get task in same type of group (tree)
                int availableTask = -999;
                for (int i = 0; i < taskList[curTreeId].tasks.Length; i++)
                {
                    // An untouched task is inactive, not completed, not claimed and at zero
                    // progress.
                    if (!taskList[curTreeId].tasks[i].completed && !taskList[curTreeId].tasks[i].active && !taskList[curTreeId].tasks[i].claimed && taskList[curTreeId].tasks[i].progress == 0)
                    {

                        availableTask = i;
                        break;
                    }
                }

                if (availableTask == -999)
                {
                    SetNewTaskSave(curTasks, slotId, "full");
                }
                else
                {
                    SetActiveTask(curTreeId, availableTask);
                    SetNewTaskSave(curTasks, slotId, curTreeId.ToString());
                }
            }
        }
        else
        {
            // Remove selected button from awail trees
            string updatedTasksStr = string.Empty;
            // The chosen slot becomes 999, so only the other slots' trees are removed below; the
            // slot's own tree can be picked again.
            for (int i = 0; i < curTasks.Length; i++)
            {
                if (i == slotId)
                {
                    updatedTasksStr += "999,";
                }
                else
                {
                    updatedTasksStr += curTasks[i] + ",";
                }
            }
            updatedTasksStr = updatedTasksStr.TrimEnd(',');
            string[] curUpdatedTasks = updatedTasksStr.Split(',');

            // Update available trees
            string availTasksLocal = "," + tasksAll + ",";
            // Example: unfinished trees 0,1,2,3,4,5 and slots 4,0,2 with slot 1 claimed give
            // 4,999,2, leaving 0,1,3,5 to pick from. With three or more unfinished trees and at
            // most two removed, at least one remains.
            for (int i = 0; i < curUpdatedTasks.Length; i++)
            {
                // Each id is removed together with the commas around it so "1" does not remove
                // part of "11".
                availTasksLocal = availTasksLocal.Replace("," + curUpdatedTasks[i] + ",", ",");
            }
            availTasksLocal = availTasksLocal.Trim(',');
            string[] updatedAvailTrees = availTasksLocal.Split(',');

            // Get one of the updated trees
            int treeIndex = Random.Range(0, updatedAvailTrees.Length);
            int newTreeId = int.Parse(updatedAvailTrees[treeIndex]);

            // Select tree
            int availableTask = 0;
            // availableTask stays 0 if the picked tree has no untouched task.
            for (int i = 0; i < taskList[newTreeId].tasks.Length; i++)
            {
                if (!taskList[newTreeId].tasks[i].completed && !taskList[newTreeId].tasks[i].active && !taskList[newTreeId].tasks[i].claimed && taskList[newTreeId].tasks[i].progress == 0)
                {

                    availableTask = i;
                    break;
                }
            }

            SetActiveTask(newTreeId, availableTask); // Set active task
            SetNewTaskSave(curTasks, slotId, newTreeId.ToString());
        }
    }

    /// <summary>
    /// Save new task updated
    /// </summary>
    /// <param name="curTasks">Currents tasks</param>
    /// <param name="slotId">Slot of the task to replace</param>
    /// <param name="newVal">New value to replace with</param>
    private void SetNewTaskSave(string[] curTasks, int slotId, string newVal)
    {
        // Also changes the caller's array, then stores the slots rejoined with commas, such as
        // 4,1,2.
        curTasks[slotId] = newVal;
        string tasks = string.Empty;
        for (int i = 0; i < curTasks.Length; i++)
        {
            tasks += curTasks[i] + ",";
        }
        tasks = tasks.TrimEnd(',');

        PlayerPrefsEncrypted.SetEncryptedValue("Current_Tasks", tasks);
    }

    /// <summary>
    /// Returns all awail trees
    /// </summary>
    /// <returns>Returns all trees that are awailable to replace one of the tasks with</returns>
    private string ReturnAwailableTrees()
    {
        // Returns ids of unfinished trees such as 0,3,5, or an empty string when every tree is
        // completed.
        string tasks = string.Empty;
        for (int i = 0; i < taskList.Length; i++)
        {
            if (!taskList[i].treeCompleted)
            {
                tasks += i.ToString() + ",";
            }
        }
        tasks = tasks.TrimEnd(',');
        return tasks;
    }

    /// <summary>
    /// Rewards user for completing a task
    /// </summary>
    /// <param name="rewAmount">Reward amount</param>
    private void RewardUserForTask(int rewAmount)
    {
        Debug.Log("Rewarding user for task with " + rewAmount + " coins.");
        // Saved at once, like every other coin change.
        curCoins += rewAmount;
        PlayerPrefsEncrypted.SetEncryptedValue("Total_Coins", curCoins.ToString());
        coinsText.text = curCoins.ToString();
    }

    /// <summary>
    /// Saves tasks (Every var in save will be made with encrypted prefs methods)
    /// </summary>
    private void SaveTasks()
    {
        Debug.Log("SAVING TASKS DATA");
        for (int i = 0; i < taskList.Length; i++)
        {
            // Tree flags are stored in lower case under tree_ plus the lower-cased tree name.
            string treeCompleted = taskList[i].treeCompleted.ToString().ToLower();
            string treeKey = "tree_" + taskList[i].taskName.ToLower();
            PlayerPrefsEncrypted.SetEncryptedValue(treeKey, treeCompleted);
            for (int k = 0; k < taskList[i].tasks.Length; k++)
            {
                // Saave
                string taskName = taskList[i].tasks[k].displayName;
                string active = taskList[i].tasks[k].active.ToString();
                string completed = taskList[i].tasks[k].completed.ToString();
                string claimed = taskList[i].tasks[k].claimed.ToString();
                int progress = taskList[i].tasks[k].progress;
                // The key is the display name with spaces turned to underscores, lower-cased, so
                // display names must differ across all trees. The value has four fields, such as
                // True|False|False|3.
                string taskKey = "task_" + taskName.Replace(" ", "_").ToLower();
                string taskData = active + "|" + completed  + "|" + claimed + "|" + progress;

                // Shows the badge for any active, completed, unclaimed task; this method does not
                // hide it.
                if(taskList[i].tasks[k].active && !taskList[i].tasks[k].claimed && taskList[i].tasks[k].completed)
                {
                    attentionBadge.SetActive(true);
                }

                // Save task
                PlayerPrefsEncrypted.SetEncryptedValue(taskKey, taskData);
            }
        }
    }

    /// <summary>
    /// Reset all save data
    /// </summary>
    public void ResetAllData()
    {
        Debug.Log("Delete Data");
        // Clears every PlayerPrefs key, then reloads the scene through Restart, which also shows
        // an interstitial ad.
        PlayerPrefs.DeleteAll();
        Restart();
    }

    /// <summary>
    /// Loads tasks and saves progress
    /// </summary>
    private void LoadTasks()
    {
        Debug.Log("LOADING TASKS DATA");
        for (int i = 0; i < taskList.Length; i++)
        {
            string treeKey = "tree_" + taskList[i].taskName.ToLower();
            string treeCompleted = PlayerPrefsEncrypted.GetDecryptedValue(treeKey);


            // StringToBool accepts the lower-case text SaveTasks writes for tree flags.
            taskList[i].treeCompleted = StringToBool(treeCompleted);

            for (int k = 0; k < taskList[i].tasks.Length; k++)
            {
                // Load var

                string taskName = taskList[i].tasks[k].displayName.ToLower();
                string taskKey = "task_" + taskName.Replace(" ", "_").ToLower();
                string taskData = PlayerPrefsEncrypted.GetDecryptedValue(taskKey);

                // Expects the four fields SaveTasks writes, in order: active, completed, claimed
                // and progress.
                string[] loadVars = taskData.Split('|');


                taskList[i].tasks[k].active = StringToBool(loadVars[0]);
                taskList[i].tasks[k].completed = StringToBool(loadVars[1]);
                taskList[i].tasks[k].claimed = StringToBool(loadVars[2]);
                taskList[i].tasks[k].progress = int.Parse(loadVars[3]);

                // Same badge rule as in SaveTasks.
                if (taskList[i].tasks[k].active && !taskList[i].tasks[k].claimed && taskList[i].tasks[k].completed)
                {
                    attentionBadge.SetActive(true);
                }

                // Writes the same data back under the same key.
                PlayerPrefsEncrypted.SetEncryptedValue(taskKey, taskData);
            }
        }
    }
}
