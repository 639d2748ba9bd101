/*
 * Serializable key and value string pair, both empty by default.
 */
namespace Mitosis.DecoratorMetaGame {
    [System.Serializable]
    public class TextDataModel {
        public string Key = string.Empty;
        public string Value = string.Empty;
    }
}
