using System;

namespace Mitosis
{
    // ITask
    //
    // The public surface of a unit of work that can be started, cancelled and reset, and that reports
    // its progress and how it finished.
    //
    public interface ITask
    {
        event Action<ITask> ProgressEvent;
        event Action<ITask> FinishedEvent;

        string Name { get; }
        TaskUtil.Status Status { get; }
        TaskUtil.FinishingState FinishingState { get; }
        string FinishingMessage { get; }
        float Progress { get; }
        float ProgressWeight { get; set; }
        bool IsRequired { get; set; }
        TaskUtil.TimingProfile Profile { get; }
        BoolToggle FinishedFlag { get; }

        void Start();
        void Cancel();
        void Reset();
    }
}
