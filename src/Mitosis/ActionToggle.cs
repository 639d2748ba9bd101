/*
 * Runs a caller-supplied action once, after an AndToggle built from the given toggles becomes
 * true, and then sets its own value to true. Construction either queues the action for the next
 * frame or subscribes to the AndToggle's changes. StartAction hands the action a completion
 * callback, and only calling that callback sets Value. Triggered marks that the action has
 * started; Executing marks that it has not yet reported completion.
 */
using System;
using System.Collections.Generic;
using Mitosis;

//
// ActionToggle waits for a group of toggles to become satisfied before running triggering an action.
// Once the action is ran the Value becomes true.
//
namespace Mitosis
{
    public class ActionToggle : BoolToggle
    {

        public ActionToggle(System.Action<System.Action> action, List<Toggle> list) : base(false)
        {
            AndTrigger = new AndToggle(list);
            Construct(action);
        }

        public ActionToggle(System.Action<System.Action> action, params Toggle[] list) : base(false)
        {
            AndTrigger = new AndToggle(list);
            Construct(action);
        }

        protected void Construct(System.Action<System.Action> action)
        {
            _action   = action;
            Triggered = false;
            Executing = false;

            // When the AndToggle already converts to true, the action is queued at once instead of
            // waiting for a change event.
            if (AndTrigger)
            {
                Updater.ExecuteNextFrame(StartAction);
            }
            else
            {
                AndTrigger.ChangedEvent += OnTriggerChanged;
            }
        }
        

        // PROPERTIES --
        protected AndToggle AndTrigger { get; private set; }


        // READ-ONLY --
        public bool Triggered { get; private set; }
        public bool Executing { get; private set; }


        // PROTECTED --

        protected System.Action<System.Action> _action;
 
        protected void OnTriggerChanged(Toggle toggle)
        {
            if (Triggered == false && toggle.Value)
            {
                // Unsubscribing before queuing stops later true changes from queuing StartAction a
                // second time, since Triggered stays false until the queued call runs.
                AndTrigger.ChangedEvent -= OnTriggerChanged;

                Updater.ExecuteNextFrame(StartAction);
            }
        }

        protected void StartAction()
        {
            Triggered = true;
            Executing = true;

            _action(OnActionComplete);
        }

        protected void OnActionComplete()
        {
            Executing = false;
            Value = true;
        }

        protected override void CustomDispose()
        {
            AndTrigger.ChangedEvent -= OnTriggerChanged;
            AndTrigger.Dispose();
            AndTrigger = null;
        }
    }
}
