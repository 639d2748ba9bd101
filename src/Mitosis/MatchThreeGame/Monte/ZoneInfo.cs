using System.Collections.Generic;

namespace Mitosis.MatchThreeGame.Monte
{
    /// <summary>
    /// A zone of a regression file: its boards are under "$Name/Export" in the boards path, its
    /// strats under Name in the strat path.
    /// </summary>
    public class ZoneInfo
    {
        public string Name;
        public bool Simulate = true;
        public List<LevelInfo> Levels = new List<LevelInfo>();
    }
}
