// TEMPORARY: until the engine track lands; delete then
namespace UnityEngine
{
    public class Sprite : Object { }
}
