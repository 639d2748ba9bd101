/*
 * Shows one board widget: a meter and countdown for a gem goal, an animated character, and
 * optional icons and an info panel. At factory creation it sizes and places itself from instance
 * data, resolves goal, spawn and blocker sprites and fills the HUD. Amount counts collections
 * started and AmountShowing counts those that have landed, capped at the goal. Both feed the
 * countdown, the meter arrow, the progress stages and the Collected animations. Firing follows a
 * fixed order: ProcessTrigger stores a callback, the _TriggerEffect animation event runs it once,
 * and _TriggerEffectComplete raises WidgetFinishedEvent. It then plays the outro or resets,
 * keeping any surplus amount.
 */
using System;
using UnityEngine;
using TMPro;

namespace Mitosis.MatchThreeGame
{
    [RequireComponent(typeof(Animator))]
    public class WidgetView : BaseElementView
    {
        /// <summary>
        /// Hashing once lets the widget's Animator use integer IDs; the character animator is
        /// driven by the same parameter names given as strings.
        /// </summary>
        private static int TRIGGER_INTRO = Animator.StringToHash("Intro");
        private static int TRIGGER_NO_INTRO = Animator.StringToHash("NoIntro");
        private static int TRIGGER_OUTRO = Animator.StringToHash("Outro");
        private static int TRIGGER_COLLECTED = Animator.StringToHash("Collected");
        private static int TRIGGER_RESET = Animator.StringToHash("Reset");
        /// <summary>
        /// A bool parameter rather than a trigger: it stays true from ProcessTrigger until
        /// _TriggerEffect clears it.
        /// </summary>
        private static int BOOL_TRIGGERED = Animator.StringToHash("Triggered");
        private static int TRIGGER_PROGRESS1 = Animator.StringToHash("Progress1");
        private static int TRIGGER_PROGRESS2 = Animator.StringToHash("Progress2");
        private static int TRIGGER_PROGRESS3 = Animator.StringToHash("Progress3");
        private static int TRIGGER_PROGRESS4 = Animator.StringToHash("Progress4");
        private static int TRIGGER_PROGRESS5 = Animator.StringToHash("Progress5");

        // The Widget animates itself, but the included
        // character is controlled by the built-in Animator.
        public Animator CharacterAnimator;
        public GameObject CollectionWorldAnchor;
        public GameObject SpawnWorldAnchor;
        public GameObject HudContainer;
        public GameObject CharacterContainer;
        public SpriteRenderer EffectIcon;
        public SpriteRenderer CollectionIcon;
        public SpriteRenderer BlockerIcon;
        public GameObject ArrowRotation;
        public TextMeshPro CountdownText;

        /// <summary>
        /// Raised from _TriggerEffectComplete each time a trigger cycle finishes.
        /// </summary>
        public event Action WidgetFinishedEvent;

        public WidgetElement Widget { get { return this.Element as WidgetElement; } }

        public Animator Animator { get; private set; }

        /// <summary>
        /// Amount goes up as soon as a collection starts and can pass the goal. AmountShowing only
        /// follows it when NotifyCollected runs, and never goes above the goal.
        /// </summary>
        public int Amount { get; private set; }
        public int AmountShowing { get; private set; }
        public int GoalAmount { get { return this.Widget.InstanceData.Goal.Amount; } }

        // Gem color vocabulary
        public int Color { get; private set; }

        /// <summary>
        /// The meter fraction 0 to 1, last set by UpdateHud and read by UpdateProgress;
        /// _progressStage is the last progress trigger index that was fired (0 means none).
        /// </summary>
        private float _progress;
        private int _progressStage;

        /// <summary>
        /// Stops Collected animations from stacking. Set when one starts; the _collectedComplete
        /// animation event clears it.
        /// </summary>
        public bool CollectionInProgress { get; private set; }

