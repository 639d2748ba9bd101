/*
 * A relic buried under a rectangle of dig cells. At construction it gathers the dig elements its
 * footprint covers, rotated about its placement cell, and subscribes to each one's DigEvent. Each
 * dig notification runs EvaluateUncovered, which raises UncoveredEvent once every covered dig has
 * reached zero HP.
 */
using UnityEngine;
using static Mitosis.MatchThreeGame.Match3;
using System;

namespace Mitosis.MatchThreeGame
{
	public class RelicElement : OnboardElement
	{
		public event Action<RelicElement> UncoveredEvent;

		public RelicData Data { get; private set; }

		public string Name
		{
			get { return Data.Name; }
		}

		public Rotation Rotation { get; private set; }

		public DigElement[] Digs { get; private set; }

		public bool Uncovered { get; private set; }

		public RelicElement(BoardState state, RelicData data, PlacementModel placement) : base(state, placement.Row, placement.Col)
		{
			Data = data;
			Rotation = placement.Rot;
			Uncovered = false;
			Digs = new DigElement[Data.Width * Data.Height];
			setDigs();
		}

		/// <summary>
		/// Index i walks the width and j the height. Under Rot90 the width runs toward lower rows
		/// and the height toward higher columns; width 2 and height 1 placed at (5,3) covers (5,3)
		/// and (4,3).
		/// </summary>
		private void setDigs()
	    {
			int index = 0;
			int row = 0;
			int col = 0;
			for (int i = 0; i < Data.Width; i++)
	        {
				for (int j = 0; j < Data.Height; j++)
				{
					switch(Rotation)
					{
						case Rotation.None:
							row = this.Row + j;
							col = this.Col + i;
							break;

						case Rotation.Rot90:
							row = this.Row - i;
							col = this.Col + j;
							break;

						case Rotation.Rot180:
							row = this.Row - j;
							col = this.Col - i;
							break;

						case Rotation.Rot270:
							row = this.Row + i;
							col = this.Col - j;
							break;
					}
					Digs[index] = State.Digs[row, col];
					Digs[index].DigEvent += EvaluateUncovered;
					index++;
				}
			}
		}

		public void CopyData(RelicElement that)
		{
			base.CopyData(that);
			Uncovered = that.Uncovered;
		}
		protected override void CustomDispose()
	    {
			Data = null;
			for ( int i = 0; i < Digs.Length; i++)
	        {
				Digs[i].DigEvent -= EvaluateUncovered;
				Digs[i] = null;
			}
			Digs = null;
		}

		public override TypeOfElement ElementType
	    {
			get { return TypeOfElement.Relic; }
		}

		public override bool IsFatigableViaAdjacentMatch
	    {
			get { return false; }
		}

		/// <summary>
		/// The early return on Uncovered means the event fires at most once; a dig still above zero
		/// HP ends the check at once.
		/// </summary>
		public void EvaluateUncovered(DigElement dig)
	    {
			if (Uncovered || dig.CurrentHP > 0)
				return;

			for (int i = 0; i < Digs.Length; i++)
	        {
				if (Digs[i].CurrentHP > 0)
					return;
			}

			Uncovered = true;
			if (UncoveredEvent != null)
	        {
				UncoveredEvent(this);
			}
		}

		public bool UncoveredEventIsNull()
	    {
			return UncoveredEvent == null ? true : false;
	    }
	}
}
