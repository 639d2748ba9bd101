/*
 * Drives a debug menu tab that lets a tester inspect and overwrite the local player model. Init
 * wires the buttons and loads the test level list; ShowInternal, run each time the tab is shown,
 * rebuilds the task rows and test level toggles and copies inventory counts into the input fields.
 * OnSaveClicked reads those rows and fields back into the player model and saves it, while
 * OnPlayLevelClicked loads the board for the selected toggle through the shared _testLevelToggles
 * map. Other buttons step Time.timeScale, reset two timestamps or reload default player data.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Mitosis;
using System.Collections.Generic;
using Mitosis.DecoratorMetaGame;
using Toggle = UnityEngine.UI.Toggle;
using ToggleGroup = UnityEngine.UI.ToggleGroup;

public class GeneralDebugTab : DebugMenuTab
{
    public Button ClearPlayerDataButton;

    /// <summary>
    /// Instantiated once per zone task under ActiveTaskContainer; a DebugMenuTask must be found in
    /// its children, or the calls on taskUI right after it throw.
    /// </summary>
    public GameObject TaskPrefab;
    /// <summary>
    /// Instantiated once per test level under TestLevelContainer; its Toggle is grouped and mapped
    /// to the level, and an optional Text receives the label.
    /// </summary>
    public GameObject ActiveTogglePrefab;
    public VerticalLayoutGroup ActiveTaskContainer;
    public VerticalLayoutGroup TestLevelContainer;

    public Button PlayLevelButton;
    public Button SaveButton;

    /// <summary>
    /// These are parsed with Convert.ToUInt64 on save, so empty, negative or non-numeric text
    /// throws there before SaveData is reached.
    /// </summary>
    public InputField Crystals;
    public InputField Lives;
    public InputField Coins;
    public InputField Rainbows;
    public InputField Radials;
    public InputField Linears;
    public InputField Slingshots;
    public InputField Shuffles;
    public InputField LastZone;

    public Button IncreaseTimescale;
    public Button DecreaseTimescale;
    public TextMeshProUGUI TimescaleValue;

    public Button ResetLivesRefresh;
    public Button ResetRateUsRefresh;

    [System.Serializable]
    public class TestLevelModel
    {
        /// <summary>
        /// Key names both the level's bundle and its board key, ZoneKey a second bundle loaded with
        /// it, and Value the board name, also used for the toggle's object name and label.
        /// </summary>
        public string Key;
        public string ZoneKey;
        public string Value;
    }

    [System.Serializable]
    public class TestLevelListModel
    {
        public List<TestLevelModel> Levels;
    }

    /// <summary>
    /// Loaded in Init and iterated in ShowInternal, so Init must run before the tab is shown.
    /// </summary>
    TestLevelListModel _testLevelList;
    /// <summary>
    /// Filled in ShowInternal; OnPlayLevelClicked looks up only toggles found among the container's
    /// current children.
    /// </summary>
    Dictionary<Toggle, TestLevelModel> _testLevelToggles = new Dictionary<Toggle, TestLevelModel>();

    /// <summary>
    /// Each button is checked first because Unity objects compare false when unassigned, so the tab
    /// still runs with any of them left empty in the inspector.
    /// </summary>
    public override void Init()
    {
        _testLevelList = AssetManager.LoadJson<TestLevelListModel>("m3global", "TestLevels");
        if (SaveButton)
        {
            SaveButton.onClick.AddListener(OnSaveClicked);
        }
        if (ClearPlayerDataButton)
        {
            ClearPlayerDataButton.onClick.AddListener(OnClearClicked);
        }
        if(IncreaseTimescale)
        {
            IncreaseTimescale.onClick.AddListener(OnIncreaseButtonClicked);
        }
        if(DecreaseTimescale)
        {
            DecreaseTimescale.onClick.AddListener(OnDecreaseButtonClicked);
        }
        if(TimescaleValue)
        {
            // Shows the scale rounded to one decimal place, so float drift such as 1.3000001 after
            // three increases from 1 displays as 1.3.
            TimescaleValue.text = System.Convert.ToString(System.Math.Round(Time.timeScale,1));
        }
        if(PlayLevelButton)
        {
            PlayLevelButton.onClick.AddListener(OnPlayLevelClicked);
        }
        if(ResetLivesRefresh)
        {
            ResetLivesRefresh.onClick.AddListener(OnLivesResetClicked);
        }
        if(ResetRateUsRefresh)
        {
            ResetRateUsRefresh.onClick.AddListener(OnRateUsResetClicked);
        }
    }

    protected override void ShowInternal()
    {
        // Delete all existing list of tasks
        for (int i = 0; i < ActiveTaskContainer.gameObject.transform.childCount; ++i)
        {
            // DestroyObject defers destruction to the end of the frame, so childCount does not
            // shrink during the loop and every index stays valid.
            DestroyObject(ActiveTaskContainer.gameObject.transform.GetChild(i).gameObject);
        }

        // Without a MiderelPlayerModel the task rows stay empty and the input fields keep whatever
        // text they held before.
        var playerModel = PlayerDataManager.GetConcretePlayerModel<MiderelPlayerModel>();
        if (playerModel != null)
        {
            foreach (var zoneTask in GlobalGameDataManager.MetaTasksModel.ZoneTasks)
            {
                var taskUI = Instantiate(TaskPrefab, ActiveTaskContainer.transform).GetComponentInChildren<DebugMenuTask>();
                // The row's object name is the task key that OnSaveClicked later reads back from
                // the container's children.
                taskUI.gameObject.name = zoneTask.TaskID.Key;
                taskUI.Init(zoneTask.TaskID.Key + " - " + zoneTask.TaskName, zoneTask.SubTasks.Count);

                if (playerModel.CurrentTasks != null)
                {
                    taskUI.SetTaskActive(playerModel.CurrentTasks.Contains(zoneTask.Key));
                }
                if (playerModel.CompletedTasks != null)
                {
                    if (playerModel.CompletedTasks.ContainsKey(zoneTask.Key))
                    {
                        // CompletedTasks maps a task key to the progress count that OnSaveClicked
                        // stores from GetNumTogglesOn; a task with no entry shows zero progress.
                        taskUI.SetSubtaskProgress(playerModel.CompletedTasks[zoneTask.Key]);
                    }
                    else
                    {
                        taskUI.SetSubtaskProgress(0);
                    }
                }
            }

            // Initialize the values
            Lives.text = playerModel.TotalAmount(MiderelInventoryConstants.InventoryItemType.Lives).ToString();
            Coins.text = playerModel.TotalAmount(MiderelInventoryConstants.InventoryItemType.Coins).ToString();
            Crystals.text = playerModel.TotalAmount(MiderelInventoryConstants.InventoryItemType.Crystals).ToString();

            Rainbows.text = playerModel.TotalAmount(MiderelInventoryConstants.InventoryItemType.Rainbow_Boost).ToString();
            Radials.text = playerModel.TotalAmount(MiderelInventoryConstants.InventoryItemType.Radial_Boost).ToString();
            Linears.text = playerModel.TotalAmount(MiderelInventoryConstants.InventoryItemType.Linear_Boost).ToString();
            Slingshots.text = playerModel.TotalAmount(MiderelInventoryConstants.InventoryItemType.Slingshot_Boost).ToString();
            Shuffles.text = playerModel.TotalAmount(MiderelInventoryConstants.InventoryItemType.Shuffle_Boost).ToString();

            LastZone.text = playerModel.LastLoadedZone;
        }

        // Delete all existing test level toggles
        for (int i = 0; i < TestLevelContainer.gameObject.transform.childCount; ++i)
        {
            DestroyObject(TestLevelContainer.gameObject.transform.GetChild(i).gameObject);
        }

        // Every test level toggle joins this one group, so turning one on turns the previously
        // selected one off; the group is added only when the container lacks one.
        ToggleGroup toggleGroup = TestLevelContainer.GetComponent<ToggleGroup>();
        if (toggleGroup == null)
        {
            toggleGroup = TestLevelContainer.gameObject.AddComponent<ToggleGroup>();
        }

        // Throws if the TestLevels JSON gave no Levels list.
        foreach (var level in _testLevelList.Levels)
        {
            var levelTempObj = GameObject.Instantiate(ActiveTogglePrefab, TestLevelContainer.transform);
            levelTempObj.name = level.Value;
            Toggle toggle = levelTempObj.GetComponentInChildren<Toggle>();
            toggle.group = toggleGroup;

            Text toggleLabel = levelTempObj.GetComponentInChildren<Text>();
            if (toggleLabel != null)
            {
                // For example, a level with Value Level_5 and Key lvl5 is labelled Level_5 -
                // BundleID 'lvl5'.
                toggleLabel.text = level.Value + string.Format(" - BundleID '{0}'", level.Key);
            }
            if (toggle != null)
            {
                // All toggles start off, so OnPlayLevelClicked loads no board until one is picked.
                toggle.isOn = false;
            }
            _testLevelToggles[toggle] = level;
        }
    }

    void OnClearClicked()
    {
        PlayerDataManager.Instance.LoadFromDefaultData<MiderelPlayerModel>();
        ToggleDebugMenu();
        ToggleDebugMenu();
    }

    void OnIncreaseButtonClicked()
    {
        // Increases stop once the scale reaches 99.9, so the highest value set is just under 100;
        // for example, 99.85 goes to 99.95.
        if(Time.timeScale < 99.9f)
        {
            Time.timeScale += 0.1f;
        }
        if (TimescaleValue)
        {
            TimescaleValue.text = System.Convert.ToString(System.Math.Round(Time.timeScale,1));
        }
    }

    void OnDecreaseButtonClicked()
    {
        // Decreases happen only when the scale is above 0.1, so it stays positive: 0.15 drops to
        // 0.05 and then stays there.
        if(Time.timeScale > 0.1f)
        {
            Time.timeScale -= 0.1f;
        }
        if (TimescaleValue)
        {
            TimescaleValue.text = System.Convert.ToString(System.Math.Round(Time.timeScale,1));
        }
    }

    void OnPlayLevelClicked()
    {
        // Uses the first toggle that is on and known to the map; break stops after one board is
        // loaded.
        foreach (Transform child in TestLevelContainer.transform)
        {
            Toggle toggle = child.gameObject.GetComponentInChildren<Toggle>();

            if (toggle != null && toggle.isOn && _testLevelToggles.ContainsKey(toggle))
            {
                var level = _testLevelToggles[toggle];
                // Both bundles are loaded before board creation and LoadBoard, and both are
                // unloaded straight after LoadBoard returns.
                AssetManager.LoadBundle(level.Key);
                AssetManager.LoadBundle(level.ZoneKey);
                var boardModel = MitosisApp.Instance.gameFactory.CreateOrLoadBoardModel(level.Key, level.Value);
                GlobalGameDataManager.LoadBoard(boardModel, new List<Match3Constants.Color>(), false, 0);
                AssetManager.UnloadBundle(level.Key);
                AssetManager.UnloadBundle(level.ZoneKey);
                break;
            }
        }

        // Runs whether or not a level was selected.
        ToggleDebugMenu();
    }

    void OnLivesResetClicked()
    {
        // Sets the next life refresh to LIFE_REFRESH_MINUTES from the current UTC time.
        PlayerDataManager.GetConcretePlayerModel<MiderelPlayerModel>().LivesRefreshTimestamp = System.DateTime.UtcNow.AddMinutes(BasePlayerModel.LIFE_REFRESH_MINUTES);
    }

    void OnRateUsResetClicked()
    {
        // Sets the rate-us cooldown timestamp to the current UTC time.
        PlayerDataManager.GetConcretePlayerModel<MiderelPlayerModel>().RateUsCooldownTimestamp = System.DateTime.UtcNow;
    }

    void OnSaveClicked()
    {
        // Iterate through all active tasks and save it here
        var playerManager = PlayerDataManager.Instance;
        var playerModel = PlayerDataManager.GetConcretePlayerModel<MiderelPlayerModel>();
        // Both task collections are cleared and rebuilt entirely from the rows, so tasks without a
        // row are dropped.
        playerModel.CurrentTasks.Clear();
        playerModel.CompletedTasks.Clear();
        for (int i = 0; i < ActiveTaskContainer.gameObject.transform.childCount; ++i)
        {
            var obj = ActiveTaskContainer.gameObject.transform.GetChild(i).gameObject;
            if (obj != null)
            {
                var debugMenuTask = obj.GetComponentInChildren<DebugMenuTask>();
                if (debugMenuTask.IsTaskActive())
                {
                    playerModel.CurrentTasks.Add(obj.name);
                }
                var currentTaskProgress = debugMenuTask.GetNumTogglesOn();
                // Only rows with at least one subtask toggle on are stored, with the toggle count
                // as progress.
                if (currentTaskProgress > 0)
                {
                    playerModel.CompletedTasks.Add(obj.name, currentTaskProgress);
                }
            }
        }

        // All fields are parsed before any inventory change, so a bad value throws with the
        // inventory untouched, although the task lists above are already rebuilt in memory.
        ulong numLives = System.Convert.ToUInt64(Lives.text);
        ulong numCoins = System.Convert.ToUInt64(Coins.text);
        ulong numCrystals = System.Convert.ToUInt64(Crystals.text);
        ulong numRainbow = System.Convert.ToUInt64(Rainbows.text);
        ulong numRadial = System.Convert.ToUInt64(Radials.text);
        ulong numLinear = System.Convert.ToUInt64(Linears.text);
        ulong numSlingshot = System.Convert.ToUInt64(Slingshots.text);
        ulong numShuffle = System.Convert.ToUInt64(Shuffles.text);



        // Each pair passes the current total to DecreaseAmount and the parsed value to
        // IncreaseAmount; with 30 coins and a field of 500, they receive 30 and 500.
        playerModel.DecreaseAmount(MiderelInventoryConstants.InventoryItemType.Lives, playerModel.TotalAmount(MiderelInventoryConstants.InventoryItemType.Lives));
        playerModel.IncreaseAmount(MiderelInventoryConstants.InventoryItemType.Lives, numLives);

        playerModel.DecreaseAmount(MiderelInventoryConstants.InventoryItemType.Coins, playerModel.TotalAmount(MiderelInventoryConstants.InventoryItemType.Coins));
        playerModel.IncreaseAmount(MiderelInventoryConstants.InventoryItemType.Coins, numCoins);

        playerModel.DecreaseAmount(MiderelInventoryConstants.InventoryItemType.Crystals, playerModel.TotalAmount(MiderelInventoryConstants.InventoryItemType.Crystals));
        playerModel.IncreaseAmount(MiderelInventoryConstants.InventoryItemType.Crystals, numCrystals);

        playerModel.DecreaseAmount(MiderelInventoryConstants.InventoryItemType.Rainbow_Boost, playerModel.TotalAmount(MiderelInventoryConstants.InventoryItemType.Rainbow_Boost));
        playerModel.IncreaseAmount(MiderelInventoryConstants.InventoryItemType.Rainbow_Boost, numRainbow);

        playerModel.DecreaseAmount(MiderelInventoryConstants.InventoryItemType.Radial_Boost, playerModel.TotalAmount(MiderelInventoryConstants.InventoryItemType.Radial_Boost));
        playerModel.IncreaseAmount(MiderelInventoryConstants.InventoryItemType.Radial_Boost, numRadial);

        playerModel.DecreaseAmount(MiderelInventoryConstants.InventoryItemType.Linear_Boost, playerModel.TotalAmount(MiderelInventoryConstants.InventoryItemType.Linear_Boost));
        playerModel.IncreaseAmount(MiderelInventoryConstants.InventoryItemType.Linear_Boost, numLinear);

        playerModel.DecreaseAmount(MiderelInventoryConstants.InventoryItemType.Slingshot_Boost, playerModel.TotalAmount(MiderelInventoryConstants.InventoryItemType.Slingshot_Boost));
        playerModel.IncreaseAmount(MiderelInventoryConstants.InventoryItemType.Slingshot_Boost, numSlingshot);

        playerModel.DecreaseAmount(MiderelInventoryConstants.InventoryItemType.Shuffle_Boost, playerModel.TotalAmount(MiderelInventoryConstants.InventoryItemType.Shuffle_Boost));
        playerModel.IncreaseAmount(MiderelInventoryConstants.InventoryItemType.Shuffle_Boost, numShuffle);

        playerModel.LastLoadedZone = LastZone.text;
        // FTUE steps are cleared, and five are marked done only when some task is active or
        // completed.
        playerModel.CompletedFTUESteps.Clear();
        if (playerModel.CurrentTasks.Count > 0 || playerModel.CompletedTasks.Count > 0)
        {
            playerModel.CompletedFTUESteps.Add("SkipStory");
            playerModel.CompletedFTUESteps.Add("Tasks");
            playerModel.CompletedFTUESteps.Add("Match3Intro");
            playerModel.CompletedFTUESteps.Add("Crystals");
            playerModel.CompletedFTUESteps.Add("DailyBonus");
        }

        // break leaves only the inner loop, so when several quests contain a current task, the
        // last such quest in Quests sets CurrentActiveQuestGUID; with no match, it keeps its
        // earlier value.
        foreach (var model in GlobalGameDataManager.MetaQuestsModel.Quests)
        {
            foreach (var playerTask in playerModel.CurrentTasks)
            {
                if (model.TaskKeys.Contains(playerTask))
                {
                    playerModel.CurrentActiveQuestGUID = model.GUID;
                    break;
                }
            }
        }

        // A board GUID is filled in only when empty, taking the first playable board.
        if (playerModel.CurrentActiveBoardGUID == string.Empty)
        {
            playerModel.CurrentActiveBoardGUID = GlobalGameDataManager.M3GlobalData.GetPlayableBoards()[0];
        }

        // The pending completion and unlock lists are emptied along with the task edits.
        playerModel.PendingCompletedTaskSequences.Clear();
        playerModel.PendingCompletedTaskUI.Clear();
        playerModel.PendingUnlockTaskSequences.Clear();
        playerModel.PendingUnlockTaskUI.Clear();

        playerManager.SaveData(true);
    }
}