        /// <summary>
        /// Pending callback from ProcessTrigger, run and cleared by _TriggerEffect.
        /// </summary>
        protected System.Action _triggerCallback;
        protected bool _collectionWorldPostionCalculated = false;
        protected bool _spawnWorldPostionCalculated = false;
        protected Vector3 _collectionWorldPostion = Vector3.zero;
        protected Vector3 _spawnWorldPostion = Vector3.zero;
        public GameObject WidgetInfoPrefab;
        /// <summary>
        /// Projects the icon through the 3D camera to the screen, then back out through the 2D
        /// camera, giving a position in the 2D camera's world. The result is cached on first read,
        /// so later camera or icon moves are not reflected.
        /// </summary>
        public Vector3 CollectionWorldPostion
        {
            get
            {
                if (!_collectionWorldPostionCalculated)
                {
                    Vector3 posInScreen = View.Parent.Camera3D.WorldToScreenPoint(this.CollectionIcon.transform.position);
                    Vector3 posInWorld = View.Parent.Camera2D.ScreenToWorldPoint(posInScreen);
                    _collectionWorldPostion = posInWorld;
                    _collectionWorldPostionCalculated = true;
                }
                return _collectionWorldPostion;
            }
        }

        /// <summary>
        /// Same projection and caching as CollectionWorldPostion, using the spawn anchor.
        /// </summary>
        public Vector3 SpawnWorldPosition
        {
            get
            {
                if (!_spawnWorldPostionCalculated)
                {
                    Vector3 posInScreen = View.Parent.Camera3D.WorldToScreenPoint(this.SpawnWorldAnchor.transform.position);
                    Vector3 posInWorld = View.Parent.Camera2D.ScreenToWorldPoint(posInScreen);
                    _spawnWorldPostion = posInWorld;
                    _spawnWorldPostionCalculated = true;
                }
                return _spawnWorldPostion;
            }
        }

        public WidgetInfoView WidgetInfo { get; private set; }

        protected override void CustomDispose()
        {
            Animator = null;
        }

