using Quavinix;
using System;
using System.Collections.Generic;

namespace Mitosis.MatchThreeGame
{
	/// <summary>
	/// Collects every element produced by one detonation, including bombs it sets off, which are
	/// exposed through AppendChained rather than processed here.
	/// </summary>
	public class BombAction : ElementalAction
	{
		private const int INITIAL_POOL_SIZE = 20;
		/// <summary>
		/// Whole-board effects such as SuperBomb add several elements per cell, and AddElement does
		/// no bounds check, so this cap must cover the largest board.
		/// </summary>
		private const int MAX_ELEMENTS = 1024;
		protected class BombData
		{
			public BoardState State;
			public Match3Constants.GemEffect Effect;
			/// <summary>
			/// -1 marks an unset coordinate; AddBlastWave and TryAddDig log an error if they see
			/// it.
			/// </summary>
			public int Row = -1; 
			public int Col = -1;
			public int Trigger = -1;
			public string RainbowTargetName = string.Empty;
			
			public BombData(BoardState state, Match3Constants.GemEffect effect, int row, int col, int triggerRuid, string rainbowTargetName = "")
			{
				State = state;
				Effect = effect;
				Row = row;
				Col = col;
				Trigger = triggerRuid;
				RainbowTargetName = rainbowTargetName;
			}
		}
		
		static SimpleObjectPool<BombAction> _pool = new SimpleObjectPool<BombAction>(INITIAL_POOL_SIZE);

		readonly List<ActionElement> _chained = new List<ActionElement>();
		readonly List<Match3Constants.GemEffect> _chainedType = new List<Match3Constants.GemEffect>();

		public BombAction() : base(MAX_ELEMENTS) {}

		/// <summary>
		/// Instances are reused, so callers must hand them back through ReturnToPool instead of
		/// keeping references.
		/// </summary>
		public static BombAction Request()
		{
			return _pool.Request();
		}

		public override void ReturnToPool()
		{
			base.ReturnToPool();
			// Chained lists are cleared here because a pooled instance would otherwise report the
			// previous detonation's bombs.
			_chained.Clear();
			_chainedType.Clear();
			_pool.Return(this);
		}

		/// <summary>
		/// The bomb origin is the first element of the match; single bombs are triggered by the gem
		/// there, while merged effects are triggered by the spawned gem.
		/// </summary>
		public void Evaluate(BoardState state, MatchAction action)
		{
			int row = action.Elements[0].Row;
			int col = action.Elements[0].Col;

			CellElement cell = state.Cells[row, col];

			switch (action.GemEffect)
			{
				case Match3Constants.GemEffect.HorzBomb:
				case Match3Constants.GemEffect.VertBomb:
				case Match3Constants.GemEffect.RadialBomb:
					ProcessBomb(new BombData(state, action.GemEffect, row, col, cell.Gem.Ruid));
					break;
				
				case Match3Constants.GemEffect.RainbowBomb:
					ProcessBomb(new BombData(state, action.GemEffect, row, col, cell.Gem.Ruid, action.RainbowTargetGemName));
					break;

				case Match3Constants.GemEffect.LinearLinear:
				case Match3Constants.GemEffect.LinearRadial:
				case Match3Constants.GemEffect.RadialRadial:
				case Match3Constants.GemEffect.SuperBomb:
					ProcessBomb(new BombData(state, action.GemEffect, row, col, action.Spawn.Ruid));
					break;

				case Match3Constants.GemEffect.RainbowLinear:
				case Match3Constants.GemEffect.RainbowRadial:
					ProcessBomb(new BombData(state, action.GemEffect, row, col, action.Spawn.Ruid, action.RainbowTargetGemName));
					break;
			}
		}

		public void EvaluateSlingShot(BoardState state, SlingshotAction action)
		{
			// A slingshot with no gem at the bomb coordinate would fail on gem.Data, so the caller
			// must point at a bomb.
			GemElement gem = state.TryGetGemAt(action.BombCoord.Row, action.BombCoord.Col);
			if (gem.Data.IsBasicBomb)
			{
				ProcessBomb(new BombData(state, gem.Data.Effect, action.BombCoord.Row, action.BombCoord.Col, gem.Ruid));	
			}
			else if (gem.Data.IsRainbowBomb)
			{
				// A slingshot rainbow has no swap partner, so it targets the colour with the most
				// unblocked gems.
				Match3Constants.Color c = state.FindMaxUnblockedColor();
				ProcessBomb(new BombData(state, gem.Data.Effect, action.BombCoord.Row, action.BombCoord.Col, gem.Ruid, Match3Data.GemByColor[c].Name));	
			}
		}

