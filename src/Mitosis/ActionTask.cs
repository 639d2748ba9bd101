using System;

namespace Mitosis {
   
    // ActionTask
    //
    // Task that encapulates an action to perform when the _executionProxy System.Action is invoked.
    //
    // Example: FadeInIntialUI task invokes FadeInIntialUI callback which ends with a call to ExecutionComplete with
    // either success or failure.
    //
    public class ActionTask : Task {

        protected Action<ActionTask> _executionProxy; // ActionTask instances include an action to execute.


        // The constructor.
        // executionProxy  - a callback function that is invoked to perform some task.
        // required        - if false this task is ignored and will be reported as successful.
        public ActionTask(string name, Action<ActionTask> executionProxy, bool required = true, float progressWeight = 1f)
            : base(name, required, progressWeight) {
            _executionProxy = executionProxy;
        }

        // Call the executionProxy callback function.
        protected override void CustomExecute() {
            // The proxy must call ExecutionComplete eventually or the task never finishes.
            _executionProxy(this);
        }

        // ExecutionComplete
        // Call this from an execution proxy to indicate completion.
        public void ExecutionComplete(bool success, string errorMessage = "") {
            if (success) {
                MarkAsFinished();
            } else {
                Fail(String.Format("ActionTask {0} failed: {1}", Name, errorMessage));
            }

            // Dropped after completion so a second execution throws.
            _executionProxy = null;
        }

        // NO-OP : ActionTask's cannot be cancelled.
        //
        public void Cancel() {
            UnityEngine.Debug.LogErrorFormat("ActionTasks are not cancellable: {0}", Name);
        }


        // NO-OP : ActionTask cannot be reset.
        //
        public void Reset() {
            UnityEngine.Debug.LogErrorFormat("ActionTasks cannot be reset: {0}", Name);
        }

    }
}
