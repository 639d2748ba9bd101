namespace Mitosis.MatchThreeGame
{
    /// <summary>
    /// Read-only wrapper over a DigModel, in the pattern of RelicData.
    /// </summary>
    public class DigData
    {
        /// <SUMMARY>
        /// Constructors
        /// </SUMMARY>
        public DigData(DigModel model)
        {
            Model = model;
        }

        /// <SUMMARY>
        /// Public properties
        /// </SUMMARY>
        public DigModel Model { get; private set; }
        public string Name { get { return Model.Name; } }
    }
}
