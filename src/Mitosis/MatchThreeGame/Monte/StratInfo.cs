namespace Mitosis.MatchThreeGame.Monte
{
    /// <summary>
    /// A strat to play a regression level with, and how many games.
    /// </summary>
    public class StratInfo
    {
        public Strat.StratLevel Name = Strat.StratLevel.Expert;
        public bool Simulate = true;
        public int NumSims = 100;
    }
}
