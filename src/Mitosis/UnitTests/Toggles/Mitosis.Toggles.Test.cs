/*
 * Exercises the toggle types against two shared observable values. Run calls its steps in order:
 * BoolToggle conversions, a table of numeric comparisons, a two-tier tree of And, Or, Xor and Not
 * toggles driven by flipping two inputs, and a second group step. Each comparison row builds a
 * toggle over ObsInt or ObsFloat and assigns three values in turn. It reports through
 * CheckComparison, which logs an error only when the toggle's Value differs from the expected
 * result. Passing checks log nothing, so a run with no mismatch shows only the progress lines.
 */
using UnityEngine;
using Debug = UnityEngine.Debug;

namespace Mitosis.UnitTests.Toggles
{
    static class BasicToggleTest
    {
        const int Alpha = 0;
        
        /// <summary>
        /// Shared by every int row: each row's toggle watches this same observable, and its value
        /// carries over from one row to the next.
        /// </summary>
        static ObservableValue<int> ObsInt = new ObservableValue<int>();
        static ObservableValue<float> ObsFloat = new ObservableValue<float>();
        
        public static void Run()
        {
            Debug.LogFormat("Running BasicToggleTest Test");
                
            TestOperators();
            TestComparisons();
            TestGroupToggles();
            TestGroupToggles2();
        }
        
        private static void TestOperators()
        {
            Debug.LogFormat("Testing operators...");
            
            // BoolToggle is built from an initial bool, and the cast below shows it converts
            // explicitly to bool.
            BoolToggle T = new BoolToggle(true);
            BoolToggle F = new BoolToggle(false);

            BoolToggle TT = T;
            bool B = (bool) T;
            
            Debug.LogFormat("Testing operators complete.");
        }
        
        private static void TestComparisons()
        {
            Debug.LogFormat("Testing comparisons...");

            // Each row gives a comparison type, a low bound and a high bound, then three value and
            // expected-result pairs checked in order. For example, Greater with low 10 expects 5
            // false, 15 true and 10 false. The high bound matters only for the two Between types.
            IntCompTest(Core.NumericComparision.Equal,              10, 10, 5,    false,  15,   false, 10, true);
            IntCompTest(Core.NumericComparision.NotEqual,           10, 10, 5,    true,   15,   true,  10, false);
            IntCompTest(Core.NumericComparision.Greater,            10, 10, 5,    false,  15,   true,  10, false);
            IntCompTest(Core.NumericComparision.GreaterOrEqual,     10, 10, 5,    false,  15,   true,  10, true);
            IntCompTest(Core.NumericComparision.Lesser,             10, 10, 5,    true,   15,   false, 10, false);
            IntCompTest(Core.NumericComparision.LesserOrEqual,      10, 10, 5,    true,   15,   false, 10, true);
            // The Between rows use the range -10 to 10. Here -11 and 11 fall outside and 5 falls
            // inside, so both modes agree.
            IntCompTest(Core.NumericComparision.BetweenInclusive,  -10, 10, -11,  false,  11,   false,  5, true);
            IntCompTest(Core.NumericComparision.BetweenExclusive,  -10, 10, -11,  false,  11,   false,  5, true);
            // Values exactly on the bounds tell the two modes apart: -10 and 10 count as in range
            // for BetweenInclusive and out of range for BetweenExclusive.
            IntCompTest(Core.NumericComparision.BetweenInclusive,  -10, 10, -10,  true,   10,   true,   5, true);
            IntCompTest(Core.NumericComparision.BetweenExclusive,  -10, 10, -10,  false,  10,   false,  5, true);
            
            // The same table as the int rows, with the int literals widened to float, so both
            // toggle types face identical expectations.
            FloatCompTest(Core.NumericComparision.Equal,              10, 10, 5,    false,  15,   false, 10, true);
            FloatCompTest(Core.NumericComparision.NotEqual,           10, 10, 5,    true,   15,   true,  10, false);
            FloatCompTest(Core.NumericComparision.Greater,            10, 10, 5,    false,  15,   true,  10, false);
            FloatCompTest(Core.NumericComparision.GreaterOrEqual,     10, 10, 5,    false,  15,   true,  10, true);
            FloatCompTest(Core.NumericComparision.Lesser,             10, 10, 5,    true,   15,   false, 10, false);
            FloatCompTest(Core.NumericComparision.LesserOrEqual,      10, 10, 5,    true,   15,   false, 10, true);
            FloatCompTest(Core.NumericComparision.BetweenInclusive,  -10, 10, -11,  false,  11,   false,  5, true);
            FloatCompTest(Core.NumericComparision.BetweenExclusive,  -10, 10, -11,  false,  11,   false,  5, true);
            FloatCompTest(Core.NumericComparision.BetweenInclusive,  -10, 10, -10,  true,   10,   true,   5, true);
            FloatCompTest(Core.NumericComparision.BetweenExclusive,  -10, 10, -10,  false,  10,   false,  5, true);

            Debug.LogFormat("Testing comparisons complete.");
        }
        
