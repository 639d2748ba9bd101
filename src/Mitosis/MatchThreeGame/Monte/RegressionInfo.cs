using System.Collections.Generic;

namespace Mitosis.MatchThreeGame.Monte
{
    /// <summary>
    /// A regression file: the zones, levels and strats RegressionMain simulates.
    /// </summary>
    public class RegressionInfo
    {
        public string Name;
        public List<ZoneInfo> Zones = new List<ZoneInfo>();
    }
}