		/// <summary>
		/// Chained bombs are processed with audio suppressed so a cascade does not stack sounds.
		/// </summary>
		public void EvaluateChained(BoardState state, ActionElement element, Match3Constants.GemEffect effect)
		{
			ProcessBomb(new BombData(state, effect, element.Row, element.Col, element.TargetRuid), true);
		}

		/// <summary>
		/// Called in two passes: with processRainbows true it takes at most one unblocked rainbow
		/// bomb, otherwise all unblocked non-rainbow bombs.
		/// </summary>
		public void EvaluateFinaleBombs(BoardState state, bool processRainbows, bool collectBombCoins)
		{
			//find all the bombs on the board
			List<GemElement> bombs = new List<GemElement>();
			for (int i = 0; i < state.Rows; i++)
			{
				for (int j = 0; j < state.Columns; j++)
				{
					GemElement gem = state.TryGetGemAt(i, j);
					
					if (gem == null)
						continue;

					//only gather bombs without a blocker, and only one rainbow bomb
					if (gem.Data.IsBomb && gem.TryGetNextBlocker() == null)
					{
						if (gem.Data.IsRainbowBomb)
						{
							if (processRainbows && bombs.Count == 0)
								bombs.Add(gem);
						}
						else
						{
							if (!processRainbows)
								bombs.Add(gem);
						}
					}
				}
			}
			
			//add the explosions, destroy the bombs
			foreach (GemElement gem in bombs)
			{
				if (gem.Data.IsRainbowBomb)
					AddElement(ActionElement.CreateExplodeRainbow(state, gem.Row, gem.Col, gem.Data.Points, gem.Ruid));
				else
					AddElement(ActionElement.CreateExplodeStandard(state, gem.Row, gem.Col, gem.Data.Points, gem.Ruid));
				
				if (collectBombCoins)
					AddElement(ActionElement.CreateSpawnCoins(state, gem.Row, gem.Col, gem.Ruid));
				
				// All gathered bombs are marked before any blast runs, so blasts in the second
				// loop find them pending and do not chain them a second time.
				gem.MarkAsPendingDestruction();
			}
			GenericAudioPlayer.PlaySFX("SFX_bomb_finale");
			//now do the actual process on the whole board
			foreach (GemElement gem in bombs)
			{
				if (gem.Data.IsBasicBomb)
				{
					ProcessBomb(new BombData(state, gem.Data.Effect, gem.Row, gem.Col, gem.Ruid), true);
				}
				else if (gem.Data.IsRainbowBomb)
				{
					Match3Constants.Color c = state.FindMaxUnblockedColor();
					// This calls ProcessRainbowBomb directly, skipping the origin blast wave and
					// dig that ProcessBomb adds.
					ProcessRainbowBomb(new BombData(state, gem.Data.Effect, gem.Row, gem.Col, gem.Ruid, Match3Data.GemByColor[c].Name), true);	
				}
			}	
		}

		/// <summary>
		/// Hands the bombs this action set off to the caller, in the same order as their effect
		/// types, so both lists stay index-aligned.
		/// </summary>
		public void AppendChained(List<ActionElement> chained, List<Match3Constants.GemEffect> types)
		{
			chained.AddRange(_chained);
			types.AddRange(_chainedType);
		}

