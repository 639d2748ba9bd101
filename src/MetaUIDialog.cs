/*
 * Builds and runs the overlay for the meta screen. Construct creates the top and bottom button
 * panels once from prefabs and fills them with the lives, coins, crystals, play, replay, tasks,
 * settings, inbox and daily bonus widgets. It finds their text and button parts and wires clicks
 * that open dialogs, the store or a Facebook login. Each frame, Update refreshes the lives timer,
 * the lives count, coins and crystals from the player data. Showing the dialog locks all tracked
 * buttons and plays the extend animation. When that finishes, it unlocks them and may show an FTUE
 * step or a popup ad.
 */
using Mitosis.DecoratorMetaGame;
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Mitosis;
using Quavinix;
public class MetaUIDialog : OverlayUIDialog
{

    //UI references
    public GameObject SettingsPrefab;
    public GameObject InboxPrefab;
    public GameObject PlayButtonPrefab;
    public GameObject ReplayButtonPrefab;
    public GameObject TasksButtonPrefab;
    public MetaUILivesButton LivesPrefab;
    public GameObject CoinsPrefab;
    public GameObject CrystalsPrefab;
    public MetaUITopButtonsPanel TopButtonPanelPrefab;
    public GameObject BottomButtonPanelPrefab;
    public GameObject DailyBonusButtonprefab;
    public GameObject SaleButtonPrefab;

    /// <summary>
    /// Buttons whose interactable flag IsMetaInputLocked controls, filled by CreateUI and
    /// CreateCampaignPromoButtons. An entry is null when a component lookup found nothing, and the
    /// setter skips those entries.
    /// </summary>
    List<Button> MetaUIButtonsSpawned = new List<UnityEngine.UI.Button>();
    /// <summary>
    /// The setter writes !value into interactable on every non-null tracked button. Within this
    /// class it is set true in InternalShowDialog and false in OnUITransitionComplete.
    /// </summary>
    public bool IsMetaInputLocked
    {
        get { return _isMetaInputLocked; }
        private set
        {
            _isMetaInputLocked = value;
            for (int i = 0; i < MetaUIButtonsSpawned.Count; i++)
            {
                if (MetaUIButtonsSpawned[i] != null)
                    MetaUIButtonsSpawned[i].interactable = !_isMetaInputLocked;
            }
        }
    }
    /// <summary>
    /// Root instances created from the prefabs in CreateUI, parented under one of the two panels.
    /// </summary>
    private GameObject _settings;
    private GameObject _inbox;
    private GameObject _play;
    private GameObject _replay;
    private GameObject _tasks;
    private MetaUILivesButton _lives;
    private GameObject _coins;
    private GameObject _crystals;
    private MetaUITopButtonsPanel _topButtonPanel;
    private GameObject _bottomButtonPanel;

    /// <summary>
    /// Every TextMeshProUGUI under the lives widget, including inactive ones, scanned by GameObject
    /// name for the timer and count texts.
    /// </summary>
    private TextMeshProUGUI[] _livesInfo;
    private TextMeshProUGUI _livesCount;
    private TextMeshProUGUI _livesTimer;
    private TextMeshProUGUI _coinsCount;
    private TextMeshProUGUI _crystalsCount;

    /// <summary>
    /// Components looked up inside those instances. Any that stays null is skipped by the wiring
    /// and update code.
    /// </summary>
    private PlayButton _playButton;
    private Button _replayButton;
    private Button _tasksButton;
    private Button _livesButton;
    private Button _coinsButton;
    private Button _crystalsButton;
    private Button _settingsButton;
    private InboxButton _inboxButton;
    private Button _dailyBonusButton;
    private Animator _notifAnimator;

    /// <summary>
    /// Minutes added to DateTime.Now when _endTime is set in Construct and whenever Update finds it
    /// has passed, so with 5 the deadline moves forward in five-minute steps.
    /// </summary>
    private double _interval = 5;
    private DateTime _endTime;
    /// <summary>
    /// Starts true, so TransitionUI plays a request for "Extend" and runs the callback of a request
    /// for "Retract" at once.
    /// </summary>
    private bool _isRetracted = true;
    private Action _onTransitionComplete;

