using System.Collections.Generic;

namespace Mitosis.MatchThreeGame.Monte
{
    /// <summary>
    /// A level of a regression zone: the board Name.json and the strats to play it with.
    /// </summary>
    public class LevelInfo
    {
        public string Name;
        public bool Simulate = true;
        public List<StratInfo> Strats = new List<StratInfo>();
    }
}