		/// <summary>
		/// Processes the specific bomb.
		/// </summary>
		/// <param name="bomb">Bomb.</param>
		void ProcessBomb(BombData bomb, bool supressAudio = false)
		{
			// The origin cell gets its own blast and dig at zero delay, since the per-shape
			// routines never target the bomb's own cell.
			int blastRuid = AddBlastWave(bomb.State, bomb.Row, bomb.Col, 0f, bomb.Trigger);
			TryAddDig(bomb.State, bomb.Row, bomb.Col, 0f, blastRuid);
			switch (bomb.Effect)
			{
				case Match3Constants.GemEffect.HorzBomb:
					ProcessHorzBomb(bomb, supressAudio);
					break;

				case Match3Constants.GemEffect.VertBomb:
					ProcessVertBomb(bomb, supressAudio);
					break;
					
				case Match3Constants.GemEffect.RadialBomb:
					ProcessRadialBomb(bomb, supressAudio);
					break;
					
				case Match3Constants.GemEffect.RainbowBomb:
					ProcessRainbowBomb(bomb, supressAudio);
					break;
					
				case Match3Constants.GemEffect.LinearLinear:
					ProcessLinearLinear(bomb);
					break;
					
				case Match3Constants.GemEffect.LinearRadial:
					ProcessLinearRadial(bomb);
					break;
					
				case Match3Constants.GemEffect.RadialRadial:
					ProcessRadialRadial(bomb);
					break;
					
				case Match3Constants.GemEffect.RainbowLinear:
				case Match3Constants.GemEffect.RainbowRadial:
					ProcessRainbowBombMerger(bomb);
					break;
					
				case Match3Constants.GemEffect.SuperBomb:
					ProcessSuperBomb(bomb);
					break;
			}
		}
		
		void ProcessHorzBomb(BombData bomb, bool supressAudio = false)
		{
			if (!supressAudio)
			{
				GenericAudioPlayer.PlaySFX("SFX_bomb_linear_generic");
			}
			ProcessLine(bomb, bomb.Row, bomb.Col, 0, -1);
			ProcessLine(bomb, bomb.Row, bomb.Col, 0, 1);
		}
		
		void ProcessVertBomb(BombData bomb, bool supressAudio = false)
		{
			if (!supressAudio)
			{
				GenericAudioPlayer.PlaySFX("SFX_bomb_linear_generic");
			}
			ProcessLine(bomb, bomb.Row, bomb.Col, -1, 0);
			ProcessLine(bomb, bomb.Row, bomb.Col, 1, 0);
		}
		/// <summary>
		/// Processes the radial bomb. 
		/// </summary>
		void ProcessRadialBomb(BombData bomb, bool supressAudio = false)
		{
			if (!supressAudio)
			{
				GenericAudioPlayer.PlaySFX("SFX_bomb_radial");
			}
			
			// The ring at distance two, minus corners, plus the 3x3 gives a 5x5 diamond-like
			// shape; for a bomb at (4,4) it reaches rows 2 to 6 and columns 2 to 6, without (2,2),
			// (2,6), (6,2) and (6,6).
			Process3x3(bomb);
			
			bool hasCarpet = HasCarpet(bomb, bomb.Row, bomb.Col);
			
			for (int c = bomb.Col-1; c <= bomb.Col+1; ++c)
			{
				ProcessBlast(bomb, bomb.Trigger, bomb.Row-2, c, hasCarpet);
				ProcessBlast(bomb, bomb.Trigger, bomb.Row+2, c, hasCarpet);
			}
			for (int r = bomb.Row - 1; r <= bomb.Row + 1; ++r)
			{
				ProcessBlast(bomb, bomb.Trigger, r, bomb.Col-2, hasCarpet);
				ProcessBlast(bomb, bomb.Trigger, r, bomb.Col+2, hasCarpet);
			}
		}

