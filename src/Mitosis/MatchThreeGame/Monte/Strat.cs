using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json.Linq;

namespace Mitosis.MatchThreeGame.Monte
{
    /// <summary>
    /// How the simulated player picks its moves, read from "&lt;StratLevel&gt;.json" in the strat
    /// folder: SkillPercentile (1 plays the best-valued move, 0 the worst, 0.5 the middle one),
    /// Depth (how many moves it looks ahead, at least 1) and SkillNoise (the spread, from move to
    /// move, of a normal draw added to the percentile). A move is valued by playing it on a
    /// scratch copy of the game: goal progress first, then score, then a win, plus the best value
    /// of the moves after it, Depth moves deep; a lookahead stops at the end of the game unless
    /// the player plays until it wins.
    /// </summary>
    public class Strat : DisposableObject
    {
        public enum StratLevel
        {
            Novice,
            Expert,
        }

        private const double GoalWeight = 1000.0;
        private const double WinValue = 1000000.0;

        private readonly MCState[] _scratch;
        private readonly IRandom _random;

        public Strat(string stratFilePath, StratLevel stratLevel, MCState state, bool playUntilWin)
        {
            JObject o = JObject.Parse(File.ReadAllText(Path.Combine(stratFilePath, stratLevel.ToString() + ".json")));
            Level = stratLevel;
            SkillPercentile = (double)o["SkillPercentile"];
            Depth = (int)o["Depth"];
            SkillNoise = (double)o["SkillNoise"];
            PlayUntilWin = playUntilWin;

            _random = RandomService.Inst.Create();
            // One scratch game per lookahead level, reused for every move valued at that level.
            _scratch = new MCState[Depth];
            for (int i = 0; i < Depth; ++i)
            {
                _scratch[i] = new MCState(state.Board.Model, state.Board.Difficulty, state.Board.GemList);
            }
        }

        public StratLevel Level { get; private set; }
        public double SkillPercentile { get; private set; }
        public int Depth { get; private set; }
        public double SkillNoise { get; private set; }
        public bool PlayUntilWin { get; private set; }

        protected override void CustomDispose()
        {
            foreach (MCState scratch in _scratch)
            {
                scratch.Dispose();
            }
        }

        /// <summary>
        /// Ranks the moves in state.MoveList by value and takes the one at this move's
        /// percentile.
        /// </summary>
        public ValidMove ChooseMove(MCState state)
        {
            List<KeyValuePair<double, ValidMove>> ranked = new List<KeyValuePair<double, ValidMove>>(state.MoveList.Count);
            for (int i = 0; i < state.MoveList.Count; ++i)
            {
                ranked.Add(new KeyValuePair<double, ValidMove>(Value(state, state.MoveList[i], Depth), state.MoveList[i]));
            }
            ranked.Sort((a, b) => b.Key.CompareTo(a.Key));

            double percentile = Math.Min(1.0, Math.Max(0.0, SkillPercentile + SkillNoise * NextGaussian()));
            return ranked[(int)Math.Round((1.0 - percentile) * (ranked.Count - 1))].Value;
        }

        private double Value(MCState before, ValidMove move, int depth)
        {
            MCState after = _scratch[depth - 1];
            after.CopyData(before);
            if (!after.PlayMove(move))
            {
                return double.MinValue;
            }

            HudState hudBefore = before.Board.Hud;
            HudState hudAfter = after.Board.Hud;
            double value = hudAfter.Score.Value - hudBefore.Score.Value;
            bool won = true;
            for (int i = 0; i < hudAfter.GoalCount; ++i)
            {
                value += GoalWeight * (hudBefore.GoalAmounts[i].Value - hudAfter.GoalAmounts[i].Value);
                won &= hudAfter.GoalAmounts[i].Value == 0;
            }
            if (won)
            {
                return value + WinValue;
            }

            if (depth > 1 && (PlayUntilWin || !hudAfter.IsEndOfGame) && after.FindMoves())
            {
                double best = double.MinValue;
                for (int i = 0; i < after.MoveList.Count; ++i)
                {
                    best = Math.Max(best, Value(after, after.MoveList[i], depth - 1));
                }
                value += best;
            }
            return value;
        }

        /// <summary>
        /// A standard normal draw (Box-Muller).
        /// </summary>
        private double NextGaussian()
        {
            double u = 1.0 - _random.NextDouble();
            return Math.Sqrt(-2.0 * Math.Log(u)) * Math.Cos(2.0 * Math.PI * _random.NextDouble());
        }
    }
}