        protected override void InternalFactoryCreation()
        {
            this.Animator = GetComponent<Animator>();
            // Scale is uniform on all three axes. The character and meter get separate scale,
            // rotation and offset from instance data.
            this.transform.localScale = new Vector3(this.Widget.InstanceData.Scale, this.Widget.InstanceData.Scale, this.Widget.InstanceData.Scale);
            this.transform.localPosition = this.Widget.InstanceData.Offset;

            CharacterContainer.transform.localScale = this.Widget.InstanceData.CharScale;
            CharacterContainer.transform.eulerAngles = this.Widget.InstanceData.CharRotation;

            HudContainer.transform.localPosition = this.Widget.InstanceData.MeterOffset;
            HudContainer.transform.localScale = this.Widget.InstanceData.MeterScale;

            this.Amount = 0;
            this.AmountShowing = 0;

            GemData gemData = Match3Data.Gems[this.Widget.InstanceData.Goal.Name];
            // Stores the goal gem's colour as an int. This indexer runs before the ContainsKey
            // check below, so the goal name must exist in the gem table.
            this.Color = (int)gemData.Color;

            _progress = 0;

            // Find the correct gem to use for our spawn/target token.
            GemData artGemData = null;
            GemData goalGem = null;
            BlockerData blockerData = null;
            if ((this.Widget.InstanceData.Goal.Name != String.Empty) && Match3Data.Gems.ContainsKey(this.Widget.InstanceData.Goal.Name))
            {
                goalGem = Match3Data.Gems[this.Widget.InstanceData.Goal.Name];
            }

            // Spawn-type effects show the gem they spawn. Every other effect shows its target gem.
            if ((this.Widget.InstanceData.Effect == Match3.WidgetEffect.SpawnGems) || (this.Widget.InstanceData.Effect == Match3.WidgetEffect.SpawnWeightedBombs))
            {
                if ((this.Widget.InstanceData.SpawnGemName != String.Empty) && Match3Data.Gems.ContainsKey(this.Widget.InstanceData.SpawnGemName))
                {
                    artGemData = Match3Data.Gems[this.Widget.InstanceData.SpawnGemName];
                }
            }
            else
            {
                if ((this.Widget.InstanceData.TargetGemName != String.Empty) && Match3Data.Gems.ContainsKey(this.Widget.InstanceData.TargetGemName))
                {
                    artGemData = Match3Data.Gems[this.Widget.InstanceData.TargetGemName];
                }
            }
            // Each name has to be non-empty and present in its table; otherwise its sprite stays
            // null.
            if (this.Widget.InstanceData.SpawnBlockerName != String.Empty && Match3Data.Blockers.ContainsKey(this.Widget.InstanceData.SpawnBlockerName))
            {
                blockerData = Match3Data.Blockers[this.Widget.InstanceData.SpawnBlockerName];
            }

            Sprite target = null;
            Sprite spawn = null;
            Sprite blocker = null;

            if (goalGem != null)
            {
                target = View.Parent.Factory.CreateGoalSprite(goalGem.Model.Name);
            }

            if (artGemData != null)
            {
                spawn = View.Parent.Factory.CreateGoalSprite(artGemData.Model.Name);
            }

            if (blockerData != null)
            {
                blocker = View.Parent.Factory.CreateGoalSprite(blockerData.Model.Name);
            }


            // Each icon renderer is optional; a wired renderer gets the sprite even when that
            // sprite is null.
            if (CollectionIcon != null)
            {
                CollectionIcon.sprite = target;
            }

            if (EffectIcon != null)
            {
                EffectIcon.sprite = spawn;
            }

            if (BlockerIcon != null)
            {
                BlockerIcon.sprite = blocker;
            }

            if (WidgetInfoPrefab != null)
            {
                // The info panel is created under the HUD container so it follows the meter's
                // offset and scale.
                WidgetInfo = Instantiate(WidgetInfoPrefab, HudContainer.transform).GetComponent<WidgetInfoView>();
                if (WidgetInfo != null)
                {
                    WidgetInfo.Initialize(this.Widget.InstanceData.Effect, target, spawn, blocker,
                        this.Widget.InstanceData.InfoFlipHor,
                        this.Widget.InstanceData.InfoFlipVert,
                        this.Widget.InstanceData.InfoOffset);

                    // Only a Canvas on this widget's own object gets the 3D camera.
                    Canvas canvas = GetComponent<Canvas>();
                    if (canvas != null)
                    {
                        canvas.worldCamera = View.Parent.Camera3D;
                    }
                }
            }

            // With both amounts at zero, this shows the full goal on the countdown and moves the
            // arrow to zero.
            this.UpdateHud();
            CollectionInProgress = false;
        }

        public void TriggerIntro(bool showingFTUE)
        {
            // Without an intro only the character animator gets NoIntro; the widget's own Animator
            // is left untouched.
            if (this.Widget.Widget.Model.HasIntro == true)
            {
                this.Animator.SetTrigger(TRIGGER_INTRO);
                this.CharacterAnimator.SetTrigger("Intro");

                // The info panel is skipped while a first-time tutorial is showing.
                if ((showingFTUE == false) && (WidgetInfo != null))
                {
                    WidgetInfo.Show();
                }
            }
            else
            {
                this.CharacterAnimator.SetTrigger("NoIntro");
            }
        }