		/// <summary>
		/// Processes the rainbow bomb, targeting every gem on the board that matches the rainbow target name.
		/// </summary>
		void ProcessRainbowBomb(BombData bomb, bool supressAudio = false)
		{
			if (!supressAudio)
			{
				GenericAudioPlayer.PlaySFX("SFX_bomb_rainbow");
			}
			
			List<CellCoord> affectedBombCoords = new List<CellCoord>();

			// Marks are cleared so the fatigue pass at the end treats only cells hit by this
			// rainbow as already handled.
			bomb.State.SweepMarks();
			bool hasCarpet = HasCarpet(bomb, bomb.Row, bomb.Col);

			ActionElement rainbowElement = ActionElement.CreateRainbowSequence(bomb.State, bomb.Row, bomb.Col, 0f, bomb.Trigger);
			AddElement(rainbowElement);

			for (int row = 0; row < bomb.State.Rows; ++row)
			{
				for (int col = 0; col < bomb.State.Columns; ++col)
				{
					CellElement cell = bomb.State.Cells[row,col];

					if (cell.IsContainer && !cell.IsLocked && cell.HasGem())
					{
						if (cell.Gem.Name == bomb.RainbowTargetName)
						{
							//we still need to detonate it
							BlockerElement blocker = cell.Gem.TryGetNextBlocker();
							// Box-blocked gems of the target colour are skipped; other blockers
							// still take a target so they get fatigued.
							if (blocker == null || blocker.Type != Match3.BlockerType.Box)
							{
								int effectRuid = rainbowElement.AddRainbowTarget(row, col);
								if (hasCarpet)
								{
									TryAddCarpet(bomb.State, row, col, 0f, effectRuid);
								}
							}
						}
					}
				}
			}

			for (int i = 0; i < rainbowElement.RainbowTargets.Count; ++i)
			{
				ActionElement.RainbowTarget target = rainbowElement.RainbowTargets[i];
				CellElement cell = bomb.State.Cells[target.Row, target.Col];

				//if we ended up going in circles and hitting the same bomb
				//that is now mixing, then don't propogate the blast wave
				bool wasPendingDestruction = cell.Gem.IsPendingDestruction;
				ProcessBlast(bomb, target.EffectRuid, target.Row, target.Col, hasCarpet, Match3.DestroyVisualEffect.Rainbow, true);

				if (cell.Gem.IsPendingDestruction && !wasPendingDestruction)
				{
					affectedBombCoords.Add(cell.Gem.Coord);
				}
				
				// Marking every target stops adjacent fatigue from hitting a cell that was itself
				// a target.
				bomb.State.Mark(cell.Gem.Coord, true);
			}

			// Sorting happens after EffectRuids are used, so it changes only the visual order of
			// the sequence.
			SortRainbowTargetsByDistance(rainbowElement.RainbowTargets);
			foreach (CellCoord coord in affectedBombCoords)
			{
				TryAddAdjacentFatigue(bomb.State, coord.Row, coord.Col, bomb.State.Cells[coord.Row, coord.Col].Gem.Ruid);
			}
			TryAddAdjacentFatigue(bomb.State, bomb.Row, bomb.Col, bomb.Trigger);
		}

		/// <summary>
		/// Sort the rainbow targets by distance from rainbow origin.
		/// </summary>
		void SortRainbowTargetsByDistance(List<ActionElement.RainbowTarget> targets)
		{
			if(targets != null)
			{
				targets.Sort(delegate(ActionElement.RainbowTarget x, ActionElement.RainbowTarget y) { return x.Dist.CompareTo(y.Dist); } );
			}
		}

		void SortRainbowTargetsTopToBottom(List<ActionElement.RainbowTarget> targets)
		{
			if(targets != null)
			{
				// Row*100+col gives row-major order only while the board has fewer than 100
				// columns.
				targets.Sort(delegate(ActionElement.RainbowTarget x, ActionElement.RainbowTarget y) { return (x.Row * 100 + x.Col).CompareTo(y.Row * 100 + y.Col); } );
			}
		}
		
		/// <summary>
		/// Processes the linear-linear mixin. This is simply two bombs set to be in the
		/// same row/col, and forced into vertical/horizontal so they are blasting the same lines always.
		/// </summary>
		void ProcessLinearLinear(BombData bomb)
		{
			GenericAudioPlayer.PlaySFX("SFX_bomb_linear_to_linear");
			ProcessHorzBomb(bomb, true);
			ProcessVertBomb(bomb, true);
		}

		/// <summary>
		/// Processes the linear-radial mixin. This is a weird combo because the linear (plus) is only 1 tile longer
		/// than the 3x3. So in order for the effect to occur, we need blasts to emit from the 3x3 edges. This will
		/// also not work if the linear cannot fit, so if we try to blast off board or into a wall, it stops.
		/// </summary>
		void ProcessLinearRadial(BombData bomb)
		{
			GenericAudioPlayer.PlaySFX("SFX_bomb_linear_to_radial");
			Process3x3(bomb);

			//Add inner lines, these are lines that would form a cross
			//Vertical lines
			ProcessLine(bomb, bomb.Row-1, bomb.Col-1, -1, 0);
			ProcessLine(bomb, bomb.Row-1, bomb.Col+0, -1, 0);
			ProcessLine(bomb, bomb.Row-1, bomb.Col+1, -1, 0);

			ProcessLine(bomb, bomb.Row+1, bomb.Col-1, 1, 0);
			ProcessLine(bomb, bomb.Row+1, bomb.Col+0, 1, 0);
			ProcessLine(bomb, bomb.Row+1, bomb.Col+1, 1, 0);

			//Horizontal lines
			ProcessLine(bomb, bomb.Row-1, bomb.Col-1, 0, -1);
			ProcessLine(bomb, bomb.Row+0, bomb.Col-1, 0, -1);
			ProcessLine(bomb, bomb.Row+1, bomb.Col-1, 0, -1);
			
			ProcessLine(bomb, bomb.Row-1, bomb.Col+1, 0, 1);
			ProcessLine(bomb, bomb.Row+0, bomb.Col+1, 0, 1);
			ProcessLine(bomb, bomb.Row+1, bomb.Col+1, 0, 1);
		}

