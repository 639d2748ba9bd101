/*
 * Times a chain of delayed steps with one shared Stopwatch. Each Run step stores the callback it
 * receives and asks Updater to invoke its matching Complete method after a delay of 1, 2, 3, or 1
 * for the final step. The Complete method logs the elapsed milliseconds and then invokes the
 * stored callback. Run logs the expected start order and creates and starts the watch, so it has
 * to run before any step reads the elapsed time.
 */
using System;
using System.Diagnostics;
using UnityEngine;
using Debug = UnityEngine.Debug;

namespace Mitosis.UnitTests.Toggles
{
    static class ActionToggleTest
    {
        const int Alpha = 0;
        /// <summary>
        /// Each step keeps its own callback slot, so differently numbered steps can be pending at
        /// once. Starting the same step again before it completes overwrites its slot.
        /// </summary>
        static Action Callback1;
        static Action Callback2;
        static Action Callback3;
        static Action CallbackF;
        /// <summary>
        /// Shared by every step. It stays null until Run, so a step started earlier throws on
        /// ElapsedMilliseconds.
        /// </summary>
        static Stopwatch Watch;

        public static void Run()
        {
            Debug.LogFormat("Running ActionToggleTest Test");
            
            Debug.LogFormat("Start 1 = true, One Should Start");
            Debug.LogFormat("Start 2 = true, Two,Three Should Start");

            Watch = new Stopwatch();
            Watch.Start();
        }
        
        static void RunOne(Action callback)
        {
            Debug.LogFormat("Run: One {0}", Watch.ElapsedMilliseconds);
            Callback1 = callback;
            Updater.ExecuteDelayed(RunOneComplete, 1);
        }
        
        static void RunTwo(Action callback)
        {
            Debug.LogFormat("Run: Two {0}", Watch.ElapsedMilliseconds);
            Callback2 = callback;
            Updater.ExecuteDelayed(RunTwoComplete, 2);
        }
        
        static void RunThree(Action callback)
        {
            Debug.LogFormat("Run: Three {0}", Watch.ElapsedMilliseconds);
            Callback3 = callback;
            Updater.ExecuteDelayed(RunThreeComplete, 3);
        }
        
        static void RunFinal(Action callback)
        {
            Debug.LogFormat("Run: Final {0}", Watch.ElapsedMilliseconds);
            CallbackF = callback;
            Updater.ExecuteDelayed(RunFinalComplete, 1);
        }

        static void RunOneComplete()
        {
            Debug.LogFormat("Run: One {0}", Watch.ElapsedMilliseconds);
            Callback1();
        }

        static void RunTwoComplete()
        {
            Debug.LogFormat("Run: Two {0}", Watch.ElapsedMilliseconds);
            Callback2();
        }
        
        static void RunThreeComplete()
        {
            Debug.LogFormat("Run: Three {0}", Watch.ElapsedMilliseconds);
            Callback3();
        }

        static void RunFinalComplete()
        {
            Debug.LogFormat("Run: Final {0}", Watch.ElapsedMilliseconds);
            CallbackF();
        }
    }
}
