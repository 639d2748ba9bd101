// Stand-in for Unity's renderers and render assets: nothing is drawn. Renderers and materials keep
// what is set on them; textures and sprites are blank placeholders of a size.
using System.Collections.Generic;

namespace UnityEngine
{
    public partial class Renderer : Component
    {
        Material[] _materials;
        public Material material { get { return materials[0]; } }
        /// <summary>
        /// Unity returns a fresh array of per-renderer material copies; this stub keeps and returns
        /// one array holding a single blank material.
        /// </summary>
        public Material[] materials { get { return _materials ?? (_materials = new[] { new Material() }); } }
    }

    public partial class SpriteRenderer : Renderer
    {
        [field: SerializeField] public Sprite sprite { get; set; }
        [field: SerializeField] public Color color { get; set; } = Color.white;
    }

    public partial class Material : Object
    {
        readonly Dictionary<string, object> _properties = new Dictionary<string, object>();
        public Vector2 mainTextureOffset { get; set; }
        public void SetColor(string name, Color value) { _properties[name] = value; }
        public void SetFloat(string name, float value) { _properties[name] = value; }
    }

    public partial class Texture : Object
    {
        public int width { get; protected set; }
        public int height { get; protected set; }
    }

    public partial class Texture2D : Texture
    {
        internal Texture2D() : this(4, 4) { }
        public Texture2D(int width, int height) { this.width = width; this.height = height; }
        public static Texture2D whiteTexture { get; } = new Texture2D(4, 4);
    }

    public partial class Sprite : Object
    {
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) { return new Sprite { name = texture.name }; }
    }
}
