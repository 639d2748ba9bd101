/*
 * Passes name and weight plus fixed values to TestTest along with SimulateCancel, which logs the
 * task and calls Cancel on it.
 */
using UnityEngine;

namespace Mitosis.UnitTests.Tasks
{
    public class CancelTask : TestTest
    {
        public CancelTask(string name, float weight)
            : base(name, true, weight, 5, SimulateCancel)
        {
        }

        protected static void SimulateCancel(TestTest task)
        {
            Debug.LogFormat(">> SimulateCancel: {0} ", task);
            task.Cancel();
        }
    }
}
