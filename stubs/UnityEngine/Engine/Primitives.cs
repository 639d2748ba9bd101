// Stands in for Unity's GameObject.CreatePrimitive and PrimitiveType: a primitive is a plain
// GameObject named after its type (nothing is drawn).
namespace UnityEngine
{
    public enum PrimitiveType
    {
        Quad,
        Cube,
        Sphere
    }

    public sealed partial class GameObject
    {
        public static GameObject CreatePrimitive(PrimitiveType type)
        {
            return new GameObject(type.ToString());
        }
    }
}