    /// <summary>
    /// Guards CreateUI so the widgets are instantiated and wired only on its first call.
    /// </summary>
    private bool _initialized = false;
    private PlayerDataManager _playerDataManager;
    private int _levelIndex;
    private bool _isMetaInputLocked;
    /// <summary>
    /// Rolls _endTime forward once it is reached. It then refreshes the four displays, but only
    /// while _playerDataManager passes its bool check and returns a base player model.
    /// </summary>
    public void Update()
    {
        if (_endTime.Subtract(DateTime.Now).TotalSeconds <= 0)
        {
            _endTime = DateTime.Now.AddMinutes(_interval);
        }

        if ((bool)_playerDataManager &&
            _playerDataManager.GetBasePlayerModel() != null)
        {
            UpdateLivesTimer();
            UpdateLivesCount();
            UpdateCoinsCount();
            UpdateCrystalsCount();
        }
    }

    /// <summary>
    /// Caches the player data manager before CreateUI so the updates that follow can use it.
    /// Crystals are not filled here; the next Update sets them.
    /// </summary>
    public override void Construct()
    {
        _isFullscreen = false;
        _playerDataManager = PlayerDataManager.Instance;
        CreateUI();
        UpdateCoinsCount();
        UpdateLivesTimer();
        UpdateLivesCount();
        _endTime = DateTime.Now.AddMinutes(_interval);
    }

