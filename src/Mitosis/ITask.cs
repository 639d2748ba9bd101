using System;

namespace Mitosis
{
    // ITask
    //
    // The public surface of a unit of work that can be started, and that reports its progress and
    // how it finished.
    //
    public interface ITask
    {
        event Action<ITask> ProgressEvent;
        event Action<ITask> FinishedEvent;

        string Name { get; }
        TaskUtil.FinishingState FinishingState { get; }
        float Progress { get; }
        float ProgressWeight { get; set; }
        BoolToggle FinishedFlag { get; }

        void Start();
    }
}
