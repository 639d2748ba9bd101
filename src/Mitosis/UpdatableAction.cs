/*
 * Wraps a callback with a run count and a cycle time so Updater can call it on a schedule. The
 * base class adds each frame's delta to an accumulator and runs Execute once the cycle time is
 * reached. It reports completion when the count runs out, and Updater then removes and disposes
 * the action. UpdateableAction recycles disposed instances through a static pool; UpdatableAction1
 * carries one parameter and is always newly made.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Mitosis
{
    public abstract class BaseUpdatableAction<T> : DisposableObject, IUpdateable
    {
        public const int UPDATE_UNTIL_CANCELLED = -1;

        #region Global Fields
        protected T _action;
        protected int _count;
        protected float _cycleTimeSec;
        protected float _accumulatorSec;
        #endregion

        #region Protected Methods
        protected BaseUpdatableAction(T action, int count, float cycleTimeSec, bool isLateUpdate = false)
        {
            Populate(action, count, cycleTimeSec, isLateUpdate);
        }

        protected abstract void Execute();
        #endregion

        #region Public Properties
        public bool Enabled { get; set; }

        public bool IsLateUpdate { get; set; }
        #endregion

        #region Public Methods
        public void Populate(T action, int count, float cycleTimeSec, bool isLateUpdate)
        {
            _action = action;
            _count = count;
            _cycleTimeSec = cycleTimeSec;
            // Resetting the accumulator matters for pooled instances, which would otherwise carry
            // time left over from their previous use.
            _accumulatorSec = 0f;
            Enabled = true;
            IsLateUpdate = isLateUpdate;
        }

        // Update cpu sequence.
        //
        // @param deltaSec Time in seconds since last update cpu.
        // @return 'true' if the update cpu sequence has been marked as complete.
        public bool InternalUpdate(float deltaSec)
        {
            if (!Enabled)
            {
                return false;
            }

            _accumulatorSec += deltaSec;
            if (_accumulatorSec >= _cycleTimeSec)
            {
                // Subtracting rather than zeroing keeps the remainder: with a 0.5 s cycle and
                // deltas of 0.3 and 0.3, the action runs on the second update and keeps 0.1 toward
                // the next cycle. At most one execution happens per update, even if the delta
                // spans several cycles.
                _accumulatorSec -= _cycleTimeSec;
                Execute();
                if (_count == UPDATE_UNTIL_CANCELLED)
                {
                    // _count == -1 means execute until cancelled
                    return false;
                }
                _count--;
                // Returning true tells Updater to remove this action; a count of 3 returns true on
                // the third execution.
                return _count == 0;
            }
            return false;
        }

        protected override void CustomDispose()
        {
        }
        #endregion
    }

    // An action to be invoked a certain number of times at a specified cycle.
    //
    // @note: This is used by the update cpu manager which itself stands in for update cpu in the unity api.
    public class UpdateableAction : BaseUpdatableAction<Action>
    {
        #region Object Pool
        private static int STARTING_CAPACITY = 4;
        private static int MAX_CAPACITY = 32;
        /// <summary>
        /// Shared by all UpdateableAction instances; it holds at most MAX_CAPACITY (32) recycled
        /// objects.
        /// </summary>
        private static Stack<UpdateableAction> _pool = new Stack<UpdateableAction>(STARTING_CAPACITY);
        #endregion

        #region Protected Methods
        protected UpdateableAction(Action action, int exectionCount, float cycleTime, bool isLateUpdate = false)
            : base(action, exectionCount, cycleTime, isLateUpdate) { }

        protected override void CustomDispose()
        {
            if (_pool.Count < MAX_CAPACITY)
            {
                _pool.Push(this);
            }
        }

        protected override void Execute()
        {
            if (_action != null)
            {
                _action();
            }
        }
        #endregion

        #region Public Methods
        public static UpdateableAction Create(Action action, int exectionCount, float cycleTime, bool isLateUpdate = false)
        {
            // Reuse is skipped while Updater is running its lists. An instance disposed during the
            // current pass may still sit in that pass's working list, and this keeps it from being
            // refilled mid-pass.
            if (_pool.Count > 0 && !Updater.ProcesingAction)
            {
                UpdateableAction updatableAction = _pool.Pop();
                updatableAction.Populate(action, exectionCount, cycleTime, isLateUpdate);
                return updatableAction;
            }
            else
            {
                return new UpdateableAction(action, exectionCount, cycleTime, isLateUpdate);
            }
        }
        #endregion
    }

    // An action to be invoked a certain number of times at a specified cycle.
    public class UpdatableAction1<P1> : BaseUpdatableAction<Action<P1>>
    {
        #region Global Fields
        protected P1 _param1;

        #endregion

        #region Protected Methods
        protected UpdatableAction1(Action<P1> action, P1 param, int exectionCount, float cycleTime, bool isLateUpdate = false)
            : base(action, exectionCount, cycleTime, isLateUpdate)
        {
            _param1 = param;
        }

        protected override void Execute()
        {
            // Passes the parameter set at construction each time; Populate does not change it.
            _action(_param1);
        }

        public static UpdatableAction1<P1> Create(Action<P1> action, P1 param, int exectionCount,
            float cycleTime, bool isLateUpdate = false)
        {
            return new UpdatableAction1<P1>(action, param, exectionCount, cycleTime, isLateUpdate);
        }
        #endregion
    }
}