    /// <summary>
    /// The panels are created first because every widget is parented under one of their transforms.
    /// </summary>
    private void CreateUI()
    {
        if (!_initialized)
        {
            _initialized = true;
            var bDataProvider =
                PlayerDataManager
                .GetPlayerDataProvider<IBoardDataProvider>();
            _levelIndex =
                                GlobalGameDataManager.M3GlobalData.FindBoardIndex(
                                    bDataProvider.CurrentActiveBoardGUID);
            _topButtonPanel = Instantiate(TopButtonPanelPrefab, this.transform);
            _topButtonPanel.name = "TopButtons";

            _bottomButtonPanel = Instantiate(BottomButtonPanelPrefab, this.transform);
            _bottomButtonPanel.name = "BottomButtons";

            _lives = Instantiate(LivesPrefab, _topButtonPanel.transform);

            // The daily bonus button is parented under the first VerticalLayoutGroup found in the
            // top panel's hierarchy.
            var rightV = _topButtonPanel.GetComponentInChildren<VerticalLayoutGroup>();
            _coins = Instantiate(CoinsPrefab, _topButtonPanel.transform);
            _crystals = Instantiate(CrystalsPrefab, _topButtonPanel.transform);

            _play = Instantiate(PlayButtonPrefab, _bottomButtonPanel.transform);
            _replay = Instantiate(ReplayButtonPrefab, _topButtonPanel.transform);
            _tasks = Instantiate(TasksButtonPrefab, _bottomButtonPanel.transform);
            _settings = Instantiate(SettingsPrefab, _topButtonPanel.transform);
            _dailyBonusButton = (Instantiate(DailyBonusButtonprefab, rightV.transform)).GetComponent<Button>();
            _inbox = Instantiate(InboxPrefab, _topButtonPanel.transform);

            // A text object is matched only by the exact names "Timer" and "NumLives". If no name
            // matches, that field stays null and UpdateLivesTimer or UpdateLivesCount does
            // nothing.
            _livesInfo = _lives.GetComponentsInChildren<TextMeshProUGUI>(true);
            foreach (TextMeshProUGUI tm in _livesInfo)
            {
                if (tm.gameObject.name == "Timer")
                {
                    _livesTimer = tm;
                }
                if (tm.gameObject.name == "NumLives")
                {
                    _livesCount = tm;
                }
            }
            _coinsCount = _coins.GetComponentInChildren<TextMeshProUGUI>(true);
            _crystalsCount = _crystals.GetComponentInChildren<TextMeshProUGUI>(true);

            _playButton = _play.GetComponent<PlayButton>();
            _replayButton = _replay.GetComponentInChildren<Button>(true);
            _tasksButton = _tasks.GetComponent<Button>();
            // The task notification animator lives on the play button's GameObject, and
            // UpdateTaskNotif triggers it.
            _notifAnimator = _playButton.GetComponent<Animator>();

            _livesButton = _lives.GetComponentInChildren<Button>(true);
            _coinsButton = _coins.GetComponentInChildren<Button>(true);
            _crystalsButton = _crystals.GetComponentInChildren<Button>(true);
            _settingsButton = _settings.GetComponentInChildren<Button>(true);
            _inboxButton = _inbox.GetComponentInChildren<InboxButton>(true);

            // Each listener is added only when its component was found. The inbox button gets its
            // handler through its own Init instead of onClick.
            if (_playButton)
            {
                _playButton.Init(_levelIndex);
            }
            if (_replayButton)
            {
                _replayButton.onClick.AddListener(OnReplayPressed);
            }
            if (_tasksButton)
            {
                _tasksButton.onClick.AddListener(OnTasksPressed);
            }
            if (_livesButton)
            {
                _livesButton.onClick.AddListener(OnLivesPressed);
            }
            if (_coinsButton)
            {
                _coinsButton.onClick.AddListener(OnCoinsPressed);
            }
            if (_crystalsButton)
            {
                _crystalsButton.onClick.AddListener(OnCrystalsPressed);
            }
            if (_settingsButton)
            {
                _settingsButton.onClick.AddListener(OnSettingsPressed);
            }
            if (_inboxButton)
            {
                _inboxButton.Init(OnInboxPressed);
            }
            if (_dailyBonusButton)
            {
                _dailyBonusButton.onClick.AddListener(OnDailyBonusPressed);
            }
            // The play and inbox entries are the Button components under those custom components.
            MetaUIButtonsSpawned.Add(_playButton.GetComponentInChildren<Button>());
            MetaUIButtonsSpawned.Add(_replayButton);
            MetaUIButtonsSpawned.Add(_tasksButton);
            MetaUIButtonsSpawned.Add(_livesButton);
            MetaUIButtonsSpawned.Add(_coinsButton);
            MetaUIButtonsSpawned.Add(_crystalsButton);
            MetaUIButtonsSpawned.Add(_settingsButton);
            MetaUIButtonsSpawned.Add(_inboxButton.GetComponentInChildren<UnityEngine.UI.Button>());
            MetaUIButtonsSpawned.Add(_dailyBonusButton);

            // The button is shown only if the current board meets the daily bonus level
            // requirement and the reward cache has a reward to show.
            _dailyBonusButton.gameObject.SetActive(
                HasMetLevelRequirementForDailyBonus() && 
                MiderelApp.dailyBonusRewardCache.HasRewardToDisply());

            // Promo buttons are added last and go into the top panel's rightVerticalLayoutGroup.
            CreateCampaignPromoButtons();
        }
    }

