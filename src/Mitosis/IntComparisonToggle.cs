/*
 * Keeps a boolean toggle equal to the result of comparing an observed integer against one bound or
 * a low/high range. The value is recomputed whenever the observed integer changes or either bound
 * is reassigned, and the change handler is unhooked on dispose.
 */
using System;

namespace Mitosis
{
	public class IntComparisonToggle : Toggle
	{
		#region Constructors
		/// <summary>
		/// A single target fills both bounds; only the between comparisons read HighValue.
		/// </summary>
		public IntComparisonToggle(ObservableValue<int> observed, Core.NumericComparision comparison, int target)
		{
			Construct(observed, comparison, target, target);
		}

		public IntComparisonToggle(ObservableValue<int> observed, Core.NumericComparision comparison, int low, int high)
		{
			Construct(observed, comparison, low, high);
		}
		#endregion

		#region Implementation
		public ObservableValue<int> Observed { get; protected set; }
		public Core.NumericComparision Comparison { get; protected set; }

		protected int _lowValue;
		public int LowValue
		{
			get 
			{
				return _lowValue;
			}

			set
			{
				_lowValue = value;

				Evaluate();
			}
		}

		protected int _highValue;
		public int HighValue
		{
			get 
			{
				return _highValue;
			}

			set
			{
				_highValue = value;

				Evaluate();
			}
		}
		#endregion

		#region Construction
		void Construct(ObservableValue<int> observed, Core.NumericComparision comparison, int low, int high)
		{
			Observed = observed;
			Comparison = comparison;
			LowValue = low;
			HighValue = high;
			Observed.ChangedEvent += HandleObservedChanged;
			Evaluate();
		}

		protected override void Evaluate()
		{
			int observed = Observed.Value;

			// A comparison not listed below leaves Value as it was.
			switch(Comparison)
			{
				case Core.NumericComparision.Equal:
					Value = observed == LowValue;
					break;

				case Core.NumericComparision.NotEqual:
					Value = !(observed == LowValue);
					break;

				case Core.NumericComparision.Greater:
					Value = (observed > LowValue);
					break;

				case Core.NumericComparision.GreaterOrEqual:
					Value = (observed >= LowValue);
					break;

				case Core.NumericComparision.Lesser:
					Value = (observed < LowValue);
					break;

				case Core.NumericComparision.LesserOrEqual:
					Value = (observed <= LowValue);
					break;

				// Both ends count here: with low 2 and high 5, an observed 5 gives true, but it
				// gives false in the exclusive case below.
				case Core.NumericComparision.BetweenInclusive:
					Value = ((observed >= LowValue) && (!(observed > HighValue)));
					break;

				case Core.NumericComparision.BetweenExclusive:
					Value = ((observed > LowValue) && (observed < HighValue));
					break;
			}
		}

		void HandleObservedChanged(int newValue, int oldValue)
		{
			Evaluate();
		}

		protected override void CustomDispose()
		{
			// Unsubscribing stops further re-evaluation driven by the observed value after
			// disposal.
			Observed.ChangedEvent -= HandleObservedChanged;
			Observed = null;
		}
		#endregion
	}
}
