/*
 * Provides the lifecycle shared by tasks: a Status that moves from ReadyToStart through Executing,
 * Failing or Cancelling to Finished, and a FinishingState that records how it ended. Start, Cancel
 * and Fail only set a pending finishing state and hand control to the CustomExecute or
 * CustomTerminate hooks. The outcome is published when MarkAsFinished copies the pending state,
 * sets FinishedFlag and raises FinishedEvent. Subclasses override the hooks and must eventually
 * reach MarkAsFinished, since the base hooks simply call it.
 */
using System;
using UnityEngine;

//////////////////////////////////////////////
// public class Task : ITask
//////////////////////////////////////////////

//
// The basic task implementation.
//
namespace Mitosis
{
    public class Task : ITask
    {
        /// <summary>
        /// Outcome to publish on MarkAsFinished; Start sets it to Successful, and Cancel or Fail
        /// overwrite it before termination.
        /// </summary>
        protected TaskUtil.FinishingState _pendingFinishingState;

        // CONSTRUCTORS / INITIALIZATION --

        public Task(string name, bool required=true, float progressWeight=1)
        {
            Name           = name;

            Status = TaskUtil.Status.ReadyToStart;

            FinishingState   = TaskUtil.FinishingState.NotFinished;
            FinishingMessage = TaskUtil.STATE_NOT_FINISHED;

            _pendingFinishingState = TaskUtil.FinishingState.NotFinished;

            // Toggle form of completion, set true in MarkAsFinished and false again by Reset.
            FinishedFlag     = new BoolToggle();
            FinishedFlag.SetValue(false);

            Progress = 0;
            ProgressWeight = progressWeight;

            IsRequired       = required;

            Profile = new TaskUtil.TimingProfile();
        }


        // PROPERTIES --
        
        public BoolToggle FinishedFlag { get; protected set; }


        // IMPLEMENTATION --
        
        public event Action<ITask> ProgressEvent;
        public event Action<ITask> FinishedEvent;
        
        public string Name { get; protected set; }
        public TaskUtil.Status Status { get; protected set; }

        public TaskUtil.FinishingState FinishingState { get; protected set; }
        public string FinishingMessage { get; protected set; }

        public float Progress { get; protected set; }
        public float ProgressWeight { get; set; }

        public bool IsRequired { get; set; }

        // Debugging
        public TaskUtil.TimingProfile Profile { get; protected set; }

        //
        // Begins task execution.
        //
        public virtual void Start()
        {
            // The two profile calls run back to back, so WaitingMs is close to zero when a task is
            // started directly.
            Profile.StartWaiting();
            Profile.StartExecution();

            Status = TaskUtil.Status.Executing;

            // Will get overridden if custom execution fails.
            _pendingFinishingState = TaskUtil.FinishingState.Successful;

            // CustomExecute runs on the next frame, and only if the task is still Executing, so a
            // Cancel or Fail in the meantime keeps it from running.
            Updater.ExecuteNextFrame(() =>
            {
                if (Status == TaskUtil.Status.Executing)
                {
                    CustomExecute();
                }
            });
        }

        //
        // Cancels the task
        //
        public virtual void Cancel()
        {
            // Only ReadyToStart, Waiting and Executing tasks react; a task that is already
            // failing, cancelling or finished ignores Cancel. A task that never started finishes
            // at once as Cancelled.
            switch (Status)
            {
                case TaskUtil.Status.ReadyToStart:
                    // Never executed no special termination logic needed.

                    Status = TaskUtil.Status.Cancelling;
                    _pendingFinishingState = TaskUtil.FinishingState.Cancelled;

                    MarkAsFinished();
                    break;

                case TaskUtil.Status.Waiting:
                    Status = TaskUtil.Status.Cancelling;
                    _pendingFinishingState = TaskUtil.FinishingState.Cancelled;

                    CustomTerminate(false);
                    break;

                case TaskUtil.Status.Executing:
                    Status = TaskUtil.Status.Cancelling;
                    _pendingFinishingState = TaskUtil.FinishingState.Cancelled;

                    CustomTerminate(true);
                    break;
            }
        }

        //
        // Resets the task to its original state.
        //
        public virtual void Reset()
        {
            // Events, IsRequired, ProgressWeight and Profile are kept, so the same instance can be
            // started again with its listeners.
            Status = TaskUtil.Status.ReadyToStart;

            FinishingState   = TaskUtil.FinishingState.NotFinished;
            FinishingMessage = TaskUtil.STATE_NOT_FINISHED;

            _pendingFinishingState = TaskUtil.FinishingState.NotFinished;

            FinishedFlag.SetValue(false);

            Progress = 0;

            CustomReset();
        }


        // TEMPLATE METHODS --

        //
        // Execute custom logic here.
        //
        protected virtual void CustomExecute()
        {
            MarkAsFinished();
        }

        //
        // Terminate custom logic here.
        //
        protected virtual void CustomTerminate(bool executing)
        {
            MarkAsFinished();
        }

        //
        // Reset custom logic here.
        //
        protected virtual void CustomReset()
        {
        }


        // UTILS --

        //
        // call when there is an error which should stop the entire task.
        // This will terminate the custom task.
        //
        protected void Fail(string errorMessage)
        {
            // An optional task ends as Skipped rather than Failure.
            TaskUtil.FinishingState targetFinishState = IsRequired ? TaskUtil.FinishingState.Failure : TaskUtil.FinishingState.Skipped;

            // Fail has no effect outside Waiting and Executing, so a second Fail, or a Fail after
            // MarkAsFinished, keeps the first outcome.
            switch (Status)
            {
                case TaskUtil.Status.Waiting:
                    Status = TaskUtil.Status.Failing;

                    _pendingFinishingState = targetFinishState;
                    CustomTerminate(false);
                    break;

                case TaskUtil.Status.Executing:
                    Status = TaskUtil.Status.Failing;

                    _pendingFinishingState = targetFinishState;
                    CustomTerminate(false);
                    break;
            }
        }

        //
        // Cleanly fire a progress event.
        //
        protected void FireProgressEvent(float zeroToOne)
        {
            // Progress is stored even when no listener is subscribed.
            Progress = zeroToOne;
            if (ProgressEvent != null)
            {
                ProgressEvent(this);
            }
        }

        //
        // Cleanly finish off the task.
        //
        protected void MarkAsFinished()
        {
            // FinishedFlag and Status are updated before FinishedEvent fires, so listeners see the
            // finished state; calling this again raises the event again.
            Status = TaskUtil.Status.Finished;
            FinishingState = _pendingFinishingState;
            
            Profile.TaskFinished();

            FinishedFlag.SetValue(true);

            if(FinishedEvent != null)
            {
                FinishedEvent(this);
            }
        }

        public override string ToString()
        {
            return string.Format("{0} [Status:{1}, Finish:{2}]", Name, Status, FinishingState);
        }
    }
}