		/// <summary>
		/// Processes the radial-radial mixin. This is just two radial bombs (3x3) with the inner blasts
		/// removed. Note though the blasts then have a +1/-1 tile range on each side, because we still
		/// want those outer ring tiles to be blasted
		/// </summary>
		void ProcessRadialRadial(BombData bomb)
		{
			GenericAudioPlayer.PlaySFX("SFX_bomb_radial_to_radial");
			// emulate radial bomb here but without the corners
			ProcessRadialBomb(bomb, true);
			
			bool hasCarpet = HasCarpet(bomb, bomb.Row, bomb.Col);
			
			//add radial bomb corners
			ProcessBlast(bomb, bomb.Trigger, bomb.Row-2, bomb.Col-2, hasCarpet);
			ProcessBlast(bomb, bomb.Trigger, bomb.Row-2, bomb.Col+2, hasCarpet);
			ProcessBlast(bomb, bomb.Trigger, bomb.Row+2, bomb.Col-2, hasCarpet);
			ProcessBlast(bomb, bomb.Trigger, bomb.Row+2, bomb.Col+2, hasCarpet);
			
			for (int c = bomb.Col-2; c <= bomb.Col+2; ++c)
			{
				ProcessBlast(bomb, bomb.Trigger, bomb.Row-3, c, hasCarpet);
				ProcessBlast(bomb, bomb.Trigger, bomb.Row+3, c, hasCarpet);
			}
			for (int r = bomb.Row - 2; r <= bomb.Row + 2; ++r)
			{
				ProcessBlast(bomb, bomb.Trigger, r, bomb.Col-3, hasCarpet);
				ProcessBlast(bomb, bomb.Trigger, r, bomb.Col+3, hasCarpet);
			}
		}
		
