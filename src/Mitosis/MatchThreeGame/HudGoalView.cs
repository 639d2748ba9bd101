/*
 * Displays one HUD goal counter: an icon and a remaining count that ticks down as pieces are
 * collected. HudView calls Populate with itself and the goal's index, and the view then reads its
 * starting amount, sprite and gem color through the parent's HudState and board model. Two
 * counters are kept. Amount drops when a collection starts and AmountShowing drops when it lands,
 * so the number on screen trails pieces still in flight. Carpet goals also listen for goal
 * completion, and CustomDispose removes that handler.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Mitosis.MatchThreeGame
{
    public class HudGoalView : DisposableBehaviour
    {
        /// <SUMMARY>
        /// Members
        /// </SUMMARY>
        static int TRIGGER_GOAL_PROGRESS = Animator.StringToHash("GoalProgress");
        static int TRIGGER_GOAL_COMPLETE = Animator.StringToHash("GoalComplete");
        public Image gemIcon;
        public TextMeshProUGUI CountText;

        /// <SUMMARY>
        /// Properties
        /// </SUMMARY>
        public HudView Parent { get; private set; }
        public int GoalIndex { get; private set; }
        /// <summary>
        /// HudState and Model both go through Parent, so they can only be read after Populate has
        /// set Parent and GoalIndex.
        /// </summary>
        public HudState HudState { get { return Parent.HudState; } }
        public GoalModel Model { get { return Parent.Model.Goals[GoalIndex]; } }
        public int Amount { get; private set; }
        public int AmountShowing { get; private set; }
        public int Color { get; private set; }
        public float GemScale { get; private set; }

        private bool _worldCollectionCalulated = false;
        private Vector3 _collectionWorldPostion = Vector3.zero;
        public Vector3 CollectionWorldPostion
        {
            get
            {
                // The icon's world position is computed on first read and cached. It is not
                // recomputed if the HUD moves later, and it is not reset when the view is
                // populated again.
                if (_worldCollectionCalulated == false)
                {
                    _collectionWorldPostion = gemIcon.GetComponent<RectTransform>().TransformPoint(Vector3.zero);
                    _worldCollectionCalulated = true;
                }
                return _collectionWorldPostion;
            }
        }

        public Animator Animator { get; private set; }

        /// <SUMMARY>
        /// Public methods
        /// </SUMMARY>
        public void Populate(HudView parent, int goalIndex)
        {
            // Dependencies
            Parent = parent;
            GoalIndex = goalIndex;

            // Retain the relevant information
            AmountShowing = HudState.GoalAmounts[GoalIndex].Value;
            Amount = AmountShowing;

            Animator = GetComponent<UnityEngine.Animator>();

            gameObject.SetActive(true);

            CountText.text = AmountShowing.ToString();

            Sprite sprite = Parent.Parent.Factory.CreateGoalSprite(Model);
            gemIcon.GetComponent<UnityEngine.UI.Image>().overrideSprite = sprite;

            // The scale is the icon's width times a global factor. For example, a 80-unit-wide
            // icon with HudGemScale 0.5 gives 40.
            GemScale = gemIcon.rectTransform.rect.width * Match3Data.Global.HudGemScale;

            // Only gem-based goals set Color, which HudView uses as the GoalByColor key. Relic and
            // carpet goals leave Color as it was.
            switch (Model.Type)
            {
                case Match3Constants.GoalType.CollectGems:
                case Match3Constants.GoalType.DropGems:
                case Match3Constants.GoalType.DestroyGems:
                    Color = (int)Match3Data.Gems[Model.Name].Model.Color;
                    break;
                case Match3Constants.GoalType.CollectRelics:
                    break;
                case Match3Constants.GoalType.Carpet:
                    // A carpet goal subscribes to every goal-complete event and filters by type in
                    // the handler.
                    HudState.GoalCompleteEvent += playCarpetCompleteSound;
                    break;
            }
        }

        protected override void CustomDispose()
        {
            // HudState goes through Parent, so this guard avoids a null dereference when the view
            // was never populated. Removing a handler that was never added is harmless for C#
            // events.
            if (Parent != null && Parent.HudState != null)
            {
                HudState.GoalCompleteEvent -= playCarpetCompleteSound;
            }
            Parent = null;
            Animator = null;

        }

        public void NotifyCollectionStarted()
        {
            // Unlike AmountShowing, this count has no lower bound and can go negative.
            Amount--;
        }

        public void NotifyCollected()
        {
            // The count is clamped at zero, so a collection after the goal is met still shows 0
            // and sets the complete flag again instead of counting below zero.
            AmountShowing = Mathf.Max(0, AmountShowing - 1);
            CountText.text = AmountShowing.ToString();
            if (AmountShowing == 0)
            {
                Animator.SetBool(TRIGGER_GOAL_COMPLETE, true);
            }
            else
            {
                Animator.SetTrigger(TRIGGER_GOAL_PROGRESS);
            }
            AudioController.Play(Match3Data.Global.AudioItemNames[Match3Data.Global.CollectSFX]);
        }

        /// <summary>
        /// Clears the progress trigger so a pending GoalProgress does not fire again after it has
        /// been handled.
        /// </summary>
        public void _HudProgressComplete()
        {
            Animator.ResetTrigger(TRIGGER_GOAL_PROGRESS);
        }

        public void playCarpetCompleteSound(Match3Constants.GoalType type)
        {
            // The handler receives every goal completion, so other goal types are ignored and only
            // carpets play the sound.
            if (type == Match3Constants.GoalType.Carpet)
            {
                GenericAudioPlayer.PlaySFX("SFX_carpet_complete");
            }
        }
    }
}
