/*
 * Static initialize and uninitialize hooks for the decorator meta game; both are empty.
 */
namespace Mitosis.DecoratorMetaGame
{
    public static class DecoratorMetaData
    {
        public static void Initialize()
        {
        }

        public static void Uninitialize()
        {
        }
    }
}