    /// <summary>
    /// For each campaign that passes the checks below, loads its button prefab from the "meta"
    /// bundle, instantiates it, initializes it with the campaign model and adds its button to the
    /// locked list. A prefab without a CampaignPromoButton is only logged.
    /// </summary>
    private void CreateCampaignPromoButtons()
    {
        foreach( string s in GlobalGameDataManager.CampaignData.Campaigns.Keys)
        {
            CampaignModel model = GlobalGameDataManager.CampaignData.Campaigns[s];

            // The && chain short-circuits in order, so the null check on NetworkManager.Instance
            // comes before its time estimator is used.
            if(!model.IsExpired() && 
                model.AreBundlesLoadedByAssetManager() && 
                !string.IsNullOrEmpty(model.metaUIButtonPrefab) &&
                NetworkManager.Instance != null &&
                NetworkManager.Instance.ServerTimeEstimator.HasAppropriateTimeEstimate() &&
                AssetManager.DoesBundleContainAsset("meta", model.metaUIButtonPrefab))
            {
                var gO =
                    AssetManager.LoadAsset<GameObject>(
                        "meta",
                        model.metaUIButtonPrefab);
                CampaignPromoButton promoButtonPrefab = gO.GetComponent<CampaignPromoButton>();
                if(promoButtonPrefab != null)
                {
                    var promoButton= GameObject.Instantiate(promoButtonPrefab);

                    promoButton.Initialize(model);

                    // SetParent keeps the world transform by default, so local position and scale
                    // are reset afterwards to put the button at the group's origin at unit scale.
                    promoButton.transform.SetParent( _topButtonPanel.rightVerticalLayoutGroup.transform);
                    promoButton.transform.localPosition = Vector3.zero;
                    promoButton.transform.localScale = Vector3.one;

                    MetaUIButtonsSpawned.Add(promoButton.button);
                }
                else
                {
                    Debug.Log("-----------------could not load campaign promo button: meta " + model.metaUIButtonPrefab);
                }
            }
        }
    }
    /// <summary>
    /// Subscribed in InternalShowDialog only when the level requirement is met, and removed in
    /// InternalCloseDialog. It recomputes _levelIndex. The button is refreshed only when the
    /// requirement holds, so otherwise the button keeps its current state.
    /// </summary>
    private void DailyBonusRewardCache_OnCacheUpdated(DailyBonusRewardCache obj)
    {
        var bDataProvider =
            PlayerDataManager
            .GetPlayerDataProvider<IBoardDataProvider>();
        _levelIndex =
                            GlobalGameDataManager.M3GlobalData.FindBoardIndex(
                                bDataProvider.CurrentActiveBoardGUID);

        FTUEModel model = GlobalGameDataManager.GlobalCommonData.FTUEModels.Find(
            p => p.Key == "DailyBonus");

        if (HasMetLevelRequirementForDailyBonus())
        {
            _dailyBonusButton.gameObject.SetActive(
                   MiderelApp.dailyBonusRewardCache.HasRewardToDisply());
        }

    }
    /// <summary>
    /// Reads the coin total by the inventory type's enum name and writes it as a plain number. It
    /// does nothing if the coins text was not found.
    /// </summary>
    public void UpdateCoinsCount()
    {
        if (_coinsCount)
        {
            ulong coinCount = PlayerDataManager
                        .BasePlayerModel
                        .TotalAmount(MiderelInventoryConstants.InventoryItemType.Coins.ToString());
            _coinsCount.SetText(coinCount.ToString());
        }
    }

    /// <summary>
    /// Same as UpdateCoinsCount, for crystals.
    /// </summary>
    public void UpdateCrystalsCount()
    {
        if (_crystalsCount)
        {
            ulong crystalCount = PlayerDataManager
                        .BasePlayerModel
                        .TotalAmount(MiderelInventoryConstants.InventoryItemType.Crystals.ToString());
            _crystalsCount.SetText(crystalCount.ToString());
        }
    }

    /// <summary>
    /// Writes one of three formats. With lives at or above NUM_MAX_LIVES it writes "Full".
    /// Otherwise it writes m:ss until the next refill, for example 4 min 7 s gives "4:07". With the
    /// infinite lives boost it writes hh:mm:ss from the timed inventory entry.
    /// </summary>
    public void UpdateLivesTimer()
    {
        if (_livesTimer &&
            _playerDataManager &&
            PlayerDataManager.BasePlayerModel != null)
        {
            MiderelPlayerModel model = PlayerDataManager.GetConcretePlayerModel<MiderelPlayerModel>();
            TimeSpan timeToAnnounce = MiderelPlayerDataManager.GetOverrideInstance().GetTimeRemainingLivesRefresh();

            if (!model.IsInfiniteLivesBoostEnabled())
            {
                ulong currLivesCount = model.TotalAmount(MiderelInventoryConstants.InventoryItemType.Lives.ToString());
                if (currLivesCount >= BasePlayerModel.NUM_MAX_LIVES)
                    _livesTimer.SetText("Full");
                else
                {
                    // Minutes is the 0–59 component of the span, not its total minutes, and only
                    // seconds are padded to two digits.
                    _livesTimer.SetText(string.Format("{0}:{1}", timeToAnnounce.Minutes, timeToAnnounce.Seconds.ToString("00")));
                }
            }
            else
            {
                timeToAnnounce = model.TimedInventoryData.EntryMap[MiderelInventoryConstants.INFINITE_LIVES_KEY].remainingTime;
                // Hours come from flooring TotalHours, so 1 day 2 h 5 min 3 s gives "26:05:03".
                _livesTimer.SetText(string.Format("{0}:{1}:{2}", Mathf.FloorToInt((float)timeToAnnounce.TotalHours).ToString("00"), timeToAnnounce.Minutes.ToString("00"), timeToAnnounce.Seconds.ToString("00")));
            }
        }
    }
    
