// Stand-in for Unity's SpriteAtlas: a loaded atlas is a blank placeholder whose sprites are blank too.
namespace UnityEngine.U2D
{
    public partial class SpriteAtlas : Object
    {
        public Sprite GetSprite(string name) { return new Sprite { name = name }; }
    }
}
