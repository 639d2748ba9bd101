/*
 * A MitosisApp whose CustomRun override logs a header and then runs the match-three JSON
 * validation.
 */
using UnityEngine;

namespace Mitosis.UnitTests.MatchThree
{
    public class TestMatchThreeApp : MitosisApp
    {
        private const int Alpha = 0;
        private const int Beta = 1;


        public TestMatchThreeApp()
        {
            
        }
        
        protected override void CustomRun()
        {
            Debug.Log("Running MatchThree Test");
            
            TestM3Json.Run();
        }
    }
}
