/*
 * Drives the visuals of one match-three session from a Match3State. Populate builds the layout,
 * asset factory, board, effects, HUD and UI around this view, then subscribes to the state's
 * action and phase events and to every widget's trigger and finish events. Phase changes become
 * visual steps. At startup the gem layer starts up, the intro banner plays, and then touch input
 * and any tutorial dialog follow. End phases open win or lose dialogs or schedule an exit. A scrim
 * sprite fades in and out around boosts, shuffles and widget triggers, and CustomDispose removes
 * the subscriptions Populate made and releases the views it created.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Mitosis.MatchThreeGame
{
    /// <summary>
    /// Scene-side view. The cameras, UI, HUD, background and scrim are assigned in the inspector;
    /// the remaining views are created per session in Populate.
    /// </summary>
    public class Match3View : DisposableBehaviour
    {
        public Camera Camera3D;
        public Camera Camera2D;
        public Match3UI UI;
        public HudView Hud;

        public Image Background;
        public SpriteRenderer Scrim;

        /// <summary>
        /// These properties are set only by Populate and cleared in CustomDispose.
        /// </summary>
        public Match3State State { get; private set; }
        public AssetFactory Factory { get; private set; }
        public Layout Layout { get; private set; }
        public BoardView Board { get; private set; }
        public EffectsView Effects { get; private set; }

        /// <summary>
        /// Holds the ActionToggle built in StartupGemLayer from ShowIntroBanner and the gem layer's
        /// StartupComplete; it is dropped on dispose.
        /// </summary>
        protected ActionToggle _startupComplete;
        private MoveSelector _moveSelector;

        /// <summary>
        /// The tutorial dialogs are kept so their OnDialogClosed handlers can be removed when they
        /// are dismissed or when the view is disposed.
        /// </summary>
        private FTUEDialog _ftueDialog;
        private FTUEStepDialog _ftueStepDialog;

        /// <summary>
        /// State is assigned before any helper is created with this view as an argument. Effects
        /// must exist before State.CheckVisualsComplete is bound to it, and Board must exist before
        /// its widget views are enumerated.
        /// </summary>
        public void Populate(Match3State state)
        {
            State = state;

            Camera2D.gameObject.SetActive(true);
            Camera3D.gameObject.SetActive(true);

            Layout = new Layout(this);
            Factory = AssetFactory.Create(this);
            Board = BoardView.Create(this);
            Effects = EffectsView.Create(this);
            Hud.Populate(this);
            UI.Populate(this);
            // The background sprite comes from the current zone's asset bundle and is keyed by the
            // level model's Background entry.
            Background.sprite = AssetManager.LoadAsset<Sprite>(Match3Player.Instance.ZoneBundleName, State.Model.Background);

            _moveSelector = new MoveSelector(this);

            State.ProcessActionsEvent += OnProcessActions;
            State.Phase.ChangedEvent += Phase_ChangedEvent;
			State.CheckVisualsComplete = Effects.CheckVisualsComplete;
            Disposed = false;

            // A zero-length fade to transparent. Its completion callback deactivates the scrim, so
            // each session starts with the board uncovered.
            HideScrim(0.0f);

            // Any model widget that triggers fades the scrim in. The matching board widget views
            // fade it out in OnWidgetFinished once no widget is still active.
            foreach(var w in state.Board.Widgets)
            {
                w.WidgetTriggeredEvent += OnWidgetTriggered;
            }

            foreach (var v in Board.WidgetsByRuid)
            {
                v.Value.WidgetFinishedEvent += OnWidgetFinished;
            }
        }

        protected override void CustomDispose()
        {
            if (State != null && State.Board != null && State.Board.Widgets != null)
            {
                foreach (var w in State.Board.Widgets)
                {
                    w.WidgetTriggeredEvent -= OnWidgetTriggered;
                }
            }

            if (State != null && State.Board != null && State.Board.Widgets != null)
            {
                foreach (var w in State.Board.Widgets)
                {
                    w.WidgetTriggeredEvent -= OnWidgetTriggered;
                }
            }

            foreach (var v in Board.WidgetsByRuid)
            {
                v.Value.WidgetFinishedEvent -= OnWidgetFinished;
            }

            if (Board != null)
            {
                foreach (var v in Board.WidgetsByRuid)
                {
                    v.Value.WidgetFinishedEvent -= OnWidgetFinished;
                }
            }

            if (State != null)
            {
                State.ProcessActionsEvent -= OnProcessActions;
            }

            if (State != null)
            {
                State.Phase.ChangedEvent -= Phase_ChangedEvent;
            }

            if (State != null)
            {
                State.CheckVisualsComplete = null;
            }

            // The banner event is static, so the handler is removed here or the type would keep
            // calling into a disposed view.
            M3IntroBanner.FinishedEvent -= OnBannerComplete;
            _startupComplete = null;

            if (_moveSelector != null)
            {
                _moveSelector.Dispose();
            }
            _moveSelector = null;
            Background.sprite = null;

            if (Effects != null)
            {
                Effects.Dispose();
            }

            if (Hud != null)
            {
                Hud.Dispose();
            }

            if (Board != null)
            {
                Board.Dispose();
            }

            if (Layout != null)
            {
                Layout.Dispose();
            }

            if (Factory != null)
            {
                Factory.Dispose();
            }

            State = null;

            // The factory, board and effects GameObjects were created in Populate, so they are
            // destroyed here before the references are cleared.
            DestroyObject(Factory.gameObject);
            DestroyObject(Board.gameObject);
            DestroyObject(Effects.gameObject);

            Layout = null;
            Board = null;
            Effects = null;
            Factory = null;

            Camera2D.gameObject.SetActive(false);
            Camera3D.gameObject.SetActive(false);

            // Unity's bool conversion is false for both null and destroyed dialogs.
            if (_ftueDialog)
            {
                _ftueDialog.OnDialogClosed -= OnFTUEDismissed;
            }
            _ftueDialog = null;
            if (_ftueStepDialog)
            {
                _ftueStepDialog.OnDialogClosed -= OnFTUEStepDismissed;
            }
            _ftueStepDialog = null;
        }

        /// <summary>
        /// The effects receive State.Actions, not the actions argument. Animation is requested only
        /// when the move is not static, and the match sound plays once per processed batch.
        /// </summary>
        private void OnProcessActions(ActionList actions, bool isStaticMove)
        {
            Effects.ProcessActionList(State.Actions, !isStaticMove);

            AudioController.Play(Match3Data.Global.AudioItemNames[Match3Data.Global.MatchSFX]);
        }

        /// <summary>
        /// Maps each new phase to its visual step. Phases without a case change nothing here.
        /// </summary>
        private void Phase_ChangedEvent(Match3State.PlayPhase newValue, Match3State.PlayPhase oldValue)
        {
            switch(newValue)
            {
                case Match3State.PlayPhase.Startup:
                    Startup();
                    break;

                case Match3State.PlayPhase.ProcessingShuffle:
                    if (UI != null)
                    {
                        UI.ShowShuffle();
                    }
                    // The shuffle animation receives State.OnShuffleComplete as its callback, so
                    // the state advances only after the animation reports that it is done.
                    Board.GemLayerView.Shuffle(State.OnShuffleComplete);
                    break;

                // The scrim faded in here is faded out on EndOfShuffle, on ExecuteSlingshotBoost,
                // or on WaitingForStaticMove when that phase directly follows a boost start.
                case Match3State.PlayPhase.StartSlingshotBoost:
                case Match3State.PlayPhase.StartShuffleBoost:
                    this.ShowScrim(Match3Data.Global.ScrimTransitionTime);
                    break;

                case Match3State.PlayPhase.EndOfShuffle:
                    this.HideScrim(Match3Data.Global.ScrimTransitionTime);
                    break;

                case Match3State.PlayPhase.ExecuteSlingshotBoost:
                    Hud._cancelPowerup();
                    this.HideScrim(Match3Data.Global.ScrimTransitionTime);
                    break;

                case Match3State.PlayPhase.WaitingForStaticMove:
                    // Only a transition straight from a boost start hides the scrim. Other
                    // arrivals in this phase leave it as it is.
                    if (oldValue == Match3State.PlayPhase.StartShuffleBoost || oldValue == Match3State.PlayPhase.StartSlingshotBoost)
                    {
                        this.HideScrim(Match3Data.Global.ScrimTransitionTime);
                    }
                    break;

                case Match3State.PlayPhase.EndLoseOutOfMoves:

                    // A weekend-promo loss counts only on a level the player has not beaten
                    // before.
                    if (WeekendPromoManager.Instance.IsWeekendPromoActive() && !State.PreviouslyBeaten)
                        WeekendPromoManager.Instance.RegisterPendingLoss();

                    UIDialogManager.ShowDialog("M3LoseDialog", Board.State.Hud, "extra_moves_1");

                    break;

                case Match3State.PlayPhase.EndLoseOutOfTime:
                case Match3State.PlayPhase.EndLoseOutOfShuffles:

                    // Losing on time or shuffles shows no dialog. The game player's exit event
                    // fires after a delay of 3 seconds.
                    Updater.ExecuteDelayed(MitosisApp.Instance.gameFactory.GamePlayerInstance.FireOnExitEvent, 3.0f);
                    break;

                case Match3State.PlayPhase.ShowOutroBanner:
                    ShowOutroBanner();
                    break;

                case Match3State.PlayPhase.EndWin:
                    if (WeekendPromoManager.Instance != null
                        && WeekendPromoManager.Instance.IsWeekendPromoActive()
                        && !State.PreviouslyBeaten)
                        WeekendPromoManager.Instance.RegisterWin();

                    // When the piggy bank applies, its dialog comes first, and the win dialog
                    // waits for M3PiggyBankDialog.FinishedEvent.
                    if (IsPiggyBankActive())
                    {
                        // For example, 3 coins from bombs and 5 from stars give 8 coins for the
                        // piggy bank dialog.
                        var coins = State.CoinsFromBombs + State.CoinsFromStars;
                        M3PiggyBankDialog.FinishedEvent += M3PiggyBankDialog_FinishedEvent;
                        UIDialogManager.ShowDialog("M3PiggyBank", coins, Hud.FinaleCoinAnimator, Hud.FinaleCoinIcon);
                    }
                    else
                    {
                        UIDialogManager.ShowDialog((State.PreviouslyBeaten) ? "M3WinReplayDialog" : "M3WinDialog", State, Board.State.Hud);
                    }
                    break;
            }
        }

        /// <summary>
        /// Returns true only when the session earned coins and a campaign named Piggy_Bank_Campaign
        /// exists that is neither expired nor disabled. With 0 coins the campaign is never looked
        /// up.
        /// </summary>
        bool IsPiggyBankActive()
        {
            bool IsActive = false;

            if ((State.CoinsFromBombs + State.CoinsFromStars) > 0 && CampaignManager.CampaignData != null && CampaignManager.CampaignData.Campaigns.ContainsKey("Piggy_Bank_Campaign"))
            {
                CampaignModel campaignData = CampaignManager.CampaignData.Campaigns["Piggy_Bank_Campaign"];

                IsActive = campaignData.IsExpired() == false && campaignData.isDisabled == false;
            }

            return IsActive;
        }

        void M3PiggyBankDialog_FinishedEvent()
        {
            // The static handler is removed first, so a later finish of the piggy bank dialog
            // cannot open a second win dialog.
            M3PiggyBankDialog.FinishedEvent -= M3PiggyBankDialog_FinishedEvent;
            UIDialogManager.ShowDialog((State.PreviouslyBeaten) ? "M3WinReplayDialog" : "M3WinDialog", State, Board.State.Hud);
        }

        private void Startup()
        {
            StartupGemLayer();
        }

        private void StartupGemLayer()
        {
            // The gem layer runs its startup with the Snap effect. ShowIntroBanner is the first
            // action passed to the toggle.
            _startupComplete = new ActionToggle(ShowIntroBanner, Board.GemLayerView.StartupComplete);
            Board.GemLayerView.Startup(GemLayerView.StartupEffects.Snap);

            if (UI != null)
            {
                UI.EnableOptionButton(true);
            }
        }

        /// <summary>
        /// The Action argument is not used. Completion is signalled through
        /// M3IntroBanner.FinishedEvent instead.
        /// </summary>
        private void ShowIntroBanner(System.Action ignored)
        {
            M3IntroBanner.FinishedEvent += OnBannerComplete;
            UIDialogManager.ShowDialog("M3IntroBanner", Board.State.Hud);
        }

        private void OnBannerComplete()
        {
            M3IntroBanner.FinishedEvent -= OnBannerComplete;
            StartupComplete();
        }

        /// <summary>
        /// Runs after the intro banner finishes. It enables single-touch input on the 2D camera for
        /// the gem layer mask, and then tells the state that the game has started.
        /// </summary>
        private void StartupComplete()
        {
            UI.EnableOptionButton(true);

            SimpleTouchManager.EnableSingleTouchMode(Camera2D, Match3.GemLayerMask, 0.2f);
            State.OnGameStartComplete();

            bool showDialog = false;
            PlayerDataManager playerData = PlayerDataManager.Instance;
            // A keyed tutorial dialog is shown only when the board has a key, player data exists
            // and the step is not completed. Otherwise the global data manager decides whether the
            // preloaded step dialog applies.
            if (Board.Board.FTUEDialogKey != string.Empty && playerData
                && !PlayerDataManager.GetConcretePlayerModel<MiderelPlayerModel>().IsFTUEStepCompleted(Board.Board.FTUEStep))
            {
                // The dialog is loaded before it is shown, and the result is cast to FTUEDialog so
                // the close handler can be attached.
                UIDialogManager.Instance.LoadDialog(Board.Board.FTUEDialogKey);
                _ftueDialog = UIDialogManager.ShowDialog(Board.Board.FTUEDialogKey) as FTUEDialog;
                _ftueDialog.OnDialogClosed += OnFTUEDismissed;
                showDialog = true;
            }
            else if (GlobalGameDataManager.ShowFTUEStepDialog(Board.Board.FTUEStep))
            {
                showDialog = true;
                _ftueStepDialog = UIDialogManager.GetLoadedDialog<FTUEStepDialog>();
                _ftueStepDialog.OnDialogClosed += OnFTUEStepDismissed;
            }
            // The board learns whether a tutorial dialog is on screen when it starts the widget
            // intro.
            Board.TriggerWidgetIntro(showDialog);
        }

        /// <summary>
        /// Marks the board's tutorial step complete and saves player data, then detaches the
        /// handler and toggles the widget info on the board if it still exists.
        /// </summary>
        private void OnFTUEDismissed()
        {
            GlobalGameDataManager.MarkFTUEComplete(Board.Board.FTUEStep);
            PlayerDataManager.Instance.SaveData(true);
            if (_ftueDialog)
            {
                _ftueDialog.OnDialogClosed -= OnFTUEDismissed;
            }
            _ftueDialog = null;
            if (Board)
            {
                Board.ToggleWidgetInfo();
            }
        }

        /// <summary>
        /// Unlike OnFTUEDismissed, this marks no step complete and saves nothing. It only detaches
        /// the handler and toggles the widget info.
        /// </summary>
        private void OnFTUEStepDismissed()
        {
            if (_ftueStepDialog)
            {
                _ftueStepDialog.OnDialogClosed -= OnFTUEStepDismissed;
            }
            _ftueStepDialog = null;
            if(Board != null && Board)
            {
                Board.ToggleWidgetInfo();
            }
        }

        /// <summary>
        /// The outro banner plays only when the HUD is in the Winner state. Otherwise the method
        /// goes straight to OutroBannerComplete, so the state is still told that post-game visuals
        /// are done.
        /// </summary>
        private void ShowOutroBanner()
        {
            UI.EnableOptionButton(false);
            if(Board.State.Hud.State == HudState.PlayState.Winner)
            {
                M3OutroBanner.FinishedEvent += OutroBannerComplete;
                UIDialogManager.ShowDialog("M3OutroBanner", Board.State.Hud);
            }
            else
            {
                OutroBannerComplete();
            }

        }

        private void OutroBannerComplete()
        {
            // Removing a handler that was never added is harmless in C#, so this line also works
            // on the direct call path.
            M3OutroBanner.FinishedEvent -= OutroBannerComplete;
            // The null-conditional skips the notification if the view was disposed before the
            // banner finished.
            State?.OnPostGameVisualsComplete();
        }

        #region Scrim

        /// <summary>
        /// Activates the scrim and cancels any tween on it, so a running hide cannot finish and
        /// deactivate the scrim mid-fade. It then eases from the current color to the global scrim
        /// color over the given time.
        /// </summary>
        public void ShowScrim(float time)
        {
            if (Scrim != null)
            {
                Scrim.gameObject.SetActive(true);
                LeanTween.cancel(Scrim.gameObject);

                LeanTween.value(Scrim.gameObject, Scrim.color, Match3Data.Global.GetScrimColor(), time)
                    .setOnUpdate(
                        (Color newValue) =>
                        {
                            Scrim.color = newValue;
                        }
                    ).setEase(LeanTweenType.easeOutCubic)
                    .setOnComplete(OnShowScrimComplete);
            }
        }

        /// <summary>
        /// Eases from the current color to fully transparent black. The scrim stays active until
        /// OnHideScrimComplete runs.
        /// </summary>
        public void HideScrim(float time)
        {
            if (Scrim != null)
            {
                LeanTween.value(Scrim.gameObject, Scrim.color, new Color(0.0f, 0.0f, 0.0f, 0.0f), time)
                    .setOnUpdate(
                        (Color newValue) =>
                        {
                            Scrim.color = newValue;
                        }
                    ).setEase(LeanTweenType.easeOutCubic)
                    .setOnComplete(OnHideScrimComplete);
            }
        }

        public void OnShowScrimComplete()
        {

        }

        public void OnHideScrimComplete()
        {
            if (Scrim != null)
            {
                Scrim.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// The widget argument is not used. Any trigger fades the scrim in.
        /// </summary>
        public void OnWidgetTriggered(WidgetElement widget)
        {
            ShowScrim(Match3Data.Global.ScrimTransitionTime);
        }

        /// <summary>
        /// The scrim is hidden only when the state reports no widget still triggered. With two
        /// active widgets, it stays until the second one finishes.
        /// </summary>
        public void OnWidgetFinished()
        {
            if (!State.AnyWidgetsTriggered)
            {
                HideScrim(Match3Data.Global.ScrimTransitionTime);
            }
        }

        public void EnableOptionsButton()
        {
            if (UI != null)
            {
                UI.EnableOptionButton(true);
            }
        }

        #endregion
    }
}
