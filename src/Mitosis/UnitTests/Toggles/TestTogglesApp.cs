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
        /// Override hook from MitosisApp. This test app only logs its name.
        /// </summary>
        protected override void CustomRun()
        {
            Debug.Log("Running Toggles Test");
        }
    }
}
