/*
 * Holds the enums for a task's current status and final outcome, shared text labels, and
 * TimingProfile. TimingProfile times a task with one stopwatch split into a waiting part and an
 * execution part.
 */
using UnityEngine;
using System.Diagnostics;

//////////////////////////////////////////////
// public sealed class TaskUtil
//////////////////////////////////////////////

//
// This task utility class has enums and types used by
// all Task like classes.
//
namespace Mitosis
{
    public sealed class TaskUtil
    {
        public static readonly string STATE_NOT_FINISHED = "Not Finished";
        public static readonly string STATE_SUCCESSFUL   = "Successful";
        public static readonly string STATE_CANCELLED    = "Cancelled";
        
        public enum Status
        {
            ReadyToStart = 0,
            Waiting,
            Executing,
            Failing,
            Skipping,
            Cancelling,
            Finished,
        }

        public enum FinishingState
        {
            NotFinished = 0,

            Successful,
            Failure,
            Skipped,
            ChildFailure,
            Cancelled,
        }

        //
        // Time stamp when we begin execution, and track TimeSpans.
        //
        public class TimingProfile
        {
            /// <summary>
            /// Created by StartWaiting and dropped by TaskFinished, so StartExecution requires
            /// StartWaiting to have run first in each cycle.
            /// </summary>
            protected Stopwatch _stopwatch;

            public TimingProfile()
            {
                WaitingMs = 0;
                ExecutionMs = 0;
            }

            public long WaitingMs { get; protected set; }
            public long ExecutionMs { get; protected set; }
            

            public void StartWaiting()
            {
                WaitingMs = 0;
                ExecutionMs = 0;

                // First frame.
                if(_stopwatch == null)
                {
                    _stopwatch = new Stopwatch();
                }
                else
                {
                    _stopwatch.Reset();
                }
                
                _stopwatch.Start();
            }

            public void StartExecution()
            {
                // Start on a running stopwatch changes nothing, so the elapsed time so far is
                // taken as the waiting time.
                _stopwatch.Start();
                WaitingMs = _stopwatch.ElapsedMilliseconds;

            }

            public void TaskFinished()
            {
                if(_stopwatch != null)
                {
                    // Execution time is the total minus the waiting part: 120 ms elapsed with 5 ms
                    // waiting gives 115 ms. A second call finds no stopwatch and keeps these
                    // values.
                    ExecutionMs = _stopwatch.ElapsedMilliseconds - WaitingMs;
                    _stopwatch.Stop();
                    _stopwatch = null;
                }
            }
        }
    }
}
