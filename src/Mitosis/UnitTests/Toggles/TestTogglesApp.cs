using UnityEngine;

namespace Mitosis.UnitTests.Toggles
{
    public class TestTogglesApp : MitosisApp
    {
        private const int Alpha = 0;
        private const int Beta = 1;


        public TestTogglesApp()
        {
            
        }
        
        /// <summary>
        /// Override hook from MitosisApp. Logs first and then runs the toggle checks, so their
        /// output follows this header.
        /// </summary>
        protected override void CustomRun()
        {
            Debug.Log("Running Toggles Test");

            BasicToggleTest.Run();
            ActionToggleTest.Run();
        }
    }
}
