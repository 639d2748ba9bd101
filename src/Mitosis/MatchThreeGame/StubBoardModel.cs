/*
 * Board model that satisfies IBoardModel by returning its private fields through one getter each.
 */
namespace Mitosis.MatchThreeGame
{
    using Mitosis;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Converters;
    using System.Collections.Generic;
    using UnityEngine;

    [System.Serializable]
    public class StubBoardModel : IBoardModel
    {
        private string GUID = string.Empty;
        private bool UsesTimer;
        private bool SkipFinale;
        /// <summary>
        /// Constructor defaults: 20 moves and 90 seconds, with the timer and finale flags false.
        /// </summary>
        private int Moves = 20;
        private int TimeSeconds = 90;
        /// <summary>
        /// Never assigned in this class, so GetGoals returns null, not an empty list, for a
        /// constructed instance.
        /// </summary>
        List<IGoalModel> Goals;
        private int MaxLossStreak;

        public StubBoardModel()
        {
        }

        public string GetGUID()
        {
            return GUID;
        }

        public bool GetUsesTimer()
        {
            return UsesTimer;
        }

        public bool GetSkipFinale()
        {
            return SkipFinale;
        }

        public int GetMoves()
        {
            return Moves;
        }

        public int GetTimeSeconds()
        {
            return TimeSeconds;
        }

        public List<IGoalModel> GetGoals()
        {
            return Goals;
        }

        public int GetMaxLossStreak()
        {
            return MaxLossStreak;
        }
    }
}
