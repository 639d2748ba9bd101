/*
 * Keeps a boolean toggle equal to the result of comparing an observed float against one bound or a
 * pair of bounds. Construction stores the inputs, subscribes to the observed value's change event
 * and evaluates once. After that, every change of the observed value or of either bound runs
 * Evaluate again, and disposal unsubscribes.
 */
using System;
using UnityEngine;

// 
// FloatToggle compares a floating point based observable to a target value
// for equality, less than, greater than, etc. This is a calculated toggle
// based on cheap event driven changes.
//
namespace Mitosis
{
    public class FloatComparisonToggle : Toggle
    {
        protected float _lowValue;
        protected float _highValue;

        // INIT / SHUTDOWN --
        public FloatComparisonToggle(ObservableValue<float> observed, Core.NumericComparision comparison, float target)
        {
            // A single target is stored as both bounds; the one-sided comparisons read only
            // LowValue.
            Construct(observed, comparison, target, target);
        }

        public FloatComparisonToggle(ObservableValue<float> observed, Core.NumericComparision comparison, float low, float high)
        {
            Construct(observed, comparison, low, high);
        }


        // PROPERTIES --

        public ObservableValue<float> Observed { get; protected set; }
        public Core.NumericComparision Comparison { get; protected set; }

        public float LowValue { get { return _lowValue; } set
            { _lowValue = value; Evaluate(); }
        }

        public float HighValue { get { return _highValue; }
            set { _highValue = value; Evaluate(); } }


        // PRIVATE --

        private void Construct(ObservableValue<float> observed, Core.NumericComparision comparison, float low, float high)
        {
            // Observed must be assigned before the bounds, because each bound setter calls
            // Evaluate, which reads Observed.Value.
            Observed = observed;
            Comparison = comparison;
            LowValue = low;
            HighValue = high;

            Observed.ChangedEvent += HandleObservedChanged;

            Evaluate();
        }

        protected override void Evaluate()
        {
            float compareValue = Observed.Value;

            // The between cases use both bounds: with observed 5, low 2 and high 5,
            // BetweenInclusive gives true and BetweenExclusive gives false. Equal and NotEqual
            // compare floats exactly, and a comparison not listed here leaves Value unchanged.
            switch (Comparison)
            {
                case Core.NumericComparision.Equal:
                    Value = compareValue == LowValue;
                    break;

                case Core.NumericComparision.NotEqual:
                    Value = compareValue != LowValue;
                    break;

                case Core.NumericComparision.Greater:
                    Value = compareValue > LowValue;
                    break;

                case Core.NumericComparision.GreaterOrEqual:
                    Value = compareValue >= LowValue;
                    break;

                case Core.NumericComparision.Lesser:
                    Value = compareValue < LowValue;
                    break;

                case Core.NumericComparision.LesserOrEqual:
                    Value = compareValue <= LowValue;
                    break;

                case Core.NumericComparision.BetweenInclusive:
                    Value = compareValue >= LowValue && compareValue <= HighValue;
                    break;

                case Core.NumericComparision.BetweenExclusive:
                    Value = compareValue > LowValue && compareValue < HighValue;
                    break;
            }
        }

        /// <summary>
        /// The new and old values are ignored; Evaluate reads the current value from Observed.
        /// </summary>
        private void HandleObservedChanged(float newValue, float oldValue)
        {
            Evaluate();
        }

        protected override void CustomDispose()
        {
            Observed.ChangedEvent -= HandleObservedChanged;
            Observed = null;
        }
    }
}
