using System;
using System.Collections.Generic;
using UnityEngine;

namespace Mitosis {

    // Updater
    //
    // Updater manages the enabling and disabling of updates, and the update time.
    // Many "updateable" components can add themselves to Updater's action lists. The options for action execution are:
    // ExecuteNextFrame, ExecuteDelayed, ExecuteUntilRemoved, ExecuteCyclic, ExecuteCyclicUntilRemoved.
    // Actions are executed once per frame in the order in which they were added.
    //
    public class Updater : MonoBehaviour {
        public enum ChronoStyle { Unlimited, Limited, Fixed };   // Time management style

        public static ChronoStyle TimeStyle { get; set; }        // How we deal with time.
        public static float TimeThreshold { get; private set; }  // This is the threshold in seconds between successive updates, if the time since the last update is greater than this threshold then threshold will be used.
        public static bool Enabled { get; set; }                 // Updater enable/disable
        /// <summary>
        /// True during ProcessActions, including its removals. UpdateableAction.Create reads it.
        /// </summary>
        public static bool ProcesingAction { get; protected set; }

        public const float DEFAULT_TIME_THRESHOLD_SEC = 1f / 60f;
        private static int STARTING_CAPACITY = 16;       // Start capacity for _actions and _lateActions
        private static int MAX_ACTIONS_PER_FRAME = 128;  // Limit the # of actions updated per frame.
        private static bool _initialized = false;        // If true _actions and _lateActions exist

        private static List<IUpdateable> _actions;
        private static List<IUpdateable> _lateActions;
        private static List<IUpdateable> _actionsThisFrame;
        private static List<IUpdateable> _finishedActions;

        public void Initialize(ChronoStyle timeStyle = ChronoStyle.Unlimited, float timeThreshold = DEFAULT_TIME_THRESHOLD_SEC) {
            // Calling Initialize again drops every queued action. Those actions are neither run
            // nor disposed, so they do not return to the pool.
            Uninitialize();

            _initialized = true;
            _actions = new List<IUpdateable>(STARTING_CAPACITY);
            _lateActions = new List<IUpdateable>(STARTING_CAPACITY);
            _finishedActions = new List<IUpdateable>(STARTING_CAPACITY);
            // Capacity equals the per-frame cap, so the snapshot list never has to grow.
            _actionsThisFrame = new List<IUpdateable>(MAX_ACTIONS_PER_FRAME);

            TimeStyle = timeStyle;
            TimeThreshold = timeThreshold;
            Enabled = true;
        }

        // Uninitialize
        // clean up the action lists and make sure we don't try to do any updates.
        public void Uninitialize() {
            if (_initialized) {
                _actions.Clear();
                _lateActions.Clear();
                _finishedActions.Clear();

                _initialized = false;
            }

            // Set even when never initialized, so ProcessActions returns early instead of touching
            // null lists.
            Enabled = false;
        }

        // Reset
        // Nuke everything and start over.
        public void Reset() {
            // Queued actions are discarded. Time settings return to Unlimited with a 1/60 s
            // threshold.
            Uninitialize();
            Initialize(); // use defaults.
        }

        /// <summary>
        /// Update runs _actions; LateUpdate runs _lateActions after every Update in the frame.
        /// </summary>
        private void Update() {
            ProcessActions(_actions);
        }

        private void LateUpdate() {
            ProcessActions(_lateActions);
        }

        // Processes updatable actions from list.
        // list     - list of actions to update (iterate).
        protected void ProcessActions(List<IUpdateable> list) {
            // While disabled, no time accumulates, so pending delays pause rather than catch up.
            if (!Enabled || list.Count == 0) {
                return;
            }

            ProcesingAction = true;

            // At most MAX_ACTIONS_PER_FRAME (128) entries from the front of the list run each
            // frame; with 200 queued, entries 128 to 199 wait until earlier ones are removed.
            int actionCount = list.Count < MAX_ACTIONS_PER_FRAME ? list.Count : MAX_ACTIONS_PER_FRAME;

            // Update the number of actions indicated.
            for (int i = 0; i < actionCount; i++) {
                // The snapshot lets callbacks add actions during this pass without changing the
                // set being iterated; new ones first run next frame.
                _actionsThisFrame.Add(list[i]);
            }

            // One delta is taken per pass so every action in the frame advances by the same time.
            float delta = GetTimeDelta();
            // A disabled action in the snapshot returns false and stays queued.
            for (int i = 0; i < _actionsThisFrame.Count; i++) {
                IUpdateable act = _actionsThisFrame[i];
                if (act.InternalUpdate(delta)) {
                    // Removal is deferred until after the loop so the snapshot is not disturbed by
                    // list changes made mid-iteration.
                    _finishedActions.Add(act); // Remove self when execute count reached and isn't persistent (negative).
                }
            }
            _actionsThisFrame.Clear();

            for (int i = 0; i < _finishedActions.Count; i++) {
                // RemoveAction disposes only if the action was still in a list, so an action
                // already removed by its own callback is not disposed twice.
                RemoveAction(_finishedActions[i]); // Now Updater can remove them with a single foreach.
            }
            // Cleared each pass so a finished action is removed only once.
            _finishedActions.Clear();
            ProcesingAction = false;
        }