        private static void TestGroupToggles()
        {
            Debug.LogFormat("Testing group toggles...");

            // T2 and F2 come from BoolToggle's static TRUE and FALSE members, while T1, F1, A and
            // B are new instances.
            BoolToggle T1 = new BoolToggle(true);
            BoolToggle T2 = BoolToggle.TRUE;

            BoolToggle F1 = new BoolToggle(false);
            BoolToggle F2 = BoolToggle.FALSE;

            // A and B are the only inputs this method changes; every other input keeps its
            // starting value.
            BoolToggle A = new BoolToggle(true);
            BoolToggle B = new BoolToggle(false);
            
            AndToggle  AndResult1 = new AndToggle(T1, T2, A);
            OrToggle   OrResult1  = new OrToggle(T1, F2, B);
            OrToggle   OrResult2  = new OrToggle(A, F1, F2);
            XorToggle  XorResult1 = new XorToggle(T1, F2, B);
            NotToggle  NotResult1 = new NotToggle(B);
            
            // Flipping A and B and then restoring them drives the first-tier toggles through a
            // change and back before the second tier is built on top.
            A.SetValue(false);
            B.SetValue(true);
            
            A.SetValue(true);
            B.SetValue(false);
            
            // The second tier takes first-tier toggles as its inputs, so a change to A or B has to
            // pass through two levels to reach FinalResult.
            AndToggle  AndResult2 = new AndToggle(T2, AndResult1, OrResult2);
            OrToggle   OrResult3  = new OrToggle(T2, AndResult1, OrResult2);
            XorToggle  XorResult2 = new XorToggle(B, AndResult1, F1);
            
            AndToggle  FinalResult = new AndToggle(AndResult2, OrResult3, XorResult2);
            
            // This flip happens while all nine composite toggles, the nested ones included, are
            // still alive.
            A.SetValue(false);
            B.SetValue(true);

            // Each composite toggle is disposed here in creation order; the BoolToggle inputs are
            // not disposed in this method.
            AndResult1.Dispose();
            OrResult1.Dispose();
            OrResult2.Dispose();
            XorResult1.Dispose();
            NotResult1.Dispose();
            AndResult2.Dispose();
            OrResult3.Dispose();
            XorResult2.Dispose();
            FinalResult.Dispose();

            Debug.LogFormat("Testing group toggles complete.");
        }
        
        private static void TestGroupToggles2()
        {
            Debug.LogFormat("Testing group toggles 2...");

            try {
            }
            catch {
                Debug.LogFormat("^^ ERROR EXPECTED ^^");
            }
            
            try {
            } 
            catch {
                Debug.LogFormat("^^ ERROR EXPECTED ^^");
            }

            Debug.LogFormat("Testing group toggles 2 complete.");
        }

        /// <summary>
        /// The Between types need both bounds. Every other type is built from low alone, so high is
        /// ignored for them.
        /// </summary>
        private static void IntCompTest(Core.NumericComparision type, int low, int high, int v1, bool res1, int v2, bool res2, int v3, bool res3)
        {
            IntComparisonToggle Comp = null;
            if (type == Core.NumericComparision.BetweenInclusive || type == Core.NumericComparision.BetweenExclusive)
            {
                Comp = new IntComparisonToggle(ObsInt, type, low, high);
            }
            else
            {
                Comp = new IntComparisonToggle(ObsInt, type, low);
            }
            
            // Each assignment is followed at once by a read of Comp.Value, so the check expects
            // the toggle to update as soon as the observable's value is set.
            ObsInt.Value = v1;
            CheckComparison(Comp, type, v1, res1);
            ObsInt.Value = v2;
            CheckComparison(Comp, type, v2, res2);
            ObsInt.Value = v3;
            CheckComparison(Comp, type, v3, res3);

            // Disposed before the next row builds a new toggle over the same ObsInt.
            Comp.Dispose();
        }
        
        /// <summary>
        /// Float counterpart of IntCompTest, using ObsFloat and FloatComparisonToggle.
        /// </summary>
        private static void FloatCompTest(Core.NumericComparision type, float low, float high, float v1, bool res1, float v2, bool res2, float v3, bool res3)
        {
            FloatComparisonToggle Comp = null;
            if (type == Core.NumericComparision.BetweenInclusive || type == Core.NumericComparision.BetweenExclusive)
            {
                Comp = new FloatComparisonToggle(ObsFloat, type, low, high);
            }
            else
            {
                Comp = new FloatComparisonToggle(ObsFloat, type, low);
            }
            
            ObsFloat.Value = v1;
            CheckComparison(Comp, type, v1, res1);
            ObsFloat.Value = v2;
            CheckComparison(Comp, type, v2, res2);
            ObsFloat.Value = v3;
            CheckComparison(Comp, type, v3, res3);
            
            Comp.Dispose();
        }

        /// <summary>
        /// Takes the Toggle base type so int and float toggles can share it. The value is an object
        /// only for the message, which reads like "IntComparisonToggle Greater of 15 is False,
        /// expected True".
        /// </summary>
        private static void CheckComparison(Toggle comp, Core.NumericComparision type, object value, bool expected)
        {
            if (comp.Value != expected)
            {
                Debug.LogErrorFormat("{0} {1} of {2} is {3}, expected {4}", comp.GetType().Name, type, value, comp.Value, expected);
            }
        }
    }
}