		void ProcessRainbowBombMerger(BombData bomb)
		{
			GenericAudioPlayer.PlaySFX("SFX_bomb_rainbow_merge_generic");
			
			bool hasCarpet = HasCarpet(bomb, bomb.Row, bomb.Col);
			
			//add the rainbow effect
			bomb.State.SweepMarks();
			ActionElement rainbowElement = ActionElement.CreateRainbowSequence(bomb.State, bomb.Row, bomb.Col, 0f, bomb.Trigger);
			AddElement(rainbowElement);
			
			for (int row = 0; row < bomb.State.Rows; ++row)
			{
				for (int col = 0; col < bomb.State.Columns; ++col)
				{
					CellElement cell = bomb.State.Cells[row, col];
					if (cell.IsContainer && !cell.IsLocked && cell.HasGem())
					{
						if (cell.Gem.Name == bomb.RainbowTargetName)
						{
							//we still need to detonate it
							BlockerElement blocker = cell.Gem.TryGetNextBlocker();
							if (blocker == null || blocker.Type != Match3.BlockerType.Box)
							{
								rainbowElement.AddRainbowTarget(row, col);
							}							
						}
					}
				}
			}

			if (rainbowElement.RainbowTargets == null || rainbowElement.RainbowTargets.Count == 0)
			{
				TryAddAdjacentFatigue(bomb.State, bomb.Row, bomb.Col, bomb.Trigger);
				return;
			}
			
			// Indexes match RainbowTargets only until the sort below, so the flags are read
			// against the reordered list.
			bool[] rainbowTargetsConverted = new bool[rainbowElement.RainbowTargets.Count];
			for (int i = 0; i < rainbowElement.RainbowTargets.Count; ++i)
			{
				ActionElement.RainbowTarget target = rainbowElement.RainbowTargets[i];
				CellElement cell = bomb.State.Cells[target.Row, target.Col];

				GemElement targetGem = cell.Gem;
				BlockerElement blocker = targetGem.TryGetNextBlocker();
				rainbowTargetsConverted[i] = false;
				
				// Unblocked targets are marked pending first so the transformed bombs' blasts skip
				// them rather than blasting them twice.
				if (blocker == null)
				{
					//not blockers, just destroy it
					targetGem.MarkAsPendingDestruction();
				}
				else if(blocker.Type != Match3.BlockerType.Box)//its a blocker
				{
					//convert and queue it up for explosion
					rainbowTargetsConverted[i] = true;
				}	
			}

			//we need to pre-sort so we always mix in the same order - we'll use top to bottom
			//Go through all the converted targets and blow them up, procuing a ruid for them
			SortRainbowTargetsTopToBottom(rainbowElement.RainbowTargets);
			for (int i = 0; i < rainbowElement.RainbowTargets.Count; ++i)
			{
				if (rainbowTargetsConverted[i])
				{
					ActionElement.RainbowTarget target = rainbowElement.RainbowTargets[i];
					if (hasCarpet)
					{
						TryAddCarpet(bomb.State, target.Row, target.Col, 0f, target.EffectRuid);	
					}
					
					// Each target's explosion is delayed by its list index times
					// RainbowBombSpacing, e.g. index 3 with spacing 0.1 waits 0.3.
					ProcessRainbowMergeTarget(bomb, target.EffectRuid, target.Row, target.Col, i * Match3Data.Global.RainbowBombSpacing, hasCarpet);
				}
			}
			
			//Do a pass over all other rainbow targets and apply generic carpet
			for (int i = 0; i < rainbowElement.RainbowTargets.Count; ++i)
			{
				if (!rainbowTargetsConverted[i])
				{
					ActionElement.RainbowTarget target = rainbowElement.RainbowTargets[i];
					if (hasCarpet)
					{
						TryAddCarpet(bomb.State, target.Row, target.Col, 0f, target.EffectRuid);
					}
				}
			}
			
			//Go through all the non-converted targets and blow them up
			for (int i = 0; i < rainbowElement.RainbowTargets.Count; ++i)
			{
				if (!rainbowTargetsConverted[i])
				{
					ActionElement.RainbowTarget target = rainbowElement.RainbowTargets[i];
					ProcessRainbowMergeTarget(bomb, target.EffectRuid, target.Row, target.Col, i * Match3Data.Global.RainbowBombSpacing, hasCarpet);
				}
			}

			//re-sort all for visual flavor
			SortRainbowTargetsByDistance(rainbowElement.RainbowTargets);
			TryAddAdjacentFatigue(bomb.State, bomb.Row, bomb.Col, bomb.Trigger);

		}
		
		void ProcessSuperBomb(BombData bomb)
		{
			GenericAudioPlayer.PlaySFX("SFX_bomb_rainbow_to_rainbow");
			
			bool hasCarpet = HasCarpet(bomb, bomb.Row, bomb.Col);
			
			for (int r = 0; r < bomb.State.Rows; ++r)
			{
				for (int c = 0; c < bomb.State.Columns; ++c)
				{
					// Every cell but the origin is blasted; ProcessBomb already blasted the
					// origin.
					if (r != bomb.Row || c != bomb.Col)
					{
						ProcessBlast(bomb, bomb.Trigger, r, c, hasCarpet);
					}
				}
			}
		}
		
		/// <summary>
		/// Processes a 3x3 blast at the bomb's row and column.
		/// </summary>
		void Process3x3(BombData bomb)
		{
			bool hasCarpet = HasCarpet(bomb, bomb.Row, bomb.Col);
			
			ProcessBlast(bomb, bomb.Trigger, bomb.Row-1, bomb.Col-1, hasCarpet);
			ProcessBlast(bomb, bomb.Trigger, bomb.Row-1, bomb.Col, hasCarpet);
			ProcessBlast(bomb, bomb.Trigger, bomb.Row-1, bomb.Col+1, hasCarpet);
			ProcessBlast(bomb, bomb.Trigger, bomb.Row, bomb.Col-1, hasCarpet);
			ProcessBlast(bomb, bomb.Trigger, bomb.Row, bomb.Col+1, hasCarpet);
			ProcessBlast(bomb, bomb.Trigger, bomb.Row+1, bomb.Col-1, hasCarpet);
			ProcessBlast(bomb, bomb.Trigger, bomb.Row+1, bomb.Col, hasCarpet);
			ProcessBlast(bomb, bomb.Trigger, bomb.Row+1, bomb.Col+1, hasCarpet);
		}
		
