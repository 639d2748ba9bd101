namespace Mitosis.MatchThreeGame
{
	using System;
	using System.Collections.Generic;
	using UnityEngine;

	//-----------------------------------------------------

	public class Match3State : DisposableObject
	{
		#region Public Types / Events / Props

		public delegate bool CheckVisualsCompleteHandler();

		public enum PlayPhase
		{
			None,
			Startup,

			PregamePowerups,

			WaitingForStaticMove,
			WaitingForDynamicMove,

			PrepForShuffle,
			ProcessingShuffle,
			EndOfShuffle,

			StartSlingshotBoost,
			ExecuteSlingshotBoost,

			StartShuffleBoost,

			WidgetTriggered,
			PrepForWidget,
			ProcessingWidget,
			EndOfWidget,

			PrepForEndgame,
			LastChanceBeforeEndGame,
			ShowOutroBanner,

			FinaleExplodeExisting,
			FinaleExplodeExistingNormal,
			FinaleExplodeExistingRainbow,
			FinaleGrantBombs,
			ReadyForEndgame,

			EndWin,
			EndLoseOutOfMoves,
			EndLoseOutOfTime,
			EndLoseOutOfShuffles,
			ExtraMovesPurchased,

			Disposed,
		}

		public event Action<ActionList, bool> ProcessActionsEvent;

		public BoardModel Model { get; private set; }

		public Match3Constants.Difficulty Difficulty { get; private set; }
		public BoardState Board { get; private set; }

		public bool PreviouslyBeaten { get; private set; }
		public int PreviousStars { get; private set; }

		public List<Match3Constants.Color> PregamePowerups { get; private set; }
		public bool SkipFinale { get; private set; }

		public ObservableValue<PlayPhase> Phase { get; private set; }
		public ObservableValue<PlayPhase> PendingPhase { get; private set; }
		/// <summary>
		/// Relies on declaration order: every phase from PrepForEndgame down, including
		/// ExtraMovesPurchased and Disposed, counts as end of game. Reordering the enum changes
		/// this check.
		/// </summary>
		public bool IsEndOfGameInProcess { get { return Phase.Value >= PlayPhase.PrepForEndgame; } }
		/// <summary>
		/// Player moves are blocked while any widget is waiting, triggered or running, and for the
		/// whole end-of-game sequence.
		/// </summary>
		public bool AreMovesRestricted { get { return _triggeredWidgets.Count > 0 || _pendingWidgets.Count > 0 || _widgetInProcess != null || IsEndOfGameInProcess; } }

		public ValidMoveList MoveList { get; private set; }
		public ValidMove Move { get; private set; }
		public ActionList Actions { get; private set; }

		public int TotalMovesMade { get; private set; }			// NOTE: Will _not_ include extra moves
		public int TotalSlingshotBoost { get; private set; }
		public int TotalShuffleBoost{ get; private set; }
		public int TotalExtraMovesPackages { get; private set; }
		public int ExtraMovesPurchased { get; private set; }
		public int ExtraMovesFromIncrementors { get; private set; }
		public int CoinsFromStars { get; private set; }
		public int CoinsFromBombs { get; private set; }

		/// <summary>
		/// Set by the view that plays the board. Left null when nothing plays it, as when the
		/// board runs headless: visuals are then complete at once.
		/// </summary>
		public CheckVisualsCompleteHandler CheckVisualsComplete { get; set; }
		
		public bool AnyWidgetsTriggered { get { return _triggeredWidgets.Count > 0; } }
		#endregion
		#region Private State

		private WidgetElement _widgetInProcess;
		private List<WidgetElement> _pendingWidgets = new List<WidgetElement>();
		private Stack<WidgetElement> _triggeredWidgets = new Stack<WidgetElement>();

		private int _consecutiveShuffleCount;

		private int _boardSettleCount;			// Number of sustained frames visuals complete && no matches

		#endregion
		//------------------------

		public Match3State(BoardModel board, Match3Constants.Difficulty difficulty)
		{
			Model = board;
			Difficulty = difficulty;
			Board = new BoardState(board, difficulty, -1);

			Phase = new ObservableValue<PlayPhase>();
			PendingPhase = new ObservableValue<PlayPhase>();

			MoveList = new ValidMoveList();
			Actions = new ActionList();

			TotalMovesMade = 0;
			TotalSlingshotBoost = 0;
			TotalShuffleBoost = 0;
			TotalExtraMovesPackages = 0;
			ExtraMovesPurchased = 0;
			PendingPhase.Value = PlayPhase.None;
			SetPhase(PlayPhase.None);
		}

		protected override void CustomDispose()
		{
			Board.DynamicMatchEvent -= OnDynamicMatch;
			Board.ConsumptionEvent -= OnConsumption;
			Board.ImportEvent -= OnImport;

			// Mirrors the subscriptions made in OnGameStartComplete. Each handler must be removed
			// here, or the board and widgets keep this state alive.
			foreach (WidgetElement widget in Board.Widgets)
			{
				widget.WidgetPendingEvent -= OnWidgetPending;
				widget.WidgetTriggeredEvent -= OnWidgetTriggered;
				widget.WidgetFinishedEvent -= OnWidgetComplete;
			}

			MoveList.Dispose();
			MoveList = null;

			Move = null;
			Actions.Reset();
			Actions = null;
			Board.Dispose();
			Board = null;
			Model = null;
			SetPhase( PlayPhase.Disposed );
		}

		// This needs to happen _AFTER_ Board.Setup() has been called
		//
		public void StartGame( bool previouslyBeaten, int previousStars, List<Match3Constants.Color> pregamePowerups, bool skipFinale )
		{
			PreviouslyBeaten = previouslyBeaten;
			PreviousStars = previousStars;
			PregamePowerups = pregamePowerups;
			SkipFinale = skipFinale;

			if ( pregamePowerups != null && pregamePowerups.Count > 0 )
			{
				Actions.EvaluatePregamePowerups( Board, pregamePowerups );
			}

			// Startup does nothing in SetPhase. Pregame powerups are only queued as actions here
			// and processed when PregamePowerups is entered.
			SetPhase( PlayPhase.Startup );		// Will progress to PregamePowerups after board has been decorated
		}

		// If pregame logic determines an end of game state .....
		//
		public void TryApplyPreviousGameResults( bool beaten, int stars )
		{
			PreviouslyBeaten = PreviouslyBeaten || beaten;
			// Keeps the best result, so stars and the beaten flag never go down.
			PreviousStars = Mathf.Max( PreviousStars, stars );
		}

		// This needs to happen _AFTER_ the board start visuals have been configured
		//
		public void OnGameStartComplete()
		{
			// Subscriptions start only after start visuals are configured, so board events during
			// setup do not reach these handlers.
			Board.DynamicMatchEvent += OnDynamicMatch;
			Board.ConsumptionEvent += OnConsumption;
			Board.ImportEvent += OnImport;

			foreach (WidgetElement widget in Board.Widgets)
			{
				widget.WidgetPendingEvent += OnWidgetPending;
				widget.WidgetTriggeredEvent += OnWidgetTriggered;
				widget.WidgetFinishedEvent += OnWidgetComplete;
			}

			Board.BeginSimulation();
			SetPhase( PlayPhase.PregamePowerups );      // Will progress to WaitingForStaticMove after animations have completed
		}

		// This needs to happen _AFTER_ we know that all visuals have completed
		//
		public void OnPostGameVisualsComplete()
		{
			if ( Board.Hud.State == HudState.PlayState.Winner )
			{
				// Short delay to let existing matches settle before finale state
				//
				Updater.ExecuteDelayed( () => { SetPhase( PlayPhase.FinaleExplodeExisting ); }, 0.5f );
			}
			else
			{
				// A loss waits for the board to settle before ending the round. A win instead runs
				// the finale after a short delay.
				SetPendingPhase( PlayPhase.ReadyForEndgame );
			}
		}

		public void SimulationUpdate( float timeDelta )
		{
			// Update the board in fixed time-slices
			//
			// SEE NOTE in BoardState.UpdateSimulation() about non-deterministic timing.
			// Currently the results are deterministic as long as the delta time received
			// from Unity is constant.
			//
			if ( Phase.Value == PlayPhase.Disposed )
			{
				// Updates arriving after disposal must stop here, since Board is null by then.
				return;     // This is a dumb race condition....
			}

			Board.UpdateSimulation( timeDelta );

			// Check for sustained settling of the board .....
			//
			if ( Board.Phase == BoardState.StatePhase.Static && ( CheckVisualsComplete == null || CheckVisualsComplete() ) )
			{
				_boardSettleCount += 1;
			}
			else
			{
				if ( _boardSettleCount != 0 ) Log.Show( Log.MATCH3_STATE_CHANNEL, "% " + string.Format( "BS RESET (LAST:{0})", _boardSettleCount ) );
				_boardSettleCount = 0;
			}

			// Check for phase change .....
			//
			if ( _boardSettleCount > 3  )
			{
				// While the dynamic checker still has candidates, nothing advances, not even a
				// pending phase.
				if ( Board.DynamicChecker.HasPendingCandidates )
				{
				}
				else if ( PendingPhase.Value != PlayPhase.None  )
				{
					Log.Show( Log.MATCH3_STATE_CHANNEL, "<< PENDING: " + PendingPhase.Value + ", BS:" + _boardSettleCount );
					PlayPhase phase = PendingPhase.Value;
					// Clear the pending phase before SetPhase so the new phase can queue its own
					// follow-up without it being wiped.
					PendingPhase.Value = PlayPhase.None;
					SetPhase( phase );
				}
				else if ( !IsEndOfGameInProcess )
				{
					// Any widgets pending trigger?
					//
					if ( _triggeredWidgets.Count > 0 )
					{
						SetPendingPhase( PlayPhase.WidgetTriggered );
						return;
					}

					// If the board has settled, and the results are evaluated as easy/hard .....
					// then we need to "prep for end" and set the next pending state to handle the last chance processing
					//
					if ( Board.Hud.IsEndOfGame )
					{
						// Only the first detection starts the finale. Later settled frames do
						// nothing once the end sequence has begun.
						if ( Phase.Value < PlayPhase.PrepForEndgame )
						{
							Debug.LogFormat( "Match3State.SimulationUpdate() end of game" );
							Board.Finale = true;

							if ( Board.Hud.ForceWinSet )
							{
								// If the HUD has _forced_ a winning state, then we skip the "prep for end"
								// state that would allow more matches
								//
								SetPhase( PlayPhase.ReadyForEndgame );
							}
							else
							{
								SetPhase( PlayPhase.PrepForEndgame );
							}
						}
					}
					else if ( Phase.Value == PlayPhase.WaitingForDynamicMove )
					{
						// Returning to WaitingForStaticMove re-evaluates the available moves and
						// may start a shuffle.
						SetPhase( PlayPhase.WaitingForStaticMove );
					}
				}
			}
		}

		//----- BOOSTS -----------------------------------

		public void StartSlingshotBoost()
		{
			GenericAudioPlayer.PlaySFX( "SFX_slingshot_arm" );
			SetPendingPhase( PlayPhase.StartSlingshotBoost );
		}

		public void ExecuteSlingshot( GemElement gem )
		{
			TotalSlingshotBoost += 1;
			TryDecrementPlayerInventory( MiderelInventoryConstants.InventoryItemType.Slingshot_Boost );
			// The HUD count is decremented separately from the stored inventory, which may not
			// exist.
			Board.Hud.SlingshotBoosts.Value -= 1;
			Actions.EvaluateSlingshot( Board, gem );
			ProcessActions( false );
			GenericAudioPlayer.PlaySFX( "SFX_slingshot_use" );
			SetPhase( PlayPhase.ExecuteSlingshotBoost );
		}

		public void StartShuffleBoost()
		{
			GenericAudioPlayer.PlaySFX( "SFX_shuffle_arm" );
			SetPendingPhase( PlayPhase.StartShuffleBoost );
		}

		public void ExecuteBoostShuffle()
		{
			// The counter set here is overwritten by PerformShuffle below.
			_consecutiveShuffleCount = -1;		// -1 allows for one round of free shuffle attempts before penalized boost
			TotalShuffleBoost += 1;
			TryDecrementPlayerInventory( MiderelInventoryConstants.InventoryItemType.Shuffle_Boost );
			Board.Hud.ShuffleBoosts.Value -= 1;
			GenericAudioPlayer.PlaySFX( "SFX_shuffle_use" );
			PerformShuffle();
		}

		public void CancelBoost()
		{
			SetPhase( PlayPhase.WaitingForStaticMove );
		}

		public void PerformShuffle()
		{
			_consecutiveShuffleCount = 0;
			SetPhase( PlayPhase.PrepForShuffle );
		}

		//----- PHASE LOGIC --------------------------------

		// Synchronous state changes -- these will process the _entire_ state
		//
		protected void SetPhase( PlayPhase phase )
		{
			Log.Show( Log.MATCH3_STATE_CHANNEL, "** PHASE: " + phase + " BS:" + _boardSettleCount );
			Phase.Value = phase;

			// NOTE: Phased processing cannot also be async!!! Phased processing must be COMPLETE in the same update
			//		 cycle to maintain determinism across devices (running different frame rates). If a state happens
			//		 to generate a new state when processing, then the process must chain phase setting syncrononosuly
			//		 until a wait state can be reached.
			//
			switch ( phase )
			{
				case PlayPhase.None:
					break;

				case PlayPhase.Startup:
					// This should go straight to PregamePowerups
					//
					if ( CheckVisualsComplete == null ) OnGameStartComplete();
					break;

				case PlayPhase.PregamePowerups:
					// Processed only if StartGame queued pregame powerup actions.
					if ( Actions.Actions.Count > 0 )
					{
						ProcessActions( false );
					}

					SetPendingPhase( PlayPhase.WaitingForStaticMove );
					break;

				case PlayPhase.WaitingForDynamicMove:
					// Accept any dynamic, i.e. slides/merges/gravity
					break;
					
				case PlayPhase.WaitingForStaticMove:
					// Evaluate potential moves
					Match3Data.Evaluator.FindMoves( Board, MoveList );

					// If there are no moves available, start the shuffling process ..... unless the game has ended
					//
					if ( !MoveList.HasMoves && !Board.Hud.IsEndOfGame )
					{
						// Reset so this new run without moves gets its full three shuffle
						// attempts.
						_consecutiveShuffleCount = 0;
						SetPhase( PlayPhase.PrepForShuffle );
					}
					break;

				case PlayPhase.ExecuteSlingshotBoost:
					Board.SetPhase( BoardState.StatePhase.Dynamic );
					SetPendingPhase( PlayPhase.WaitingForDynamicMove );
					break;

				case PlayPhase.PrepForShuffle:
					// Counter starts at 0 for each run without moves, so at most three shuffles
					// are tried before the HUD is told shuffles ran out. No further phase is set
					// here; the HUD drives the loss.
					if ( _consecutiveShuffleCount == 3 )
					{
						Board.Hud.NotifyOutOfShuffles();
					}
					else
					{
						_consecutiveShuffleCount += 1;
						BoardShuffler.Shuffle( Board );
						SetPhase( PlayPhase.ProcessingShuffle );		// Will trigger off to next phase in simulation-cycle
					}
					break;

				case PlayPhase.ProcessingShuffle:
					// This is the wait period for the BoardState to do its thing
					//
					if ( CheckVisualsComplete == null ) OnShuffleComplete();
					break;

				case PlayPhase.EndOfShuffle:
					// If moves exist, play resumes. Otherwise another shuffle is tried, up to the
					// three-shuffle cap.
					Match3Data.Evaluator.FindMoves( Board, MoveList );

					if ( MoveList.HasMoves )
					{
						// There is a race condition with previous intentional matches removing data model elements
						Updater.ExecuteNextFrame( () => { SetPhase( PlayPhase.WaitingForStaticMove ); } );
					}
					else
					{
						// The shuffle will run until we have moves to make or out of shuffles
						//
						// There is a race condition with previous intentional matches removing data model elements
						//
						Updater.ExecuteNextFrame( () => { SetPhase( PlayPhase.PrepForShuffle ); } );
					}
					break;

					//----- WIDGET ---------------------------

				case PlayPhase.WidgetTriggered:
					_boardSettleCount = 0;		// Reset ....
					SetPendingPhase( PlayPhase.PrepForWidget );
					break;

				case PlayPhase.PrepForWidget:
					// Stack order means the most recently triggered widget is processed first. The
					// Pop assumes SimulationUpdate only queued WidgetTriggered when the stack was
					// non-empty.
					_widgetInProcess = _triggeredWidgets.Pop();
					Actions.EvaluateWidgetTrigger( Board, _widgetInProcess );
					ProcessActions( false );
					SetPhase( PlayPhase.ProcessingWidget );
					break;

				case PlayPhase.ProcessingWidget:
					// This is the wait period for the visual elements to complete processing
					//
					if ( CheckVisualsComplete == null ) _widgetInProcess.NotifyProcessComplete();
					break;

				case PlayPhase.EndOfWidget:
					Board.SetPhase( BoardState.StatePhase.Dynamic );
					SetPhase( PlayPhase.WaitingForDynamicMove );
					// Cleared after the phase change, so moves stay restricted for the whole of
					// that SetPhase call.
					_widgetInProcess = null;
					break;

				//----- FINALE -------------------------------

				case PlayPhase.PrepForEndgame:
					{
						Debug.LogFormat( "Match3State.SetPhase() prepForendOfGame" );
						SetPendingPhase( PlayPhase.LastChanceBeforeEndGame );
					}
					break;

				case PlayPhase.LastChanceBeforeEndGame:
					{
						Debug.LogFormat( "Match3State.SetPhase() LastChanceBeforeEndOfGame" );

						if ( Board.Hud.IsEndOfGame )
						{
							Board.Hud.CheckForWin();
							SetPhase(PlayPhase.ShowOutroBanner);
						}
						else
						{
							// the "prep" is to fix any visual issues when the shuffle boost is cancelled
							//
							SetPhase( PlayPhase.WaitingForStaticMove );
						}
					}
					break;

				case PlayPhase.ShowOutroBanner:
					{
						Board.Hud.CheckForWin();
						if ( CheckVisualsComplete == null ) OnPostGameVisualsComplete();
					}
					break;

				case PlayPhase.ExtraMovesPurchased:
					TotalExtraMovesPackages += 1;
					SetPhase( PlayPhase.WaitingForStaticMove );			// Will assume state back to normal playing
					break;

				// This case loops. Each explode or grant step queues a return here, and it ends
				// only when no unblocked bombs remain and no moves are left, or the finale is
				// skipped.
				case PlayPhase.FinaleExplodeExisting:
					{
						Debug.LogFormat( "Match3State.SetPhase() FinaleExplodeExisting" );

						if ( SkipFinale )
						{
							SetPhase( PlayPhase.ReadyForEndgame );
							return;
						}
						else if ( CheckUnblockedBombsExist( false ) )
						{
							SetPhase( PlayPhase.FinaleExplodeExistingNormal );
						}
						else if ( CheckUnblockedBombsExist( true ) )
						{
							SetPhase( PlayPhase.FinaleExplodeExistingRainbow );
						}
						else if ( Board.Hud.Moves.Value > 0 )
						{
							SetPhase( PlayPhase.FinaleGrantBombs );
						}
						else
						{
							SetPhase( PlayPhase.ReadyForEndgame );
						}
					}
					break;


				case PlayPhase.FinaleExplodeExistingNormal:
					{
						Debug.LogFormat( "Match3State.SetPhase() FinaleExplodeExistingNormal" );
						// The last argument is true only when the board was not previously beaten.
						Actions.EvaluateFinaleExplodeBombs( Board, false, !PreviouslyBeaten );
						ProcessActions( false );
						SetPendingPhase( PlayPhase.FinaleExplodeExisting );
						Board.SetPhase( BoardState.StatePhase.Dynamic );
					}
					break;

				case PlayPhase.FinaleExplodeExistingRainbow:
					{
						Debug.LogFormat( "Match3State.SetPhase() FinaleExplodeExistingRainbow" );
						Actions.EvaluateFinaleExplodeBombs( Board, true, !PreviouslyBeaten );
						ProcessActions( false );
						SetPendingPhase( PlayPhase.FinaleExplodeExisting );
						Board.SetPhase( BoardState.StatePhase.Dynamic );
					}
					break;

				case PlayPhase.FinaleGrantBombs:
					{
						Debug.LogFormat( "Match3State.SetPhase() FinaleGrantBombs" );
						Actions.EvaluateFinaleGrantBombs( Board );
						ProcessActions( false );
						SetPendingPhase( PlayPhase.FinaleExplodeExisting );		// Will loop back to check for more existing ...
						Board.SetPhase( BoardState.StatePhase.Dynamic );
					}
					break;

				case PlayPhase.ReadyForEndgame:
					{
						Debug.LogFormat( "Match3State.SetPhase() ReadyForEndgame" );
						StartEndOfGame();
					}
					break;
			}
		}

		// Multi-step phase setting begins and is responsible for SetPhase on the concrete classes
		//
		protected void SetPendingPhase( PlayPhase requested )
		{
			PendingPhase.Value = requested;
			_boardSettleCount = 0;
			Log.Show( Log.MATCH3_STATE_CHANNEL, ">> PENDING: " + PendingPhase.Value );
		}

		protected void ProcessActions( bool isStaticMove )
		{
			// With no view to play them, the actions are applied to the board at once.
			if ( ProcessActionsEvent != null ) ProcessActionsEvent( Actions, isStaticMove );
			else Actions.Apply();
		}

		//----- PLAYER MOVES -------------------------------

		public bool TryStartMove( CellCoord first, CellCoord second, bool isDoubleTap )
		{
			if ( !isDoubleTap )
			{
				FunnelAnalyticsManager.FireFunnelEvent("01500_match_swap");
			}

			if ( Board.Hud.IsEndOfGame || IsEndOfGameInProcess )
			{
				return false;
			}

			if ( Phase.Value == PlayPhase.WaitingForStaticMove )
			{
				if ( isDoubleTap )
				{
					Move = MoveList.FindDoubleTapMove( first );
				}
				else
				{
					// Carpet spread is evaluated and processed before the move is looked up, so it
					// applies even when the swap turns out to be invalid.
					if ( Board.Model.UseCarpet )
					{
						CheckCarpetSwap( first, second );
					}

					Move = MoveList.FindMove( first, second );
				}
			}
			else
			{
				if ( isDoubleTap )
				{
					Move = Match3Data.Evaluator.EvaluateDynamicDoubleTap( Board, first.Row, first.Col );
				}
				else
				{
					if ( Board.Model.UseCarpet )
					{
						CheckCarpetSwap( first, second );
					}

					Move = Match3Data.Evaluator.EvaluateDynamicSwap( Board, first, second );
				}
			}

			FTUEStepDialog ftueDialog = UIDialogManager.GetLoadedDialog<FTUEStepDialog>();

			if ( Move != null && ftueDialog != null && ftueDialog.gameObject.activeInHierarchy )
			{
				List<FTUEModel.FTUECellCoord> ftueSteps = ftueDialog.GetStepMatches().Moves;
				// An empty step list accepts any move. Otherwise both swapped cells must appear
				// among the steps, and the first step that matches neither cell rejects the move.
				bool isValidMove = ftueSteps.Count == 0 ? true : false;

				foreach ( FTUEModel.FTUECellCoord ftueStep in ftueSteps )
				{
					if ( ftueStep.Col == Move.First.Col && ftueStep.Row == Move.First.Row )
					{
						isValidMove = true;
						continue;
					}
					else if ( ftueStep.Col == Move.Second.Col && ftueStep.Row == Move.Second.Row )
					{
						isValidMove = true;
						continue;
					}
					else
					{
						isValidMove = false;
						break;
					}
				}

				if ( isValidMove == false )
				{
					Move = null;
				}
			}

			if ( Move != null )
			{
				Move.LockForSwap( Board );
			}

			return ( Move != null );
		}

		public void OnCompleteMove()
		{
			// Requires a Move from a successful TryStartMove. It is null otherwise, and this call
			// would fail.
			Move.UnlockForSwap( Board );

			Board.Hud.Moves.Value -= 1;
			TotalMovesMade += 1;
			Actions.Evaluate( Board, Move );
			MoveList.Reset();
			Move = null;

			// The static-move flag is read here, before the phase switches to
			// WaitingForDynamicMove just below.
			ProcessActions( Phase.Value == PlayPhase.WaitingForStaticMove );
			Board.SetPhase( BoardState.StatePhase.Dynamic );
			SetPhase( PlayPhase.WaitingForDynamicMove );

			// Called after the phase change, so the tutorial dialog advances only once the move
			// has been applied.
			OnDynamicMoveComplete();
		}

		private void OnDynamicMoveComplete()
		{
			FTUEStepDialog ftueDialog = UIDialogManager.GetLoadedDialog<FTUEStepDialog>();

			if ( ftueDialog != null && ftueDialog.gameObject.activeInHierarchy )
			{
				List<FTUEModel.FTUECellCoord> ftueSteps = ftueDialog.GetStepMatches().Moves;
				bool isValidMove = ftueSteps.Count > 0 ? true : false;

				if (isValidMove)
				{
					GlobalGameDataManager.PlayNextStepFTUEDialog( Model.FTUEStep, OnFTUEComplete );
				}
				else
				{
					OnFTUEComplete();
				}
			}
		}

		public void OnFTUEComplete()
		{
		}

		public void OnCompleteMergeMove( CellCoord dest )
		{
			// Must run before OnCompleteMove, which clears Move.
			Move.Result.SpawnPoint = dest;

			OnCompleteMove();
		}

		public void OnShuffleComplete()
		{
			SetPhase( PlayPhase.EndOfShuffle );
		}

		public void OnExtraMovesPurchased(int extraMoves)
		{
			Board.Finale = false;
			Board.Hud.NotifyContinueGame(extraMoves);
			// The ExtraMovesPurchased phase counts the package and drops straight back to
			// WaitingForStaticMove. Board.Finale is cleared first so play resumes normally.
			SetPhase(PlayPhase.ExtraMovesPurchased);
			ExtraMovesPurchased += extraMoves;
			Debug.Log("<color=pink>Extra moves purchased: " + GetExtraMovesPurchased() + "</color>");
		}

		public int GetExtraMovesPurchased()
		{
			return ExtraMovesPurchased;
		}

		public int GetExtraMovesFromIncrementors()
		{
			return Board.Hud.GetExtraMovesFromIncrementors();
		}

		public Dictionary<string, int> GetGoalsCompleted()
		{
			return Board.Hud.GetGoalsCompleted();
		}

		//----- MOVE LOGIC ---------------------------------

		private void OnDynamicMatch( MoveResult match )
		{
			Log.Show( Log.MATCH3_STATE_CHANNEL, "** DYNAMIC MATCH **" );
			_boardSettleCount = 0;
			Actions.EvaluateDynamicMatch( Board, match );
			ProcessActions( false );
			Board.SetPhase( BoardState.StatePhase.Dynamic );

			// A match during a static wait means the board is moving. Other phases, such as
			// shuffles and widgets, keep their own phase.
			if ( Phase.Value == PlayPhase.WaitingForStaticMove )
			{
				SetPhase( PlayPhase.WaitingForDynamicMove );
			}
		}

		//----- GEM/ELEMENT PROCESSING ---------------------

		private void OnConsumption( CellElement cell )
		{
			_boardSettleCount = 0;
			Actions.EvaluateConsumption( Board, cell );
			ProcessActions( false );
		}

		private void OnImport( ImportElement cell )
		{
			_boardSettleCount = 0;
			Actions.EvaluateImport( Board, cell );
			ProcessActions( false );
		}

		//----- WIDGET PROCESSING --------------------------

		private void OnWidgetPending( WidgetElement widget )
		{
			_boardSettleCount = 0;
			_pendingWidgets.Add( widget );
		}

		private void OnWidgetTriggered( WidgetElement widget )
		{
			_boardSettleCount = 0;
			_pendingWidgets.Remove( widget );
			_triggeredWidgets.Push( widget );
		}

		private void OnWidgetComplete( WidgetElement widget )
		{
			SetPhase( PlayPhase.EndOfWidget );
		}

		//----- UTIL ---------------------------------------

		// This can provide greater player efficiency to allow a "pull-to-spread" mechanic that is effectively a
		// semi-complete move the instant the player swaps the gem onto a carpet to execute the sim-game CLEAR.
		//
		private void CheckCarpetSwap( CellCoord first, CellCoord second )
		{
			if ( Board.Carpets[first.Row, first.Col].Covered &&					// First is covered carpet
					!Board.Carpets[second.Row, second.Col].Covered &&			// Second is NOT covered carpet (we _pull here) ....
					Board.GetGemAt( first.Row, first.Col ).IsBomb )
			{
				Actions.EvaluateCarpetSpreadViaSwap( Board, second, first.GetDirection( second ) );
				ProcessActions( false );
			}
		}

		private bool CheckUnblockedBombsExist( bool processRainbows )
		{
			for ( int row = 0; row < Board.Rows; ++row )
			{
				for ( int col = 0; col < Board.Columns; ++col )
				{
					GemElement gem = Board.TryGetGemAt( row, col );

					// Bombs that are blocked or already pending destruction are skipped. This is
					// what lets the finale loop stop once every bomb is exploding.
					if ( gem != null &&
							gem.Data.IsBomb &&
							gem.TryGetNextBlocker() == null &&
							!gem.IsPendingDestruction )
					{
						// Normal and rainbow bombs are checked in separate passes, so all normal
						// bombs go off before any rainbow bomb.
						if ( gem.Data.IsRainbowBomb && processRainbows )
						{
							return true;
						}
						else if ( !gem.Data.IsRainbowBomb && !processRainbows )
						{
							return true;
						}
					}
				}
			}

			return false;
		}

		//-----------------------------------

		private void StartEndOfGame()
		{
			Log.Show( Log.MATCH3_STATE_CHANNEL, "**** End of Game: " + Board.Hud.State );

			switch ( Board.Hud.State )
			{
				case HudState.PlayState.Winner:
					// Coins are only worked out on a win, and before the EndWin phase is
					// published.
					CoinsFromStars = CalculateCoinsFromStars();
					CoinsFromBombs = CalculateCoinsFromBombs();
					SetPhase( PlayPhase.EndWin );
					break;

				case HudState.PlayState.OutOfMoves:
					SetPhase( PlayPhase.EndLoseOutOfMoves );
					break;

				case HudState.PlayState.OutOfTime:
					SetPhase( PlayPhase.EndLoseOutOfTime );
					break;

				case HudState.PlayState.OutOfShuffles:
					SetPhase( PlayPhase.EndLoseOutOfShuffles );
					break;
			}
		}

		public void DevOnlyForceWin()
		{
			Board.Hud.DevOnlyForceWin();
		}

		public void DevOnlyForceLose()
		{
			Board.Hud.DevOnlyForceLose();
		}

		public int CalculateCoinsFromStars()
		{
			int coins = 0;

			if ( PreviouslyBeaten )
			{
				// On a replay, only tiers newly reached pay. For example, previous best 1 and now
				// 3 stars pays silver plus gold. Equal or fewer stars pays nothing.
				if ( PreviousStars < 1 && Board.Hud.Stars.Value >= 1 )
				{
					coins += Match3Data.Global.BronzeStarCoins;
				}

				if ( PreviousStars < 2 && Board.Hud.Stars.Value >= 2 )
				{
					coins += Match3Data.Global.SilverStarCoins;
				}

				if ( PreviousStars < 3 && Board.Hud.Stars.Value >= 3 )
				{
					coins += Match3Data.Global.GoldStarCoins;
				}
			}
			else
			{
				if ( Board.Hud.Stars.Value >= 1 )
				{
					coins += Match3Data.Global.BronzeStarCoins;
				}

				if ( Board.Hud.Stars.Value >= 2 )
				{
					coins += Match3Data.Global.SilverStarCoins;
				}

				if ( Board.Hud.Stars.Value >= 3 )
				{
					coins += Match3Data.Global.GoldStarCoins;
				}
			}

			// Apply multiplier based on difficulty (only if on winning path of a hard board)
			//
			if ( Match3Data.Global.IsHardBoard( Model.GUID ) )
			{
				// The cast truncates. For example, 25 coins with a 1.5 multiplier gives 37.
				coins = (int)(coins * Match3Data.Global.HardLevelStarCoinMultiplier);
			}

			return coins;
		}

		public int CalculateCoinsFromBombs()
		{
			int coins = Board.Hud.FinaleCoins.Value;

			if ( Match3Data.Global.IsHardBoard( Model.GUID ) )
			{
				// Same truncation as for stars, applied to the finale coins the HUD accumulated.
				coins = (int)(coins * Match3Data.Global.HardLevelBombCoinMultiplier);
			}

			return coins;
		}

		private void TryDecrementPlayerInventory( MiderelInventoryConstants.InventoryItemType argItemType )
		{
			PlayerDataManager pdm = BaseManager<PlayerDataManager>.Instance;
			// With no player manager or model, inventory is not touched, but the HUD boost count
			// is still decremented by the caller.
			if ( pdm && PlayerDataManager.GetConcretePlayerModel<MiderelPlayerModel>() != null )
			{
				PlayerDataManager.GetConcretePlayerModel<MiderelPlayerModel>().DecreaseAmount( argItemType, 1 );				// Inventory item
			}
		}
	}
}
