using System;

namespace Mitosis.UnitTests.Tasks
{
    /// <summary>
    /// A task for the task checks: once started it waits the given number of frames, then hands itself
    /// to its action, and finishes unless the action already ended it (e.g. by cancelling).
    /// </summary>
    public class TestTest : Task
    {
        private readonly int _frames;
        private readonly Action<TestTest> _action;
        private UpdateableAction _pending;
        private int _framesRun;

        public TestTest(string name, bool required, float weight, int frames, Action<TestTest> action)
            : base(name, required, weight)
        {
            _frames = frames;
            _action = action;
        }

        protected override void CustomExecute()
        {
            _pending = Updater.ExecuteCyclic(RunAction, _frames, 0f);
        }

        private void RunAction()
        {
            if (++_framesRun < _frames)
            {
                return;
            }
            _pending = null;
            _action(this);
            if (Status == TaskUtil.Status.Executing)
            {
                MarkAsFinished();
            }
        }

        protected override void CustomTerminate(bool executing)
        {
            if (_pending != null)
            {
                Updater.RemoveAction(_pending);
                _pending = null;
            }
            MarkAsFinished();
        }
    }
}
