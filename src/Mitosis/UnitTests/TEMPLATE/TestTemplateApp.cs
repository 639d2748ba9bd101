/*
 * A MitosisApp test app whose CustomRun override only logs a header line and runs no checks.
 */
using UnityEngine;

namespace Mitosis.UnitTests.TEMPLATE
{
    public class TestTemplateApp : MitosisApp
    {
        private const int Alpha = 0;
        private const int Beta = 1;


        public TestTemplateApp()
        {
            
        }
        
        protected override void CustomRun()
        {
            Debug.Log("Running TEMPLATE Test");
        }
    }
}