        public void UpdateHud()
        {
            // Clamping keeps the countdown at zero or above and progress at most 1. For example,
            // goal 10 with 4 showing gives "6" and progress 0.4.
            int amount = Math.Min(this.AmountShowing, this.GoalAmount);

            if (CountdownText != null)
            {
                CountdownText.text = (this.GoalAmount - amount).ToString();

                // Plays the generic complete sound whenever the countdown shows zero.
                if ((this.GoalAmount - amount) == 0)
                {
                    PlayGenericWidgetCompleteSFX();
                }
            }

            _progress = (float)amount / (float)this.GoalAmount;

            float lerpTime = Widget.InstanceData.MeterLerpTime;
            float amountToRotate = Widget.InstanceData.MeterFullRotation;

            // Tweens the arrow to an absolute local Z angle of progress × MeterFullRotation over
            // MeterLerpTime.
            LeanTween.rotateLocal(ArrowRotation, new Vector3(0.0f, 0.0f, _progress * amountToRotate), lerpTime);
        }

        public void ResetHud()
        {
            float lerpTime = Widget.InstanceData.MeterLerpTime;
            float amountToRotate = Widget.InstanceData.MeterFullRotation;

            // A relative turn of minus one full meter rotation, unlike the absolute angle
            // UpdateHud sets.
            LeanTween.rotateAround(ArrowRotation, Vector3.forward, -amountToRotate, lerpTime);

            // Runs after _TriggerEffectComplete has removed the goal, so the surplus shows; for
            // example, goal 10 and Amount 12 leave 2 and a countdown of "8".
            int amount = Math.Min(this.AmountShowing, this.GoalAmount);
            // As in UpdateHud, the countdown text is optional.
            if (CountdownText != null)
            {
                CountdownText.text = (this.GoalAmount - amount).ToString();
            }
        }

        public void NotifyCollectionStarted()
        {
            // Counts a collection as soon as it starts, before anything is shown; NotifyCollected
            // later shows it.
            this.Amount++;
        }

        public void NotifyCollected()
        {
            // The increment sound depends on the widget's name. An unknown name logs a warning and
            // plays nothing.
            switch (Widget.Widget.Name)
            {
                case "DaisyWidget":
                    GenericAudioPlayer.PlaySFX("SFX_widget_increment_daisy");
                    break;
                case "MiderelFireWidget":
                    GenericAudioPlayer.PlaySFX("SFX_widget_increment_miderel");
                    break;
                case "OzzyWidget":
                    GenericAudioPlayer.PlaySFX("SFX_widget_increment_ozzy");
                    break;
                default:
                    Debug.LogWarning($"Unhandled widget type. Sound will not play.");
                    break;
            }

            this.AmountShowing = Mathf.Min(this.Amount, this.GoalAmount);
            // UpdateHud must come first, because it refreshes _progress, which UpdateProgress
            // reads.
            this.UpdateHud();

            // Once the goal is reached, no Collected or progress animation is started here.
            if (this.AmountShowing < this.GoalAmount)
            {
                if (Widget.Widget.Model.UseProgressionVisuals)
                {
                    UpdateProgress();
                }
                else
                {
                    // A Collected animation already playing makes this one be skipped.
                    if (!CollectionInProgress)
                    {
                        this.Animator.SetTrigger(TRIGGER_COLLECTED);
                        this.CharacterAnimator.SetTrigger("Collected");
                        CollectionInProgress = true;
                    }
                }
            }
        }

        public void ProcessTrigger(System.Action triggerCallback)
        {
            // Only one callback is kept, so a second ProcessTrigger before _TriggerEffect replaces
            // the first.
            _triggerCallback = triggerCallback;

            this.Animator.SetBool(BOOL_TRIGGERED, true);
            this.CharacterAnimator.SetBool("Triggered", true);

            PlayWidgetCompleteSFX();
        }

        // Called externally
        public void ToggleInfoDialog()
        {
            if (WidgetInfo != null)
            {
                WidgetInfo.Toggle();
            }
        }

        // Called based on animation events

        public void _IntroComplete()
        {
        }

        public void _collectedComplete()
        {
            CollectionInProgress = false;
        }