		/// <summary>
		/// Blast the deltaRow,deltaCol by one from the specified row, col until you
		/// hit a boundary. Carpets can extend blast only within the same line,
		/// up until the end of the line (but can end other places based on spread).
		/// Also, considers that the row, col for full lines will propogate the carpet for subsequent tiles
		/// within the same line.
		/// </summary>
		/// <param name="row">Row.</param>
		/// <param name="col">Col.</param>
		/// <param name="deltaRow">Delta row.</param>
		/// <param name="deltaCol">Delta col.</param>
		void ProcessLine(BombData bomb, int row, int col, int deltaRow, int deltaCol)
		{
			//make sure the first span starts in bounds
			if (!bomb.State.IsOnBoard(row, col))
			{
				return;
			}
			
			//store previous row/col as start, to include carpet from
			//line orgin
			int prevRow = row;
			int prevCol = col;
			bool stillOnBoard = true;
			// Carpet is sticky along a line: once any earlier cell, including the start, is
			// covered, every later cell spreads carpet.
			bool hasCarpet = HasCarpet(bomb, row, col);
			do
			{
				row += deltaRow;
				col += deltaCol;
				stillOnBoard = bomb.State.IsOnBoard(row, col);
				if (stillOnBoard)
				{
					//add carpet if part of the line
					hasCarpet |= HasCarpet(bomb, prevRow, prevCol);
					ProcessBlast(bomb, bomb.Trigger, row, col, hasCarpet);
					prevRow = row;
					prevCol = col;
				}
			}
			while (stillOnBoard);
		}
		
		/// <summary>
		/// Processes a single blast to a specific row/col, with the option to treat the
		/// target gem as rainbow, or ignore the lack of a gem all together. Also
		/// will trigger additional blasts from a gem of any flavor.
		/// </summary>
		/// <param name="triggerRuid">Trigger ruid.</param>
		/// <param name="row">Row.</param>
		/// <param name="col">Col.</param>
		void ProcessBlast(BombData bomb, int triggerRuid, int row, int col, bool sourceHasCarpet, Match3.DestroyVisualEffect dfx = Match3.DestroyVisualEffect.Bomb, bool isRainbow = false)
		{
			if (!bomb.State.IsOnBoard(row, col))
				return;
			
			CellElement cell = bomb.State.Cells[row, col];
			if (!cell.IsContainer)
				return;
			
			// Delay grows with distance from the bomb, with the minor axis weighted 0.4; at 3 rows
			// and 1 column away it is 3.4 times BombPropogation.
			float delay = 0f;
			if (row == bomb.Row)
			{
				delay = Math.Abs(col - bomb.Col) * Match3Data.Global.BombPropogation;
			}
			else if (col == bomb.Col)
			{
				delay = Math.Abs(row - bomb.Row) * Match3Data.Global.BombPropogation;
			}
			else
			{
				float yDiff = Math.Abs(row - bomb.Row);
				float xDiff = Math.Abs(col - bomb.Col);
				if (yDiff > xDiff)
				{
					delay = (yDiff + (0.4f * xDiff)) * Match3Data.Global.BombPropogation;
				}
				else
				{
					delay = ((yDiff * 0.4f) + xDiff) * Match3Data.Global.BombPropogation;	
				}
			}

			// The blast wave's ruid becomes the trigger for everything this cell produces, so
			// effects play after the wave reaches it.
			int blastRuid = AddBlastWave(bomb.State, row, col, delay, triggerRuid);
			GemElement gem = cell.Gem;
			ActionElement element = null;

			//do dig first, as this is visibility to the player is less useful visually
			if (gem == null || gem.IsPendingDestruction)
			{
				TryAddDig(bomb.State, row, col, 0f, blastRuid);
				if (sourceHasCarpet)
				{
					TryAddCarpet(bomb.State, row, col, delay, bomb.Trigger);
				}

				return;
			}
			
			BlockerElement blocker = gem.TryGetNextBlocker();
			if (blocker != null)
			{
				// A blocked gem is never removed; only a bomb-fatiguable blocker is damaged, and
				// the gem stays in place.
				BlockerElement fatiguable = gem.GetBlockerFatiguableByBomb();
				if (fatiguable != null)
				{
					element = ActionElement.CreateFatigueBlocker(bomb.State, fatiguable, row, col, 0f, blastRuid);
					AddElement(element);	
				}
				
				// Box blockers stop carpet from spreading; other blockers let it through.
				if (blocker.Type != Match3.BlockerType.Box && sourceHasCarpet)
				{
					TryAddCarpet(bomb.State, row, col, delay, bomb.Trigger);
				}

				return;
			}
			
			if (gem.Data.HasProperty(Match3.GemProperties.ImmuneToBombs))//specifically immune
			{
				TryAddDig(bomb.State, row, col, 0f, blastRuid);
				if (sourceHasCarpet)
				{
					TryAddCarpet(bomb.State, row, col, delay, bomb.Trigger);	
				}
				
				return;
			}
			
			//it is burnable, so blast
			if (gem.Data.IsBasicBomb)
			{
				// Hit bombs are only recorded and marked pending; their own blast runs later
				// through EvaluateChained.
				element = ActionElement.CreateExplodeStandard(bomb.State, row, col, gem.Data.Points, 0f, blastRuid);
				AddElement(element);
				_chained.Add(element);
				_chainedType.Add(element.Gem.Data.Effect);

				gem.MarkAsPendingDestruction();
			}
			else
			{
				if (isRainbow)
				{
					element = ActionElement.CreateRainbowDestroyGem(bomb.State, row, col, gem.Data.Points, 0f, triggerRuid);
				}
				else
				{
					element = ActionElement.CreateRemoveBombedGem(bomb.State, row, col, gem.Data.Points, dfx, 0f, blastRuid);	
				}
				
				AddElement(element);
				TryAddDig(bomb.State, row, col, 0f, blastRuid);
			}
			

			
			if (sourceHasCarpet)
			{
				TryAddCarpet(bomb.State, row, col, delay, bomb.Trigger);
			}
		}
		
