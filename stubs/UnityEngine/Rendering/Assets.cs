// Stand-in for the Unity engine: art assets. Loaded from Resources they are blank placeholders named after the path;
// they hold what the scripts set on them and draw nothing. A material has a shader, as in Unity: a blank one, or the
// one its asset file names (Resources.Load reads an art asset's <path>.asset fields, such as "m_Shader").
using System.Collections.Generic;

namespace UnityEngine
{
    public class Texture : Object
    {
        public virtual int width { get; protected set; } = 1;
        public virtual int height { get; protected set; } = 1;
    }

    public class Texture2D : Texture
    {
        readonly Color[] pixels;

        public Texture2D(int width, int height)
        {
            this.width = width;
            this.height = height;
            pixels = new Color[width * height];
        }

        internal Texture2D() : this(1, 1) { }

        /// <summary>
        /// Coordinates outside the texture throw here or land on another row; Unity clamps or
        /// repeats them by the texture's wrap mode.
        /// </summary>
        public void SetPixel(int x, int y, Color color) { pixels[y * width + x] = color; }

        public void Apply() { }
    }

    public sealed class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }

        /// <summary>
        /// The pivot argument is ignored here; a Unity sprite keeps it.
        /// </summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot)
        {
            return new Sprite { texture = texture, rect = rect, name = texture != null ? texture.name : "" };
        }
    }

    public class Shader : Object { }

    public class Material : Object
    {
        readonly Dictionary<string, Color> colors = new Dictionary<string, Color>();
        readonly Dictionary<string, float> floats = new Dictionary<string, float>();
        readonly Dictionary<string, Vector2> textureScales = new Dictionary<string, Vector2>();
        readonly Dictionary<string, Vector2> textureOffsets = new Dictionary<string, Vector2>();
        [SerializeField] Shader m_Shader = new Shader();

        public Material(Shader shader) { this.shader = shader; }

        public Material(Material source)
        {
            name = source.name;
            shader = source.shader;
            foreach (var pair in source.colors) colors[pair.Key] = pair.Value;
            foreach (var pair in source.floats) floats[pair.Key] = pair.Value;
            foreach (var pair in source.textureScales) textureScales[pair.Key] = pair.Value;
            foreach (var pair in source.textureOffsets) textureOffsets[pair.Key] = pair.Value;
        }

        internal Material() { }

        public Shader shader { get { return m_Shader; } set { m_Shader = value; } }

        public Color color { get { return GetColor("_Color"); } set { SetColor("_Color", value); } }

        /// <summary>
        /// Unity answers from the material's shader; here it is true only for "_Color" and for
        /// names set as colors, floats or texture scales.
        /// </summary>
        public bool HasProperty(string propertyName) { return colors.ContainsKey(propertyName) || floats.ContainsKey(propertyName) || textureScales.ContainsKey(propertyName) || propertyName == "_Color"; }

        public Color GetColor(string propertyName) { return colors.TryGetValue(propertyName, out Color c) ? c : Color.white; }

        public void SetColor(string propertyName, Color value) { colors[propertyName] = value; }

        public float GetFloat(string propertyName) { return floats.TryGetValue(propertyName, out float f) ? f : 0f; }

        public void SetFloat(string propertyName, float value) { floats[propertyName] = value; }

        public void SetTextureScale(string propertyName, Vector2 scale) { textureScales[propertyName] = scale; }

        public void SetTextureOffset(string propertyName, Vector2 offset) { textureOffsets[propertyName] = offset; }
    }
}
