/*
 * Tracks the per-level heads-up state of a match-three game: play state, score and stars, moves or
 * time, boost counts, finale coins and up to three goals. The constructor copies counts from the
 * board model and maps each goal to an index by colour or by goal type. It also reads boost counts
 * from the player inventory and subscribes to store purchases so those counts refresh;
 * CustomDispose removes that subscription. Gameplay code reports progress through the Notify and
 * Reserve methods. SimulationUpdate, called per tick while running, advances the timer, checks for
 * a win first and only then for running out of moves or time.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

namespace Mitosis.MatchThreeGame
{
    public class HudState : DisposableObject
    {
        /// <summary>
        /// Starts as Pregame until BeginSimulation. Winner and the three Out states end the game,
        /// but NotifyContinueGame can return to Running from any of them.
        /// </summary>
        public enum PlayState
        {
            Pregame,

            /// <summary>
            ///     The level has been launched.
            /// </summary>
            Running,

            Winner,

            OutOfMoves,
			OutOfTime,

            OutOfShuffles
        }

        /// <summary>
        /// Raised only by NotifyCollected, so only for relic and carpet goals, and only when a
        /// goal's remaining amount first reaches zero; colour goals never raise it.
        /// </summary>
        public event Action<Match3Constants.GoalType> GoalCompleteEvent;
       

        /// <summary>
        /// Goals beyond the first three in the model are ignored.
        /// </summary>
        private static readonly int MAX_GOALS = 3;
        public BoardModel Model { get; private set; }
        public PlayState State { get; private set; }
        public ObservableValue<int> Score { get; private set; }
        public ObservableValue<int> Stars { get; private set; }
        public ObservableValue<int> Moves { get; private set; }
		public ObservableValue<int> Time { get; private set; }
        public ObservableValue<int> SlingshotBoosts { get; private set; }
        public ObservableValue<int> ShuffleBoosts { get; private set; }
        public ObservableValue<int> FinaleCoins { get; private set; }
        /// <summary>
        /// Only accumulated by OnIncrementorGet; it does not change Moves.
        /// </summary>
        public int ExtraMovesFromIncrementors { get; private set; }
        public int GoalCount { get; private set; }
        /// <summary>
        /// Remaining amount per goal, counting down to zero; CheckForWin declares a win when every
        /// entry is zero.
        /// </summary>
        public ObservableValue<int>[] GoalAmounts { get; private set; }
        /// <summary>
        /// Bit Hash for use with Containr.HasColor
        /// </summary>
        public int GoalColors { get; private set; }
        /// <summary>
        /// Keyed by the integer colour value of each colour goal's gem; TypeToGoalIndex holds only
        /// relic and carpet goals.
        /// </summary>
        public Dictionary<int, int> ColorToGoalIndex { get; private set; }
        public Dictionary<Match3Constants.GoalType, int> TypeToGoalIndex { get; private set; }
        public bool ForceWinSet { get; private set; }
        /// <summary>
        /// A second countdown per goal, lowered only by ReserveColorCollected and overwritten by
        /// CopyData. IsAcceptingColor reads it instead of GoalAmounts, so it can reach zero before
        /// the real goal does.
        /// </summary>
        public int[] ReservedGoalAmounts { get; private set; }

        /// <summary>
        /// Built once from the TypeToGoalIndex keys, so it lists only relic and carpet goal types.
        /// </summary>
        public List<Match3Constants.GoalType> GoalList;
        
		/// <summary>
		/// Fractional seconds left; Time holds its floored whole-second value.
		/// </summary>
		float _timeLeft;

        public HudState(BoardState board)
        {
            Model = board.Model;
            State = PlayState.Pregame;
            Score = new ObservableValue<int>(0);
            Stars = new ObservableValue<int>(0);
            SlingshotBoosts = new ObservableValue<int>(0);
            ShuffleBoosts = new ObservableValue<int>(0);
            FinaleCoins = new ObservableValue<int>(0);
            // A timed level starts with 0 moves and a move-limited level with 0 seconds, so only
            // the relevant counter is in play.
            Moves = new ObservableValue<int>(Model.UsesTimer ? 0 :Model.Moves);
            Time = new ObservableValue<int>(Model.UsesTimer ? Model.TimeSeconds : 0);
			_timeLeft = (int)Time;
            ExtraMovesFromIncrementors = 0;
            GoalCount = Mathf.Min(MAX_GOALS, Model.Goals.Count);
            GoalAmounts = new ObservableValue<int>[GoalCount];
            ReservedGoalAmounts = new int[GoalCount];
            GoalColors = 0;
            ColorToGoalIndex = new Dictionary<int, int>();
            TypeToGoalIndex = new Dictionary<Match3Constants.GoalType, int>();

            for(int i = 0; i < GoalCount; ++i)
            {
                switch(Model.Goals[i].Type)
                {
                    case Match3Constants.GoalType.CollectGems:
                    case Match3Constants.GoalType.DropGems:
                    case Match3Constants.GoalType.DestroyGems:
                        {
                            // Colour values are ORed into GoalColors as bit flags; Dictionary.Add
                            // throws if two goals share a colour.
                            int color = (int)Match3Data.Gems[Model.Goals[i].Name].Model.Color;
                            GoalColors |= color;
                            ColorToGoalIndex.Add(color, i);
                            break;
                        }

                    case Match3Constants.GoalType.CollectRelics:
                        {
                            // Dictionary.Add throws if the model lists two goals of the same type.
                            TypeToGoalIndex.Add(Model.Goals[i].Type, i);
                            break;
                        }
                    case Match3Constants.GoalType.Carpet:
                        {
                            TypeToGoalIndex.Add(Model.Goals[i].Type, i);
                            // The carpet goal's amount is recomputed from the board and written
                            // back into the model, replacing the value the model held.
                            Model.Goals[i].Amount = CalculateCarpetGoal(board);
                            break;
                        }
                }

                GoalAmounts[i] = new ObservableValue<int>(Model.Goals[i].Amount);
                // Reserved amounts start equal to the goal amounts.
                ReservedGoalAmounts[i] = (int)GoalAmounts[i];
            }

            ForceWinSet = false;

            GoalList = new List<Match3Constants.GoalType>(TypeToGoalIndex.Keys);

            // Without a player data manager, both boost counts stay at 0.
            PlayerDataManager playerDataManager = BaseManager<PlayerDataManager>.Instance;
            if (playerDataManager != null)
            {
                SlingshotBoosts.Value = Convert.ToInt32(playerDataManager.GetConcretePlayerModelInstance<MiderelPlayerModel>().Amount(MiderelInventoryConstants.InventoryItemType.Slingshot_Boost));
                ShuffleBoosts.Value = Convert.ToInt32(playerDataManager.GetConcretePlayerModelInstance<MiderelPlayerModel>().Amount(MiderelInventoryConstants.InventoryItemType.Shuffle_Boost));
            }
            // This is a static event, so the subscription keeps this object referenced until
            // CustomDispose removes it.
            MiderelStoreManager.OnAnyPurchaseFinalized += MiderelStoreManager_OnAnyPurchaseFinalized;
        }

        /// <summary>
        /// Re-reads both boost counts from the inventory after any store purchase, whatever was
        /// bought.
        /// </summary>
        private void MiderelStoreManager_OnAnyPurchaseFinalized(StoreProductModel arg1, MiderelStoreManager.StorePurchasedFinalizedResult arg2)
        {

            PlayerDataManager playerDataManager = BaseManager<PlayerDataManager>.Instance;
            SlingshotBoosts.Value = Convert.ToInt32(playerDataManager.GetConcretePlayerModelInstance<MiderelPlayerModel>().Amount(MiderelInventoryConstants.InventoryItemType.Slingshot_Boost));
            ShuffleBoosts.Value = Convert.ToInt32(playerDataManager.GetConcretePlayerModelInstance<MiderelPlayerModel>().Amount(MiderelInventoryConstants.InventoryItemType.Shuffle_Boost));
        }

        protected override void CustomDispose()
        {
            MiderelStoreManager.OnAnyPurchaseFinalized -= MiderelStoreManager_OnAnyPurchaseFinalized;
            Model = null;
        }

        /// <summary>
        /// Copies play state, score, moves, time and goal progress from another instance; Stars,
        /// boosts and finale coins are not copied. The other instance needs at least as many goals
        /// as this one.
        /// </summary>
        public void CopyData(HudState that)
        {
            State = that.State;
            Score.Value = that.Score.Value;
            Moves.Value = that.Moves.Value;
            Time.Value = that.Time.Value;
            _timeLeft = that._timeLeft;

            for(int i = 0; i < GoalAmounts.Length; ++i)
            {
                GoalAmounts[i].Value = that.GoalAmounts[i].Value;
                ReservedGoalAmounts[i] = that.ReservedGoalAmounts[i];
            }
        }

        public bool IsRunning
        {
            get { return State == PlayState.Running; }
        }

        public bool IsEndOfGame
        {
            get { return (State == PlayState.Winner || State == PlayState.OutOfTime || State == PlayState.OutOfMoves || State == PlayState.OutOfShuffles); }
        }

        public bool Won
        {
            get { return State == PlayState.Winner; }
        }

        public bool Lost
        {
            get { return (State == PlayState.OutOfMoves || State == PlayState.OutOfTime || State == PlayState.OutOfShuffles); }
        }

		/// <summary>
		/// True if the user is in game
		/// </summary>
		public bool MidGame {
			get { return (State == PlayState.Running); }
		}

        public void BeginSimulation()
        {
            State = PlayState.Running;
        }

        /// <summary>
        /// Raises Stars by at most one per call, using strict greater-than. With Bronze 100 and
        /// Silver 200, one award taking the score from 0 to 250 gives one star, and the second star
        /// comes on the next award. At three stars nothing changes.
        /// </summary>
        public void AwardPoints(int points)
        {
            Score.Value += points;

            switch (Stars.Value)
            {
                case 0:
                    if (Score.Value > Model.BronzeScore)
                        Stars.Value += 1;
                    break;
                case 1:
                    if (Score.Value > Model.SilverScore)
                        Stars.Value += 1;
                    break;
                case 2:
                    if (Score.Value > Model.GoldScore)
                        Stars.Value += 1;
                    break;
            }
        }

        public bool HasColorGoal(int color)
        {
            return ColorToGoalIndex.ContainsKey(color);
        }

        /// <summary>
        /// True only for a colour goal whose reserved amount is still above zero; a colour without
        /// a goal gives false.
        /// </summary>
        public bool IsAcceptingColor(int color)
        {
            if (HasColorGoal(color))
            {
                int index = ColorToGoalIndex[color];
                return ReservedGoalAmounts[index] > 0;
            }

            return false;
        }

        public void ReserveColorCollected(int color, int amount = 1)
        {
            if (HasColorGoal(color))
            {
                int index = ColorToGoalIndex[color];
                // Clamped at zero, so reserving more than remains cannot make the count negative.
                ReservedGoalAmounts[index] = Mathf.Max(0, ReservedGoalAmounts[index] - amount);
            }
        }

        public void NotifyOutOfShuffles()
        {
            State = PlayState.OutOfShuffles;
        }

        public void NotifyColorCollected(int color, int amount = 1)
        {
            if (HasColorGoal(color))
            {
                int index = ColorToGoalIndex[color];
                // Clamped at zero; unlike NotifyCollected, this raises no GoalCompleteEvent.
                GoalAmounts[index].Value = Mathf.Max(0, (int)GoalAmounts[index] - amount);
            }
        }

        public void NotifyExtraMovesCollected(int amount)
        {
            NotifyContinueGame(amount);
        }

        /// <summary>
        /// Adds moves and resumes play whatever the current state, including after a win or a timed
        /// loss.
        /// </summary>
        public void NotifyContinueGame(int extraMoves)
        {
            Moves.Value += extraMoves;
            State = PlayState.Running;
        }

        public bool HasGoal(Match3Constants.GoalType goalType)
        {
            return TypeToGoalIndex.ContainsKey(goalType);
        }

        public void NotifyCollected(Match3Constants.GoalType goalType, int amount = 1)
        {
            if (HasGoal(goalType))
            {
                int index = TypeToGoalIndex[goalType];
                // previousValue makes the event fire only on the change from positive to zero, not
                // on later collections for a goal that is already finished.
                int previousValue = (int)GoalAmounts[index];
                GoalAmounts[index].Value = Mathf.Max(0, (int)GoalAmounts[index] - amount);

                //Reached a goal
                if (previousValue > 0 && GoalAmounts[index] == 0 && GoalCompleteEvent != null)
                {
                    GoalCompleteEvent(goalType);
                }
            }
        }

        public void NotifyFinaleCoinCollected()
        {
            FinaleCoins.Value++;
        }

        public void SimulationUpdate(float timeDelta)
        {
            // Does nothing outside Running, so the clock and the end checks stop once the game
            // ends.
            if(State != PlayState.Running)
                return;

            if(Model.UsesTimer)
            {
                _timeLeft -= timeDelta;
                // For example, 10.0 left minus 0.3 gives 9.7, floored to 9; Time is written only
                // when the whole second changes and never goes below 0.
                int newTime = (int)Mathf.Floor(_timeLeft);
                newTime = Mathf.Max(newTime, 0);

                if(newTime != (int)Time)
                {
                    Time.Value = newTime;
                }
            }
            
            // The win check runs before the loss checks, so finishing the last goal on the last
            // move or second counts as a win.
            if(CheckForWin())
                return;

            // Boost counts are re-read from the inventory on every running tick that does not end
            // in a win.
            PlayerDataManager playerDataManager = BaseManager<PlayerDataManager>.Instance;

            if(playerDataManager != null)
            {
                SlingshotBoosts.Value = Convert.ToInt32(playerDataManager.GetConcretePlayerModelInstance<MiderelPlayerModel>().Amount(MiderelInventoryConstants.InventoryItemType.Slingshot_Boost));
                ShuffleBoosts.Value = Convert.ToInt32(playerDataManager.GetConcretePlayerModelInstance<MiderelPlayerModel>().Amount(MiderelInventoryConstants.InventoryItemType.Shuffle_Boost));
            }            

            if(Model.UsesTimer)
            {
                // Loss is decided only here, after the win check has failed on the same tick.
                if(Time == 0)
                {
                    State = PlayState.OutOfTime;
                    Debug.Log("HUD: LOSER - OUT OF TIME");
                }
            }
            else
            {
                if(Moves == 0)
                {
                    State = PlayState.OutOfMoves;
                    Debug.Log("HUD: LOSER - OUT OF MOVES");
                }
            }
        }

        public bool CheckForWin()
        {
            // With zero goals the loop never runs, so the result is an immediate win.
            bool didWin = true;

            for(int i = 0; i < GoalCount; ++i)
                didWin &= GoalAmounts[i] == 0;

            if(didWin)
            {
                State = PlayState.Winner;
                Debug.Log("HUD: WINNER");

                FinaleCoins.ChangeValue(FinaleCoins.Value);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Zeroes every goal and sets score and stars directly, bypassing AwardPoints; the win
        /// itself is declared by the next CheckForWin.
        /// </summary>
        public void DevOnlyForceWin()
        {
            for(int i = 0; i < GoalCount; ++i)
                GoalAmounts[i].Value = 0;

            ForceWinSet = true;
            Score.Value = 1000;
            Stars.Value = 3;
        }

        public void DevOnlyForceLose()
        {
            // Leads to OutOfMoves on the next running SimulationUpdate of a move-limited level; a
            // timed level does not check Moves.
            Moves.Value = 0;
        }

        private int CalculateCarpetGoal(BoardState board)
        {
            // Counts every cell that holds a carpet not yet covered.
            int carpetGoal = 0;
            for (int i = 0; i < board.Rows; i++)
            {
                for (int j = 0; j < board.Columns; j++)
                {
                    if (board.Carpets[i, j] != null && !board.Carpets[i, j].IsCovered)
                        ++carpetGoal;
                }
            }
            return carpetGoal;
        }

        public void OnIncrementorGet(int numMoves)
        {
            ExtraMovesFromIncrementors += numMoves;
            Debug.Log("<color=yellow>Incrementor + " + numMoves + "</color> TOTAL = " + ExtraMovesFromIncrementors);
        }

        public int GetExtraMovesFromIncrementors()
        {
            return ExtraMovesFromIncrementors;
        }

        /// <summary>
        /// Returns the remaining amount of each goal, keyed by goal-type name for relic and carpet
        /// goals and by colour name for colour goals. The first log line prints GoalColors in
        /// binary.
        /// </summary>
        public Dictionary<string, int> GetGoalsCompleted()
        {
            Debug.Log(Convert.ToString(GoalColors, 2));
            Dictionary<string, int> ret = new Dictionary<string, int>();
            // First add the non-color goals like Carpet and Relic
            foreach(Match3Constants.GoalType m in GoalList)
            {             
                ret.Add(GoalTypeToString(m), (int)GoalAmounts[TypeToGoalIndex[m]]);
            }

            // Iterate through Colors for color goals
            foreach(Match3Constants.Color m in Enum.GetValues(typeof(Match3Constants.Color)))
            {                
                if(HasColorGoal((int)m))
                {
                    ret.Add(ColorToString(m), (int)GoalAmounts[ColorToGoalIndex[((int)m)]]);
                }                
            }
            
            return ret;
        }

        public string GoalTypeToString(Match3Constants.GoalType type)
        {
            // Goal types not listed below fall through to this placeholder text.
            string ret = "[Goal type not found! :(]";
            switch(type)
            {
                case Match3Constants.GoalType.Carpet:
                    {
                        return "Carpet";
                    }
                case Match3Constants.GoalType.CollectGems:
                    {
                        return "CollectGems";
                    }
                case Match3Constants.GoalType.CollectRelics:
                    {
                        return "CollectRelics";
                    }
                case Match3Constants.GoalType.DestroyGems:
                    {
                        return "DestroyGems";
                    }
                case Match3Constants.GoalType.DropGems:
                    {
                        return "DropGems";
                    }
            }

            return ret;
        }

        public string ColorToString(Match3Constants.Color color)
        {
            // Colours not listed below fall through to this placeholder text.
            string ret = "Color not found! :(]";
            switch(color)
            {
                case Match3Constants.Color.Blue:
                    {
                        return "Blue";
                    }
                case Match3Constants.Color.Red:
                    {
                        return "Red";
                    }
                case Match3Constants.Color.Green:
                    {
                        return "Green";
                    }
                case Match3Constants.Color.Purple:
                    {
                        return "Purple";
                    }
                case Match3Constants.Color.Orange:
                    {
                        return "Orange";
                    }
                case Match3Constants.Color.Inert:
                    {
                        return "Inert";
                    }
                case Match3Constants.Color.HorzBomb:
                    {
                        return "HorzBomb";
                    }
                case Match3Constants.Color.VertBomb:
                    {
                        return "VertBomb";
                    }
                case Match3Constants.Color.RadialBomb:
                    {
                        return "RadialBomb";
                    }
                case Match3Constants.Color.RainbowBomb:
                    {
                        return "RainbowBomb";
                    }
                case Match3Constants.Color.Yellow:
                    {
                        return "Yellow";
                    }
                case Match3Constants.Color.Random1:
                    {
                        return "Random1";
                    }
                case Match3Constants.Color.Random2:
                    {
                        return "Random2";
                    }
                case Match3Constants.Color.Random3:
                    {
                        return "Random3";
                    }
                case Match3Constants.Color.Dropper:
                    {
                        return "Dropper";
                    }
                case Match3Constants.Color.None:
                    {
                        return "None";
                    }
            }

            return ret;
        }
    }
}