    /// <summary>
    /// With the boost it shows the infinite-lives image and blanks the count. Without it, it hides
    /// the image and writes the lives total.
    /// </summary>
    public void UpdateLivesCount()
    {
        if (_livesCount &&
            _playerDataManager && 
            _playerDataManager.GetBasePlayerModel() != null)
        {
            MiderelPlayerModel model = _playerDataManager.GetConcretePlayerModelInstance<MiderelPlayerModel>();

            if (!model.IsInfiniteLivesBoostEnabled())
            {
                _lives.infiniteLivesImage.gameObject.SetActive(false);

                ulong currLivesCount =
                    _playerDataManager.GetBasePlayerModel().TotalAmount(MiderelInventoryConstants.InventoryItemType.Lives.ToString());
                _livesCount.SetText(currLivesCount.ToString());
            }
            else
            {
                _lives.infiniteLivesImage.gameObject.SetActive(true);
                _livesCount.SetText(string.Empty);
            }
        }
    }

    /// <summary>
    /// Plays the "Intro" trigger on the play button's animator when the task provider reports
    /// pending UI tasks.
    /// </summary>
    public void UpdateTaskNotif()
    {
        ITaskDataProvider tDataProvider = Mitosis.PlayerDataManager.GetPlayerDataProvider<ITaskDataProvider>();
        if (tDataProvider.HasPendingUITasks() &&
            _notifAnimator != null)
        {
            _notifAnimator.SetTrigger("Intro");
        }
    }
    /// <summary>
    /// Locks input before the extend animation starts. OnUITransitionComplete unlocks it once the
    /// animation reports completion.
    /// </summary>
    protected override void InternalShowDialog()
    {
        IsMetaInputLocked = true;
        var bDataProvider =
            PlayerDataManager
            .GetPlayerDataProvider<IBoardDataProvider>();
        _levelIndex =
                            GlobalGameDataManager.M3GlobalData.FindBoardIndex(
                                bDataProvider.CurrentActiveBoardGUID);
        FTUEModel model = GlobalGameDataManager.GlobalCommonData.FTUEModels.Find(
            p => p.Key == "DailyBonus");

        if (HasMetLevelRequirementForDailyBonus())
        {
            _dailyBonusButton.gameObject.SetActive(
                MiderelApp.dailyBonusRewardCache.HasRewardToDisply());

            // The cache event is subscribed only if the level requirement is met at show time. The
            // removal in InternalCloseDialog also runs when nothing was added.
            DailyBonusRewardCache.OnCacheUpdated += DailyBonusRewardCache_OnCacheUpdated;
        }
        FunnelAnalyticsManager.FireFunnelEvent("01700_meta_ui_anim_start");
        TransitionUI("Extend", OnUITransitionComplete);
    }

    protected override void InternalCloseDialog()
    {
        DailyBonusRewardCache.OnCacheUpdated -= DailyBonusRewardCache_OnCacheUpdated;
    }

