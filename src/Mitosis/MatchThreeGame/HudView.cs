/*
 * Drives the in-game match-three HUD: score and star progress bars, the moves or timer readout,
 * the finale coin total, goal counters and the slingshot and shuffle boost buttons. Populate ties
 * it to a Match3View and subscribes to change events on the board's HudState and the play phase.
 * It then resets every widget and fills one or two HudGoalView children, indexing them by gem
 * color or by goal type. The change handlers keep text and animators in step with state. The phase
 * handler decides when the HUD accepts input and plays lock, unlock and end-of-game animations.
 * CustomDispose undoes the subscriptions and disposes the goal views.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Mitosis.MatchThreeGame
{
    public class HudView : DisposableBehaviour
    {
        /// <SUMMARY>
        /// Members
        /// </SUMMARY>
        public Image BronzeProgress;
        public Image SilverProgress;
        public Image GoldProgress;
        public Animator BronzeStar;
        public Animator SilverStar;
        public Animator GoldStar;
        public TextMeshProUGUI ScoreText;
        public GameObject MovesBar;
        public TextMeshProUGUI MovesText;
        public GameObject TimeBar;
        public TextMeshProUGUI TimeText;
        public Image FinaleCoinIcon;
        public TextMeshProUGUI FinaleCoinText;
        public Animator FinaleCoinAnimator;
        public TextMeshProUGUI LevelNumber;
        public HudGoalView HudGoal1a;
        public HudGoalView HudGoal2a;
        public HudGoalView HudGoal2b;
        public Animator BoostAnimator;
        public TextMeshProUGUI SlingshotCount;
        public TextMeshProUGUI ShuffleCount;
        public GameObject BoardButton;
        public Button ShuffleButton;
        public Button ShuffleDeactivateButton;
        public Animator CountdownAnimator;

        /// <SUMMARY>
        /// Properties
        /// </SUMMARY>
        public Match3View Parent { get; set; }
        public Match3GlobalModel Global { get { return Match3Data.Global; } }
        /// <summary>
        /// HudState and Model are read live through Parent, so every handler depends on Parent
        /// still being set.
        /// </summary>
        public HudState HudState { get { return Parent.State.Board.Hud; } }
        public BoardModel Model { get { return Parent.State.Model; } }
        public RectTransform HudTranform { get; private set; }
        public HudGoalView[] Goals { get; private set; }
        /// <summary>
        /// Gem goals (collect, drop, destroy) are keyed by their gem's color, and all other goals
        /// are keyed by type. Each goal sits in exactly one of the two maps.
        /// </summary>
        public System.Collections.Generic.Dictionary<int, HudGoalView> GoalByColor { get; private set; }
        public System.Collections.Generic.Dictionary<Match3Constants.GoalType, HudGoalView> GoalByType { get; private set; }
        public bool Interactive { get { return _isInteractive; } }
        public Animator Animator { get; private set; }
        /// <summary>
        /// Set when the outro banner phase starts, cleared when extra moves are bought after
        /// losing, and reset on Populate.
        /// </summary>
        public bool AtEndOfGame { get; private set; }

        public float CoinGemScale { get; private set; }
        /// <summary>
        /// These world positions and the coin scale are captured once in Populate, after the HUD is
        /// made active.
        /// </summary>
        public Vector3 CoinCollectionWorldPostion { get; private set; }
        public Vector3 OneUpCollectionWorldPostion { get; private set; }

        /// <summary>
        /// Starts false, so the boost buttons ignore presses until the phase handler first unlocks
        /// the HUD.
        /// </summary>
        private bool _isInteractive = false;

        /// <SUMMARY>
        /// Public methods
        /// </SUMMARY>
        public void Populate(Match3View parent)
        {
            // Dependencies
            Parent = parent;

            // Reset UI elements
            name = "HudView";
            gameObject.SetActive(true);
            Animator = gameObject.GetComponent<Animator>();
            AtEndOfGame = false;

            ScoreText.text = "0";
            // The level label is one-based, so board index 0 shows "1".
            LevelNumber.text = (Global.FindBoardIndex(Model.GUID) + 1).ToString();

            // Each subscription here has a matching removal in CustomDispose. Populating twice
            // without disposing in between would run every handler twice.
            HudState.Score.ChangedEvent += Score_ChangedEvent;
            HudState.Stars.ChangedEvent += Stars_ChangedEvent;
            HudState.SlingshotBoosts.ChangedEvent += Slingshot_ChangedEvent;
            HudState.ShuffleBoosts.ChangedEvent += Shuffle_ChangedEvent;
            HudState.FinaleCoins.ChangedEvent += FinaleCoins_ChangedEvent;
            Parent.State.Phase.ChangedEvent += Phase_ChangedEvent;

            // Timer levels show the time bar and moves levels show the moves bar. Only the visible
            // one is subscribed, and its handler is called at once so the text is correct before
            // the first change.
            if (Model.UsesTimer)
            {
                MovesBar.SetActive(false);
                TimeBar.SetActive(true);
                HudState.Time.ChangedEvent += Time_ChangedEvent;
                Time_ChangedEvent(HudState.Time.Value, 0);
            }
            else
            {
                MovesBar.SetActive(true);
                TimeBar.SetActive(false);
                HudState.Moves.ChangedEvent += Moves_ChangedEvent;
                Moves_ChangedEvent(HudState.Moves.Value, 0);
            }

            CoinCollectionWorldPostion = FinaleCoinIcon.GetComponent<RectTransform>().TransformPoint(Vector3.zero);
            CoinGemScale = FinaleCoinIcon.rectTransform.rect.width * Match3Data.Global.HudCoinScale;
            OneUpCollectionWorldPostion = MovesText.transform.TransformPoint(Vector3.zero);
            // The array is sized by the goal count, and SetGoal fills it by index.
            Goals = new HudGoalView[HudState.GoalCount];
            GoalByColor = new System.Collections.Generic.Dictionary<int, HudGoalView>();
            GoalByType = new System.Collections.Generic.Dictionary<Match3Constants.GoalType, HudGoalView>();

            // All three goal templates are hidden first. HudGoalView.Populate reactivates only the
            // ones SetGoal uses.
            HudGoal1a.gameObject.SetActive(false);
            HudGoal2a.gameObject.SetActive(false);
            HudGoal2b.gameObject.SetActive(false);

            // Only layouts for one or two goals exist. Three goals only logs an error, leaving
            // those Goals slots null.
            switch (HudState.GoalCount)
            {
                case 1:
                    SetGoal(0, HudGoal1a);
                    break;
                case 2:
                    SetGoal(0, HudGoal2a);
                    SetGoal(1, HudGoal2b);
                    break;
                case 3:
                    Debug.LogError("THREE GOAL SUPPORT WAS REMOVED AS PART OF HUD REFACTOR.");
                    break;
            }

            // The bars are zeroed directly rather than through Score_ChangedEvent, matching the
            // "0" score text set above.
            BronzeProgress.fillAmount = 0f;
            SilverProgress.fillAmount = 0f;
            GoldProgress.fillAmount = 0f;
            // Passing 0 as the old value makes both boost labels show the current counts. Any
            // positive count also plays its add-boost animation.
            Slingshot_ChangedEvent(0, 0);
            Shuffle_ChangedEvent(0, 0);

            Disposed = false;
        }

        protected override void CustomDispose()
        {
            gameObject.SetActive(false);

            // HudState is reached through Parent, so events can only be unsubscribed while Parent
            // is set. Parent is cleared further down.
            if (Parent != null)
            {
                HudState.Score.ChangedEvent -= Score_ChangedEvent;
                HudState.Stars.ChangedEvent -= Stars_ChangedEvent;
                HudState.SlingshotBoosts.ChangedEvent -= Slingshot_ChangedEvent;
                HudState.ShuffleBoosts.ChangedEvent -= Shuffle_ChangedEvent;
                HudState.FinaleCoins.ChangedEvent -= FinaleCoins_ChangedEvent;
                Parent.State.Phase.ChangedEvent -= Phase_ChangedEvent;
            }

            if (HudGoal1a != null)
                HudGoal1a.Dispose();
            if (HudGoal2a != null)
                HudGoal2a.Dispose();
            if (HudGoal2b != null)
                HudGoal2b.Dispose();
            // Null entries are skipped, which covers the unfilled slots left when three goals are
            // requested.
            if (Goals != null)
            {
                foreach (HudGoalView goal in Goals) if (goal != null) goal.Dispose();
            }

            Parent = null;
            Goals = null;
            if (GoalByColor != null)
                GoalByColor.Clear();
            GoalByColor = null;
            if (GoalByType != null)
                GoalByType.Clear();
            GoalByType = null;
        }

        public void NotifyCollected(Match3Constants.GoalType type)
        {
            // Only goals registered by type are notified here. Gem goals live in GoalByColor, and
            // types with no goal are ignored.
            if (GoalByType.ContainsKey(type))
            {
                GoalByType[type].NotifyCollected();
            }
        }

        public void NotifyMovesAwarded()
        {
            CountdownAnimator.SetTrigger("MovesAwarded");
        }

        public void NotifyFinaleBombAwarded()
        {
            CountdownAnimator.SetTrigger("FinaleBomb");
        }

        /// <SUMMARY>
        /// Private methods
        /// </SUMMARY>
        public void _slingshotPressed()
        {
            // Ignore if we're busy or not
            if (!Interactive || Parent.State.PendingPhase.Value != Match3State.PlayPhase.None || Parent.State.AreMovesRestricted || UIDialogManager.IsDialogShowing("FTUEStepDialog"))
            {
                return;
            }

            // Use a boost if we have one, otherwise open the store
            if (HudState.SlingshotBoosts.Value > 0)
            {
                BoostAnimator.SetTrigger("slingshotBoost");
                Parent.State.StartSlingshotBoost();
                SetInteractive(false);
            }
            else
            {
                if (BaseManager<UIDialogManager>.Instance != null)
                {
                    MiderelStoreManager.Show(MiderelStoreManager.Context.Slingshots, "ingame_dialog");
                }
            }
        }

        public void _shufflePressed()
        {
            // Ignore if we're busy or not or FTUE
            if (!Interactive || Parent.State.PendingPhase.Value != Match3State.PlayPhase.None || Parent.State.AreMovesRestricted || UIDialogManager.IsDialogShowing("FTUEStepDialog"))
            {
                return;
            }

            // Use a boost if we have one, otherwise open the store
            if (HudState.ShuffleBoosts.Value > 0)
            {
                BoostAnimator.SetTrigger("shuffleBoost");
                BoardButton.SetActive(true);
                ShuffleButton.interactable = false;
                ShuffleDeactivateButton.gameObject.SetActive(true);
                Parent.State.StartShuffleBoost();
            }
            else
            {
                if (BaseManager<UIDialogManager>.Instance != null)
                {
                    MiderelStoreManager.Show(MiderelStoreManager.Context.Shuffles, "ingame_dialog");
                }
            }
        }

        public void _boardTapped()
        {
            // Completing a shuffle is gated only on no pending phase, not on Interactive.
            if (Parent.State.PendingPhase.Value != Match3State.PlayPhase.None)
            {
                return;
            }
            // Restores the button layout set up by _shufflePressed before running the shuffle. The
            // HUD is then locked until the phase handler unlocks it.
            BoardButton.SetActive(false);
            ShuffleDeactivateButton.gameObject.SetActive(false);
            ShuffleButton.interactable = true;
            Parent.State.ExecuteBoostShuffle();
            BoostAnimator.SetTrigger("ExitBoost");
            SetInteractive(false);
        }

        public void _cancelPowerup()
        {
            if (Parent.State.PendingPhase.Value != Match3State.PlayPhase.None)
            {
                return;
            }

            // Cancelling restores the same buttons as a completed shuffle but leaves the
            // interactive flag unchanged.
            BoardButton.SetActive(false);
            ShuffleDeactivateButton.gameObject.SetActive(false);
            ShuffleButton.interactable = true;


            BoostAnimator.SetTrigger("ExitBoost");
            Parent.State.CancelBoost();
        }

        private void Score_ChangedEvent(int newValue, int oldValue)
        {
            // Reads the current score from state rather than newValue. Each bar fills across its
            // own score band. For example, with bronze 1000, silver 3000 and gold 6000, a score of
            // 2000 fills bronze and sets silver to (2000-1000)/(3000-1000) = 0.5.
            int score = HudState.Score.Value;
            ScoreText.text = score.ToString();
            if (score < HudState.Model.BronzeScore)
            {
                BronzeProgress.fillAmount = (float)score / (float)HudState.Model.BronzeScore;
            }
            else if (score < HudState.Model.SilverScore)
            {
                BronzeProgress.fillAmount = 1;
                SilverProgress.fillAmount = (float)(score - HudState.Model.BronzeScore) / (float)(HudState.Model.SilverScore - HudState.Model.BronzeScore);
            }
            else if (score < HudState.Model.GoldScore)
            {
                BronzeProgress.fillAmount = 1;
                SilverProgress.fillAmount = 1;
                GoldProgress.fillAmount = (float)(score - HudState.Model.SilverScore) / (float)(HudState.Model.GoldScore - HudState.Model.SilverScore);
            }
            else if (score >= HudState.Model.GoldScore)
            {
                BronzeProgress.fillAmount = 1;
                SilverProgress.fillAmount = 1;
                GoldProgress.fillAmount = 1;
            }
        }

        private void Stars_ChangedEvent(int newValue, int oldValue)
        {
            // Only the star matching the new count animates, so a jump from 0 straight to 3 fires
            // only the gold star. Counts outside 0 to 3 do nothing.
            switch (newValue)
            {
                case 0:
                    break;
                case 1:
                    BronzeStar.GetComponent<Animator>().SetTrigger("fillComplete");
                    break;
                case 2:
                    SilverStar.GetComponent<Animator>().SetTrigger("fillComplete");
                    break;
                case 3:
                    GoldStar.GetComponent<Animator>().SetTrigger("fillComplete");
                    break;
            }
        }

        private void Slingshot_ChangedEvent(int newValue, int oldValue)
        {
            // An empty stock shows an enlarged "+" in place of a number.
            if (HudState.SlingshotBoosts.Value == 0)
            {
                SlingshotCount.text = "+";
                SlingshotCount.transform.localScale = new Vector3(1.75f, 1.75f, 1f);
            }
            else
            {
                SlingshotCount.SetText(HudState.SlingshotBoosts.Value.ToString());
                SlingshotCount.transform.localScale = Vector3.one;
                // The add animation fires only when the count rose, so 1→2 animates and 2→1 does
                // not.
                if (HudState.SlingshotBoosts.Value > oldValue)
                {
                    BoostAnimator.SetTrigger("addSlingshot");
                }

            }
        }

        private void Shuffle_ChangedEvent(int newValue, int oldValue)
        {
            // This works the same way as the slingshot label, but for shuffle boosts.
            if (HudState.ShuffleBoosts.Value == 0)
            {
                ShuffleCount.text = "+";
                ShuffleCount.transform.localScale = new Vector3(1.75f, 1.75f, 1f);
            }
            else
            {
                ShuffleCount.SetText(HudState.ShuffleBoosts.Value.ToString());
                ShuffleCount.transform.localScale = Vector3.one;
                if (HudState.ShuffleBoosts.Value > oldValue)
                {
                    BoostAnimator.SetTrigger("addShuffle");
                }

            }
        }

        private void FinaleCoins_ChangedEvent(int newValue, int oldValue)
        {
            // The passed values are ignored. The total is recomputed from bomb coins plus star
            // coins each time.
            FinaleCoinText.SetText((Parent.State.CalculateCoinsFromBombs() + Parent.State.CalculateCoinsFromStars()).ToString());
            FinaleCoinAnimator.SetTrigger("coinsHit");
        }

        private void Phase_ChangedEvent(Match3State.PlayPhase newValue, Match3State.PlayPhase oldValue)
        {
            // While coming out of the out-of-moves loss, only a purchase of extra moves acts: it
            // plays Continue and clears AtEndOfGame. Every other transition from that phase
            // returns without changing interactivity.
            if (oldValue == Match3State.PlayPhase.EndLoseOutOfMoves)
            {
                if (newValue == Match3State.PlayPhase.ExtraMovesPurchased)
                {
                    Animator.SetTrigger("Continue");
                    AtEndOfGame = false;
                }
                return;
            }

            // The HUD accepts input only while waiting for a static move and the game has not
            // ended.
            bool interactive = (newValue == Match3State.PlayPhase.WaitingForStaticMove &&
                                Parent.State.Board.Hud.IsEndOfGame == false);
            if (newValue == Match3State.PlayPhase.ReadyForEndgame)
            {
                SetInteractive(false);
                Animator.SetTrigger("Unlock");
                // Only the three loss states add the GameOver animation on top of Unlock.
                switch (Parent.State.Board.Hud.State)
                {
                    case HudState.PlayState.OutOfMoves:
                    case HudState.PlayState.OutOfShuffles:
                    case HudState.PlayState.OutOfTime:
                        Animator.SetTrigger("GameOver");
                        break;
                }
            }

            // It's okay to lock the move button 
            else if (newValue == Match3State.PlayPhase.ShowOutroBanner)
            {
                SetInteractive(false);
                AtEndOfGame = true;

                switch (Parent.State.Board.Hud.State)
                {
                    // Only a win plays a finale. Its variant depends on whether the board was
                    // beaten before.
                    case HudState.PlayState.Winner:
                        Animator.SetTrigger("Unlock");
                        if (Parent.State.PreviouslyBeaten)
                        {
                            Animator.SetTrigger("FinaleNoCoins");
                        }
                        else
                        {
                            Animator.SetTrigger("FinaleWithCoins");
                        }
                        break;
                }
            }

            // Otherwise, ensure that we are in the right state
            else if (interactive != Interactive)
            {
                // Lock and Unlock animations play only when interactivity actually changes, not on
                // every phase change.
                if (interactive) Animator.SetTrigger("Unlock");
                else Animator.SetTrigger("Lock");

                SetInteractive(interactive);
            }
        }

        private void Time_ChangedEvent(int newValue, int oldValue)
        {
            // The value is shown as minutes and zero-padded seconds. For example, 125 gives "2:05"
            // and 600 gives "10:00".
            TimeText.text = (newValue / 60).ToString() + ":" + (newValue % 60).ToString("00");
        }

        private void Moves_ChangedEvent(int newValue, int oldValue)
        {
            MovesText.text = newValue.ToString();
        }

        private void SetGoal(int index, HudGoalView view)
        {
            Goals[index] = view;
            // Populate must run before the switch, because the view's Model and Color are read
            // from it.
            view.Populate(this, index);

            // Register the goal by colors and special types
            switch(view.Model.Type)
            {
                case Match3Constants.GoalType.CollectGems:
                case Match3Constants.GoalType.DropGems:
                case Match3Constants.GoalType.DestroyGems:
                    GoalByColor.Add(view.Color, view);
                    break;
                default:
                    GoalByType.Add(view.Model.Type, view);
                    break;
            }
        }

        private void SetInteractive(bool active)
        {
            // This is the only writer of _isInteractive.
            _isInteractive = active;
        }

    }
}