        public void _TriggerEffect()
        {
            // Clearing the bool stops the triggered state from firing again. The callback is
            // nulled after use so it runs once; this event therefore has to follow a
            // ProcessTrigger.
            this.Animator.SetBool(BOOL_TRIGGERED, false);
            this.CharacterAnimator.SetBool("Triggered", false);
            _triggerCallback();
            _triggerCallback = null;
        }

        public void _TriggerEffectComplete()
        {
            if (WidgetFinishedEvent != null) WidgetFinishedEvent();

            // Clears any queued Collected trigger so a stale collection animation does not play
            // after the effect.
            this.Animator.ResetTrigger(TRIGGER_COLLECTED);
            this.CharacterAnimator.ResetTrigger("Collected");

            // A one-shot widget plays its outro. Otherwise the progress triggers are cleared, the
            // stage returns to 0 and the goal is taken off Amount, keeping any surplus for the
            // next cycle.
            if (this.Widget.InstanceData.TriggerOnce)
            {
                this.Animator.SetTrigger(TRIGGER_OUTRO);
                this.CharacterAnimator.SetTrigger("Outro");
            }
            else
            {
                this.Animator.ResetTrigger(TRIGGER_PROGRESS1);
                this.Animator.ResetTrigger(TRIGGER_PROGRESS2);
                this.Animator.ResetTrigger(TRIGGER_PROGRESS3);
                this.Animator.ResetTrigger(TRIGGER_PROGRESS4);
                this.Animator.SetTrigger(TRIGGER_RESET);
                this.CharacterAnimator.SetTrigger("Reset");
                _progressStage = 0;
                this.Amount -= this.GoalAmount;
                this.AmountShowing = this.Amount;
                ResetHud();
            }
        }

        private void UpdateProgress()
        {
            int tempStage = 0;
            // Scans the thresholds from highest to lowest and takes the first one at or below
            // progress. For example, thresholds [0.25, 0.5, 0.75] and progress 0.6 give stage 2;
            // below 0.25 the stage is 0.
            for (int i = Widget.Widget.Model.ProgressStageCount - 1; i >= 0; i--)
            {
                if (_progress >= Widget.Widget.Model.ProgressThreshold[i])
                {
                    tempStage = i + 1;
                    break;
                }
            }

            // A trigger fires only when the stage changes. Stage 0 and stages above 5 fire none.
            if (tempStage != _progressStage)
            {
                _progressStage = tempStage;

                switch (_progressStage)
                {
                    case 1:
                        this.Animator.SetTrigger(TRIGGER_PROGRESS1);
                        break;
                    case 2:
                        this.Animator.SetTrigger(TRIGGER_PROGRESS2);
                        break;
                    case 3:
                        this.Animator.SetTrigger(TRIGGER_PROGRESS3);
                        break;
                    case 4:
                        this.Animator.SetTrigger(TRIGGER_PROGRESS4);
                        break;
                    case 5:
                        this.Animator.SetTrigger(TRIGGER_PROGRESS5);
                        break;
                }
            }
        }

        private void PlayWidgetCompleteSFX()
        {
            // The complete sound depends on the widget's name. An unknown name logs a warning and
            // plays nothing.
            switch (Widget.Widget.Name)
            {
                case "DaisyWidget":
                    GenericAudioPlayer.PlaySFX("SFX_widget_complete_daisy");
                    break;
                case "MiderelFireWidget":
                    GenericAudioPlayer.PlaySFX("SFX_widget_complete_miderel");
                    break;
                case "OzzyWidget":
                    GenericAudioPlayer.PlaySFX("SFX_widget_complete_ozzy");
                    break;
                default:
                    Debug.LogWarning($"Unhandled widget type. Sound will not play.");
                    break;
            }
        }

        private void PlayGenericWidgetCompleteSFX()
        {
            // Played from UpdateHud whenever the countdown shows zero, separate from the
            // per-widget complete sound.
            GenericAudioPlayer.PlaySFX("SFX_widget_complete_generic");
        }
    }
}