        // Returns delta time to use for updating actions for the current game frame.
        private float GetTimeDelta() {
            float delta = 0.0f;
            switch (TimeStyle) {
                case ChronoStyle.Unlimited:
                    // Unlimited passes Time.deltaTime straight through, so a long hitch makes
                    // timers jump forward by the whole gap.
                    delta = Time.deltaTime; // Use real time.
                    break;
                case ChronoStyle.Limited:
                    // Limited caps each step; with the default threshold of 1/60 s, a 0.1 s frame
                    // advances actions by only about 0.0167 s.
                    delta = Math.Min(Time.deltaTime, TimeThreshold); // Real time with limit.
                    break;
                case ChronoStyle.Fixed:
                    // Fixed ignores real frame time; action timing then scales with frame rate.
                    delta = TimeThreshold; // Fixed delta.
                    break;
            }
            return delta;
        }

        //
        // The "ExecuteXxxxxx" methods provide a convenient way to add UpdatableActions to Updater,
        // these can be used in-place or stored in the persistent actions of Updatable.
        //

        // ExecuteNextFrame
        // Wraps action in an UpdateableAction and adds it to the Updatable's ctions List, executes once, next frame.
        public static UpdateableAction ExecuteNextFrame(System.Action action) {
            // A count of 1 with a zero cycle runs once on the first processed frame.
            UpdateableAction nfAction = UpdateableAction.Create(action, 1, 0f);
            AddAction(nfAction);
            return nfAction;
        }

        // ExecuteDelayed
        // Wraps action in an UpdateableAction and adds it to the Updatable's ctions List, executes after delay.
        public static UpdateableAction ExecuteDelayed(System.Action action, float delayTimeSec) {
            // A delay of 0 behaves like ExecuteNextFrame. Under Fixed style at 1/60 s, a 10 s
            // delay takes 600 frames.
            UpdateableAction dlAction = UpdateableAction.Create(action, 1, delayTimeSec);
            AddAction(dlAction);
            return dlAction;
        }

        // ExecuteUntilRemoved
        // Wraps action in an UpdateableAction and adds it to the Updatable's ctions List, executes continuously until removed.
        public static UpdateableAction ExecuteUntilRemoved(System.Action action) {
            // A negative count keeps the action running every frame until RemoveAction is called.
            UpdateableAction urAction = UpdateableAction.Create(action, UpdateableAction.UPDATE_UNTIL_CANCELLED, 0f); // lateUpdate = false
            AddAction(urAction);
            return urAction;
        }

        // ExecuteCyclic
        // Wraps action in an UpdateableAction and adds it to the Updatable's ctions List, executes at indicated intervals.
        public static UpdateableAction ExecuteCyclic(System.Action action, int exectionCount, float cycleTimeSec) {
            // For example, count 3 with a 0.5 s cycle fires at about 0.5, 1.0 and 1.5 s, then is
            // removed. It fires at most once per frame, even if a frame is longer than the cycle.
            UpdateableAction cyAction = UpdateableAction.Create(action, exectionCount, cycleTimeSec);
            AddAction(cyAction);
            return cyAction;
        }

        // ExecuteCyclic
        // Wraps action in an UpdateableAction and adds it to the Updatable's list, executes at indicated intervals until removed.
        public static UpdateableAction ExecuteCyclicUntilRemoved(System.Action action, float cycleTimeSec) {
            // Negative count with a cycle time fires every cycleTimeSec until removed.
            UpdateableAction cuAction = UpdateableAction.Create(action, UpdateableAction.UPDATE_UNTIL_CANCELLED, cycleTimeSec);
            AddAction(cuAction);
            return cuAction;
        }

        // AddAction
        // Adds arbitrary IUpdateable to appropriate actions list.
        public static void AddAction(IUpdateable action) {
            // The lists are created only by Initialize; calling this before then uses null lists.
            if (action.IsLateUpdate) {
                _lateActions.Add(action);
            } else {
                _actions.Add(action);
            }
        }

        // RemoveAction
        // Removes arbitrary IUpdateable from the update lists
        public static void RemoveAction(IUpdateable action) {
            // IsLateUpdate must not change while the action is queued, or removal searches the
            // wrong list.
            if (action.IsLateUpdate) {
                // Enabled and Dispose apply only when the action was actually in the list, so
                // removing an absent action is a no-op.
                if (_lateActions.Remove(action)) {
                    action.Enabled = false;
                    // For an UpdateableAction, Dispose returns it to the pool, so callers must
                    // drop their reference.
                    action.Dispose();
                }
            } else {
                if (_actions.Remove(action)) {
                    action.Enabled = false;
                    action.Dispose();
                }
            }
        }
    }
}
