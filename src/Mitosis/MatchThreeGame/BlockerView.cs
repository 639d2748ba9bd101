using System;
using UnityEngine;

namespace Mitosis.MatchThreeGame
{
    /// <summary>
    /// Ice, chain or box over a gem. Fatigue plays at once and reports complete; when the model
    /// blocker is destroyed a box reveals and then frees its contents, a chain frees its gem, and
    /// every blocker reports destroyed. Disposing removes the object.
    /// </summary>
    [RequireComponent(typeof(Animator))]
    public class BlockerView : BaseElementView
    {
        private static int TRIGGER_FATIGUE = Animator.StringToHash("Fatigue");
        private static int TRIGGER_DESTROY = Animator.StringToHash("Destroy");
        private static int TRIGGER_UNBOX = Animator.StringToHash("Unbox");
        private const string INT_HP = "HP";

        public event Action<BlockerView> DestroyedEvent;
        public event Action<BlockerView> FatigueCompleteEvent;
        public event Action<BlockerView> BoxRevealContentsEvent;
        public event Action<BlockerView> BoxMobilizeContentsEvent;

        public BlockerElement Blocker { get { return Element as BlockerElement; } }
        public Animator Animator { get; private set; }

        protected override void InternalFactoryCreation()
        {
            Animator = GetComponent<Animator>();
            Animator.SetInteger(INT_HP, Blocker.HitPoints);
            Blocker.DestroyedEvent += OnBlockerDestroyed;
        }

        protected override void CustomDispose()
        {
            if (Blocker != null)
            {
                Blocker.DestroyedEvent -= OnBlockerDestroyed;
            }
            Animator = null;
            Destroy(gameObject);
        }

        public void ApplyFatigue()
        {
            Animator.SetInteger(INT_HP, Blocker.PendingHP);
            Animator.SetTrigger(TRIGGER_FATIGUE);
            if (FatigueCompleteEvent != null) FatigueCompleteEvent(this);
        }

        /// <summary>
        /// Shows a blocker that a box over it kept hidden.
        /// </summary>
        public void UnboxBlocker()
        {
            gameObject.SetActive(true);
            Animator.SetTrigger(TRIGGER_UNBOX);
        }

        private void OnBlockerDestroyed(BlockerElement blocker)
        {
            Animator.SetTrigger(TRIGGER_DESTROY);
            if (blocker.Type == Match3.BlockerType.Box && BoxRevealContentsEvent != null) BoxRevealContentsEvent(this);
            if (blocker.Type != Match3.BlockerType.Ice && BoxMobilizeContentsEvent != null) BoxMobilizeContentsEvent(this);
            if (DestroyedEvent != null) DestroyedEvent(this);
        }
    }
}
