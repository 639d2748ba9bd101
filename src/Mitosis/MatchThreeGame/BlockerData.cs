namespace Mitosis.MatchThreeGame
{
    /// <summary>
    /// Read-only wrapper over a BlockerModel that folds the property strings into one flags value,
    /// in the pattern of GemData.
    /// </summary>
    public class BlockerData
    {
        /// <SUMMARY>
        /// Constructors
        /// </SUMMARY>
        public BlockerData(BlockerModel model)
        {
            Model = model;
            Properties = (Match3.BlockerProperties)Match3.BlockerPropertiesConverter.FromStringList(model.Properties);
        }

        /// <SUMMARY>
        /// Public properties
        /// </SUMMARY>
        public BlockerModel Model { get; private set; }
        public string Name { get { return Model.Name; } }
        public Match3.BlockerType Type { get { return Model.Type; } }
        public int MaxHp { get { return Model.MaxHP; } }
        public Match3.BlockerProperties Properties { get; private set; }
    }
}
