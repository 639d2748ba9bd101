using System;
using System.Collections.Generic;

namespace Mitosis {
    // DependentTask
    //
    // Task that must complete all encapsulated (_depTasks) before running its own CustomExecute()
    //
    public class DependentTask : Task {

        protected List<ITask> _depTasks = null; // The list of dependent tasks that must be completed before us.
        protected AndToggle _depToggles = null; // Any toggles
        protected AndToggle _depComplete = null; // The aggregated collection of dependentTask toggles.

       
        protected float _totalWeight = 0f;

        // The constructor.
        // list - tasks that must complete before this one.
        public DependentTask(string name, params ITask[] list) : base(name, true) {
            Construct(list); // Aggregate the dependency toggles with an AndToggle.
        }

        // Constructor for just toggles
        //
        public DependentTask(string name, AndToggle toggles) : base(name, true) {
            _depToggles = toggles;
            Construct(null);
        }

        public DependentTask(string name, AndToggle toggles, params ITask[] list) : base(name, true) {
           _depToggles = toggles;
            Construct(list); // Aggregate the dependency toggles with an AndToggle.
        }

        // Aggregates the dependent tasks' finished flags and any toggles.
        protected void Construct(params ITask[] list) {
            if (list != null) {
                _depTasks = new List<ITask>(list);

                // One extra slot when toggles are combined with tasks.
                int count = _depToggles == null ? _depTasks.Count : _depTasks.Count + 1; // Make room for the _depToggles.
                List<Toggle> toggles = new List<Toggle>(count);

                for (int i = 0; i < _depTasks.Count; ++i) {
                    toggles.Add(_depTasks[i].FinishedFlag);
                    // Weights are summed for progress.
                    _totalWeight += _depTasks[i].ProgressWeight;
                }

                if (_depToggles != null) {
                    toggles.Add(_depToggles);
                }

                _depComplete = new AndToggle(toggles);
            } else {
                List<Toggle> toggles = new List<Toggle>(1);
                // Without a task list, the toggles must not be null.
                toggles.Add(_depToggles);
                _depComplete = new AndToggle(toggles);
            }
        }

        // Do not process us but subscribe to our inner dependentTasks
        public override void Start() {
            Status = TaskUtil.Status.Waiting;
            Profile.StartWaiting();
            // Subscribing before starting children means a child that finishes synchronously is
            // still observed.
            Subscribe();

            if (_depTasks != null) {
                for (int i = 0; i < _depTasks.Count; ++i) {
                    _depTasks[i].Start();
                }
            }

        }

        // Subscribe to the task progress and the dependency "toggle" (AndToggle of inner tasks).
        protected void Subscribe() {

            if (_depTasks != null) {
                for (int i = 0; i < _depTasks.Count; ++i) {
                    _depTasks[i].ProgressEvent += OnChildTaskProgress;
                }
            }

            _depComplete.ChangedEvent += OnDependeciesComplete;
        }

        // Undo subscriptions to the task progress and the dependency "toggle" (AndToggle of inner tasks).
        protected void Unsubscribe() {

            if (_depTasks != null) {
                for (int i = 0; i < _depTasks.Count; ++i) {
                    _depTasks[i].ProgressEvent -= OnChildTaskProgress;
                }
            }

            _depComplete.ChangedEvent -= OnDependeciesComplete;
        }

        protected void OnChildTaskProgress(ITask task) {
            UnityEngine.Debug.LogFormat("Task progress {0} {1}", task.Name, task.Progress );
        }

        protected void OnDependeciesComplete(Toggle toggle) {
            // Fires on any toggle change.
            Profile.StartExecution();
            Status = TaskUtil.Status.Executing;

            // Deferred a frame so completion callbacks finish before this task runs; a task cancelled
            // or failed in between does not run.
            Updater.ExecuteNextFrame( () => { if( Status == TaskUtil.Status.Executing ) CustomExecute(); } ); // Call custom execute on next update.
        }

    }
}
