using System;

namespace Mitosis.MatchThreeGame
{
    /// <summary>
    /// A power-up the lose dialog may suggest: the inventory item and the store product that sells
    /// it.
    /// </summary>
    [Serializable]
    public class PowerupSuggestionModel
    {
        public string ItemKey = string.Empty;
        public string StoreProductKey = string.Empty;
    }
}
