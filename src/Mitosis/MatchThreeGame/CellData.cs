namespace Mitosis.MatchThreeGame
{
    /// <summary>
    /// Read-only wrapper over a CellModel, in the pattern of GemData.
    /// </summary>
    public class CellData
    {
        /// <SUMMARY>
        /// Constructors
        /// </SUMMARY>
        public CellData(CellModel model)
        {
            Model = model;
        }

        /// <SUMMARY>
        /// Public properties
        /// </SUMMARY>
        public CellModel Model { get; private set; }
        public string Name { get { return Model.Name; } }
        public Match3.CellType CellType { get { return Model.Type; } }
    }
}
