/*
 * Base for pooled actions that append ActionElement objects in order to a fixed-size array.
 * Subclasses call the helpers to build blast-wave, dig and fatigue elements from BoardState, and
 * the blast-wave helper returns a ruid that later elements use as their trigger. ReturnToPool
 * recycles each stored element and resets the count so the instance can be reused.
 */
using UnityEngine;

namespace Mitosis.MatchThreeGame
{
	public abstract class ElementalAction : IAction
	{
		/// <summary>
		/// Slots below ElementCount can be null once ExtractElement has taken an entry out.
		/// </summary>
		public ActionElement[] Elements { get; protected set; }
		public int ElementCount { get; protected set; }
		
		/// <summary>
		/// Capacity is fixed here, and AddElement past it throws IndexOutOfRangeException.
		/// </summary>
		public ElementalAction(int MAX_ELEMENTS)
		{
			Elements = new ActionElement[MAX_ELEMENTS];
			ElementCount = 0;
		}
		
		public virtual void ReturnToPool()
		{
			for(int i=0; i<ElementCount; ++i)
			{
				if(Elements[i] != null)
				{
					Elements[i].ReturnToPool();
					Elements[i] = null;
				}
			}
			
			ElementCount = 0;
		}
		
		/// <summary>
		/// The slot is nulled but ElementCount stays the same, so the caller now owns the element
		/// and ReturnToPool skips it. The method returns null if the element is not stored.
		/// </summary>
		public ActionElement ExtractElement(ActionElement element)
		{
			for (int i = 0; i < ElementCount; ++i)
			{
				if (Elements[i] == element)
				{
					Elements[i] = null;
					return element;
				}
			}
			return null;
		}
		
		protected void AddElement(ActionElement element)
		{
			if (element == null)
				return;
			
			Elements[ElementCount] = element;
			ElementCount++;
		}
		
		/// <summary>
		/// Adds the blast wave. This stops on boundaries, or if the
		/// the block has any blockers. In all cases it will signal the client
		/// to play an interactive fx - hit/fixer on walls/blockers - and destroy
		/// the local row and column or targets
		/// </summary>
		/// <param name="state">The current game state.</param>
		/// <param name="row">Row.</param>
		/// <param name="col">Col.</param>
		/// <param name="delay">Delay.</param>
		/// <param name="bombRuid">Bomb ruid.</param>
		protected int AddBlastWave(BoardState state, int row, int col, float delay, int bombRuid)
		{
			// A -1 argument is only logged, and the blast element is still created.
			if (row == -1 || col == -1 || bombRuid == -1)
			{
				Debug.LogError("error in AddBlastWave: row: " + row + ", col: " + col + ", trigger ruid: " + bombRuid);
			}
			
			ActionElement element = ActionElement.CreateBombBlast(state, row, col, delay, bombRuid);
			AddElement(element);
			// BombAction passes this ruid to TryAddDig so that the dig is triggered by this blast.
			return element.TargetRuid;
		}


		protected void TryAddDig(BoardState state, int row, int col, float delay, int triggerRuid)
		{
			if (row == -1 || col == -1 || triggerRuid == -1)
			{
				Debug.LogError("error in tryAddDig: row: " + row + ", col: " + col + ", trigger ruid: " + triggerRuid);
			}
			
			DigElement dig = state.Digs[row, col];
			// Only cells whose dig still has pending HP get a dig element.
			if (dig.PendingHP > 0)
			{
				AddElement(ActionElement.CreateDig(state, row, col, delay, triggerRuid));
			}
		}

		protected void TryAddAdjacentFatigue(BoardState state, int row, int col, int triggerRuid)
		{
			TryAddFatigueAt(state, row, col+1, 0f, triggerRuid);
			TryAddFatigueAt(state, row, col-1, 0f, triggerRuid);
			TryAddFatigueAt(state, row+1, col, 0f, triggerRuid);
			TryAddFatigueAt(state, row-1, col, 0f, triggerRuid);
		}

		void TryAddFatigueAt(BoardState state, int row, int col, float delay, int triggerRuid)
		{
			// Marking on the first visit, even for empty cells, means each neighbour is fatigued
			// at most once until the marks are swept. For example, calls for (2,2) and (2,4) both
			// reach (2,3), but only the first call acts on it.
			if (!state.IsOnBoard(row, col) || state.IsMarked(row, col)) 
				return;
			
			state.Mark(row, col, true);
			
			GemElement gem = state.TryGetGemAt(row, col);
			if (gem == null || gem.IsPendingDestruction)
				return;

			BlockerElement blocker = gem.TryGetNextBlocker();
			if (blocker == null)
			{
				if(gem.IsDestroyableByAdjacentFatigue())
				{
					AddElement(ActionElement.CreateRemoveGemDestroy(state, row, col, gem.Data.Points, Match3.DestroyVisualEffect.Match, triggerRuid));
					TryAddDig(state, row, col, 0f, triggerRuid);
				}
				return;
			}

			// This may not be the next blocker; if no blocker reacts to adjacent matches, nothing
			// is added.
			blocker = gem.GetBlockerFatiguableByAdjacentMatch();
			if (blocker == null)
				return;	//is not fatiguable by adjacent matches

			AddElement(ActionElement.CreateFatigueBlocker(state, blocker, row, col, delay, triggerRuid));
		}
	}
}
