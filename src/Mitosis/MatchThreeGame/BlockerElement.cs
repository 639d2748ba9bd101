/*
 * Models a blocker attached to a gem. Its hit points drop on fatigue and rise on spawn, capped at
 * the blocker data's MaxHp. Two counters run side by side: PendingHP is stepped at once by the
 * Apply*Pending methods, while HitPoints is the value that triggers destruction. A hit on
 * HitPoints may be deferred: a Chain or second Box on a gem whose Box is still alive subscribes to
 * that Box's DestroyedEvent and takes its hit one frame after the Box dies. When HitPoints reaches
 * zero, DestroyedEvent fires and board connectivity is refreshed, and every hit asks the state to
 * check the gem for matches.
 */
using System;
using static Mitosis.MatchThreeGame.Match3;

namespace Mitosis.MatchThreeGame
{
    public class BlockerElement : BoardElement
    {
        public event Action<BlockerElement> DestroyedEvent;

        public BlockerElement(BoardState state, string blockerName, GemElement gem, int hitPoints) : base(state)
        {
            Data = Match3Data.Blockers[blockerName];
            Gem = gem;

            HitPoints = hitPoints;
            PendingHP = hitPoints;
        }

        public BlockerElement(BoardState state, BlockerElement clone) : base(state, clone)
        {
            Data = clone.Data;

            HitPoints = clone.HitPoints;
            PendingHP = clone.PendingHP;
        }

        public BlockerData Data { get; private set; }
        public string Name { get { return Data.Name; } }
        public BlockerType Type { get { return Data.Type; } }
        public MobilityModifier Mobility { get { return Data.Model.Mobility; } }

        /// <summary>
        /// True when any bit of target is set in the data's Properties, so a mask of several
        /// properties matches if the blocker has at least one of them.
        /// </summary>
        public bool HasProperty(BlockerProperties target)
        {
            return (Data.Properties & target) != 0;
        }

        public GemElement Gem { get; private set; }

        public int HitPoints { get; private set; }

        public int PendingHP { get; private set; }

        protected override void CustomDispose()
        {
            Data = null;
            Gem = null;
        }

        /// <summary>
        /// Copies the Ruid and both hit counters from another blocker and binds to parentGem, so a
        /// copied board keeps identities while pointing at its own gem.
        /// </summary>
        public void CopyData(BlockerElement that, GemElement parentGem)
        {
            CopyData(that as BoardElement);

            Data = that.Data;
            Gem = parentGem;

            HitPoints = that.HitPoints;
            PendingHP = that.PendingHP;
        }

        public override BoardElement.TypeOfElement ElementType
        {
            get { return BoardElement.TypeOfElement.Blocker; }
        }

        public override bool IsOnboard
        {
            get { return true; }
        }

        /// <summary>
        /// Floors at zero, so a blocker already predicted dead stays at 0.
        /// </summary>
        public void ApplyPendingFatigue()
        {
            if (PendingHP > 0)
            {
                PendingHP--;
            }
        }

        public void ApplyFatigue()
        {
            if (HitPoints > 0)
            {
                // A Chain on a gem that still has a Box waits for that Box to be destroyed before
                // losing strength, and the hit is applied one frame later; the Box itself is hit
                // at once.
                if (Type == BlockerType.Box || Type == BlockerType.Chain)
                {
                    // Each call made while that Box is alive adds another handler, so each call
                    // still yields its own deferred hit.
                    if (Gem.Box != null && Gem.Box != this)
                    {
                        Gem.Box.DestroyedEvent += Box_DestroyedEvent;
                        return; // early return
                    }
                }

                DelayedApplyFatigue();
            }
        }

        /// <summary>
        /// Raises PendingHP by one up to MaxHp; with MaxHp 3 and PendingHP 3 nothing changes.
        /// </summary>
        public void ApplyPendingSpawn()
        {
            if (PendingHP < Data.MaxHp)
            {
                PendingHP++;
            }
        }

        public void ApplySpawn()
        {
            if (HitPoints < Data.MaxHp)
            {
                HitPoints++;
            }
        }

        private void Box_DestroyedEvent(BlockerElement obj)
        {
            // Unsubscribes first so each subscription delivers exactly one deferred hit.
            obj.DestroyedEvent -= Box_DestroyedEvent;

            Updater.ExecuteNextFrame(DelayedApplyFatigue);
        }

        private void DelayedApplyFatigue()
        {
            HitPoints--;
            // Connectivity is refreshed only when the blocker is actually destroyed.
            if (HitPoints == 0)
            {
                if (DestroyedEvent != null)
                {
                    // Raised before UpdateConnectivity, so Chains waiting on this Box queue their
                    // next-frame hit before connectivity is recomputed.
                    DestroyedEvent(this);
                }

                State.UpdateConnectivity();
            }
            State.NotifyCheckForDynamicMatch(Gem);
        }
    }
}