    /// <summary>
    /// Opens the daily bonus dialog and passes the shared reward cache as its argument.
    /// </summary>
    public void OnDailyBonusPressed()
    {
        GenericAudioPlayer.PlaySFX("SFX_ui_generic_confirmation");
        UIDialogManager.ShowDialog("DailyBonusDialog", new object[] { MiderelApp.dailyBonusRewardCache });
    }
    public void OnReplayPressed()
    {
        GenericAudioPlayer.PlaySFX("SFX_ui_generic_confirmation");
        UIDialogManager.ShowDialog("ReplayDialog");
    }

    /// <summary>
    /// Fires the funnel event before the sound and the dialog.
    /// </summary>
    public void OnTasksPressed()
    {
        FunnelAnalyticsManager.FireFunnelEvent("01900_task_button_click");
        GenericAudioPlayer.PlaySFX("SFX_ui_generic_confirmation");
        UIDialogManager.ShowDialog("TaskDialog");
    }

    public void OnSettingsPressed()
    {
        GenericAudioPlayer.PlaySFX("SFX_ui_generic_confirmation");
        UIDialogManager.ShowDialog("SettingsDialog");
    }

    /// <summary>
    /// Opens the inbox if the player is logged in or has gifts. Otherwise, with no stored Facebook
    /// ID it offers to connect. With a stored ID it logs in, and OnFacebookLoggedIn opens the inbox
    /// on success.
    /// </summary>
    public void OnInboxPressed()
    {
        GenericAudioPlayer.PlaySFX("SFX_ui_generic_confirmation");
        if (BaseManager<FacebookManager>.Instance.IsLoggedIn || BaseManager<GiftingManager>.Instance.GiftCount > 0)
        {
            UIDialogManager.ShowDialog("InboxDialog");
        }
        else if (string.IsNullOrEmpty(PlayerDataManager.BasePlayerModel.FacebookID))
        {
            UIDialogManager.ShowDialog("ConnectToFacebookDialog");
        }
        else
        {
            BaseManager<FacebookManager>.Instance.LogIn(OnFacebookLoggedIn);
        }
    }

    /// <summary>
    /// With any infinite lives boost in the inventory, opens its timer dialog; otherwise opens the
    /// store on hearts. A missing inventory key counts as zero.
    /// </summary>
    public void OnLivesPressed()
    {
        GenericAudioPlayer.PlaySFX("SFX_ui_generic_confirmation");
        ulong currInfinityCount = 0;
        if (PlayerDataManager.BasePlayerModel.InventoryData.ContainsKey(MiderelInventoryConstants.InventoryItemType.Infinite_Lives_Boost.ToString()))
        {
            currInfinityCount = PlayerDataManager.BasePlayerModel.InventoryData[MiderelInventoryConstants.InventoryItemType.Infinite_Lives_Boost.ToString()].TotalAmount();
        }
        if(currInfinityCount > 0)
        {
            UIDialogManager.ShowDialog("InfiniteLivesTimerDialog");
        }
        else
        {
            MiderelStoreManager.Show(MiderelStoreManager.Context.Hearts, "meta_hearts");
        }
    }

    public void OnCoinsPressed()
    {
        GenericAudioPlayer.PlaySFX("SFX_ui_generic_confirmation");
        MiderelStoreManager.Show(MiderelStoreManager.Context.Coins, "meta_coins");
    }

    public void OnCrystalsPressed()
    {
        GenericAudioPlayer.PlaySFX("SFX_ui_generic_confirmation");
        UIDialogManager.ShowDialog("CrystalsDialog");
    }
    /// <summary>
    /// Overrides the base click handling with an empty body, so a click on the dialog itself does
    /// nothing here.
    /// </summary>
    public override void OnPointerClick(UnityEngine.EventSystems.PointerEventData eventData)
    {
    }