		void TryAddCarpet(BoardState state, int row, int col, float delay, int triggerRuid)
		{
			CarpetElement carpet = state.Carpets[row, col];
			// Carpet spreads only onto uncovered carpet cells.
			if (carpet != null && !carpet.IsCovered)
			{
				AddElement(ActionElement.CreateSpreadCarpet(state, row, col, delay, triggerRuid));
			}
		}
		
		void ProcessRainbowMergeTarget(BombData bomb, int triggerRuid, int row, int col, float delay, bool sourceHasCarpet)
		{
			if (!bomb.State.IsOnBoard(row, col))
				return;
			CellElement cell = bomb.State.Cells[row, col];
			if (!cell.IsContainer)
				return;
			
			// Unlike ProcessBlast, this assumes the cell holds a gem; targets come from cells that
			// had one when gathered.
			int blastRuid = AddBlastWave(bomb.State, row, col, 0f, triggerRuid);

			GemElement gem = cell.Gem;
			ActionElement element = null;
			BlockerElement blocker = gem.TryGetNextBlocker();
			if (blocker != null)
			{
				blocker = gem.GetBlockerFatiguableByBomb();
				if (blocker != null)
				{
					element = ActionElement.CreateFatigueBlocker(bomb.State, blocker, row, col, 0f, blastRuid);
					AddElement(element);	
				}
				
				return;
			}
			
			if (gem.Data.HasProperty(Match3.GemProperties.ImmuneToBombs))//specifically immune
			{
				return;
			}

			// Converts the target into a bomb of the merged effect and detonates it at once,
			// silently, from the new gem's ruid.
			ActionElement rainbowElement = ActionElement.CreateRainbowTransformBomb(bomb.State, row, col, bomb.Effect, blastRuid);
			rainbowElement.RainbowExplodeDelay = delay;
			AddElement(rainbowElement);
			
			ProcessBomb(new BombData(bomb.State, rainbowElement.Gem.Effect, row, col, rainbowElement.Gem.Ruid), true);
		}

		bool HasCarpet(BombData bomb, int row, int col)
		{
			// Boards without carpet never report coverage, so no carpet elements are produced at
			// all.
			if (!bomb.State.Model.UseCarpet)
				return false;
			
			if (!bomb.State.IsOnBoard(row, col))
				return false;
			
			CarpetElement carpet = bomb.State.Carpets[row, col];
			return carpet != null && carpet.IsCovered;
		}
	}
}
