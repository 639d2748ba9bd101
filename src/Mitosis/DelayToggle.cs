using System;
using UnityEngine;

//
// DelayToggle is used by the view layer to see if we should pause a few seconds before displaying something.
//
namespace Mitosis
{
    public class DelayToggle : Toggle
    {
        private System.Action   _animDoneCallback;              // the call back that we use to let a listener know that we are done with our animation.

        private double          _currentTime;                   // Time elapsed since the delay started.
        private UpdateableAction      _updateAction;

        public DelayToggle(float delay)
        {
            Delay = delay;
        }

        /// <summary>
        /// The toggle list is ignored; only the delay is kept.
        /// </summary>
        public DelayToggle(float delay, params Toggle[] list)
        {
            Delay = delay;
        }

        public float Delay { get; private set; }
        

        // OPERATIONS --

        public void StartDelay(System.Action callback)
        {
            this._animDoneCallback      = callback;                         // store the notification callback
            // Restarting while a delay is already running replaces the earlier update action.
            _currentTime                = 0;                                        // reset the timer
            if (_updateAction != null)
            {
                Updater.RemoveAction(_updateAction);
            }
            _updateAction = Updater.ExecuteUntilRemoved(OnUpdateDelay);
        }


        // IMPLEMENTATION --

        private void OnUpdateDelay()
        {
            // Scaled frame time is used, so a paused time scale pauses the delay too.
            _currentTime += Time.deltaTime;   // get the elapsed time for the time step

            // check to see if our time has elapsed.
            if (_currentTime >= Delay)
            {
                Updater.RemoveAction(_updateAction);
                _updateAction = null;
                this._animDoneCallback();
            }
        }

        protected override void Evaluate()
        {
        }
    }
}