    /// <summary>
    /// Runs the animation only when it moves away from the current state: "Extend" while retracted,
    /// or "Retract" while extended. Extend maps to the trigger "Intro_Left" and Retract to
    /// "Outro_Left". Any other case, including an unknown name, calls onComplete at once and
    /// synchronously.
    /// </summary>
    public void TransitionUI(string animation, Action onComplete)
    {
        Animator anim = GetComponent<Animator>();

        if ((animation == "Extend" && _isRetracted) || (animation == "Retract" && !_isRetracted))
        {
            // Only the latest callback is kept; OnActionComplete runs it when the animation
            // behaviour reports completion.
            _onTransitionComplete = onComplete;
            AnimationCallback callback = anim.GetBehaviour<AnimationCallback>();
            if (callback)
            {
                // Removes any earlier handler before adding one, so each completion calls
                // OnActionComplete once.
                callback.OnAnimationComplete -= OnActionComplete;
                callback.OnAnimationComplete += OnActionComplete;
            }
            anim.SetTrigger(animation == "Extend" ? "Intro_Left" : "Outro_Left");
        }
        else
        {
            onComplete();
        }
    }

    /// <summary>
    /// Called through AnimationCallback.OnAnimationComplete and runs the callback stored by the
    /// last TransitionUI that played an animation.
    /// </summary>
    public void OnActionComplete()
    {
        _onTransitionComplete();
    }

    /// <summary>
    /// Opens the inbox only when the login succeeded.
    /// </summary>
    private void OnFacebookLoggedIn(bool loggedIn)
    {
        if (loggedIn)
        {
            UIDialogManager.ShowDialog("InboxDialog");
        }
    }

    /// <summary>
    /// Also refreshes _levelIndex as a side effect. It compares the active board's index with the
    /// "DailyBonus" FTUE entry's LevelRequirement; with a requirement of 5, index 4 gives false and
    /// 5 gives true.
    /// </summary>
    private bool HasMetLevelRequirementForDailyBonus()
    {
        var bDataProvider =
                        PlayerDataManager
                        .GetPlayerDataProvider<IBoardDataProvider>();
        _levelIndex =
                            GlobalGameDataManager.M3GlobalData.FindBoardIndex(
                                bDataProvider.CurrentActiveBoardGUID);

        FTUEModel model = GlobalGameDataManager.GlobalCommonData.FTUEModels.Find(
            p => p.Key == "DailyBonus");
        return _levelIndex >= model.LevelRequirement;
    }
    /// <summary>
    /// Runs after the extend animation. It reads the board index into a local, leaving _levelIndex
    /// unchanged.
    /// </summary>
    private void OnUITransitionComplete()
    {
        FunnelAnalyticsManager.FireFunnelEvent("01800_meta_ui_anim_finish");
        UpdateTaskNotif();

        var bDataProvider = PlayerDataManager.GetPlayerDataProvider<IBoardDataProvider>();
        int levelIndex = GlobalGameDataManager.M3GlobalData.FindBoardIndex( bDataProvider.CurrentActiveBoardGUID);

        // FTUE steps and ads are considered only when no task sequence is playing and the board
        // index is above 0. A pending FTUE step takes precedence over the Watch2Earn popup, which
        // also needs no fullscreen dialog showing.
        if (!TaskManager.Instance.IsPlayingSequence && 
            levelIndex > 0)
        {
            string key = TaskManager.Instance.GetFTUEKeyThatCanBeShown();
            if (!string.IsNullOrEmpty(key))
            {
                GlobalGameDataManager.ShowFTUEStepDialog(key);
            }
            else
            {
                if (!UIDialogManager.AnyFullscreenShowing() && AdsManager.Instance.CanShowPopupAd("meta_entry_any"))
                {
                    UIDialogManager.ShowDialog("Watch2EarnDialog", new object[] { "meta_entry_any", null, null, false });
                }
            }
        }
        // Input is unlocked before touch handling is enabled on the decorator game camera, and
        // that step runs only when its player and view exist.
        IsMetaInputLocked = false;
        if (DecoratorMetaPlayer.Instance != null && DecoratorMetaPlayer.Instance.View != null)
        {
            SimpleTouchManager.EnableMultiTouchMode(
                DecoratorMetaPlayer.Instance.View.GameCamera,
                LayerMask.NameToLayer("UI"),
                0.2f);
        }
    }
}
