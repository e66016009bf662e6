// Stand-in for Unity's Material and Shader: a material keeps its properties and keywords in dictionaries.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Material : Object
    {
        private const string ColorProperty = "_Color";
        private const string MainTexProperty = "_MainTex";

        private Shader _shader;
        private readonly Dictionary<string, float> _floats = new Dictionary<string, float>();
        private readonly Dictionary<string, Color> _colors = new Dictionary<string, Color>();
        private readonly Dictionary<string, Texture> _textures = new Dictionary<string, Texture>();
        private readonly Dictionary<string, Vector2> _textureOffsets = new Dictionary<string, Vector2>();
        private readonly Dictionary<string, Vector2> _textureScales = new Dictionary<string, Vector2>();
        private readonly HashSet<string> _keywords = new HashSet<string>();

        /// <summary>
        /// Unity's public constructors take a Shader or a Material; this one is internal and sets
        /// no shader, so the material's shader stays null.
        /// </summary>
        internal Material()
        {
            name = "Default-Material";
        }

        /// <summary>A copy of the material: its shader, properties and keywords.</summary>
        public Material(Material source)
        {
            name = source.name;
            CopyPropertiesFromMaterial(source);
        }

        public Color color
        {
            get => GetColor(ColorProperty);
            set => SetColor(ColorProperty, value);
        }

        public Vector2 mainTextureOffset
        {
            get => GetTextureOffset(MainTexProperty);
            set => SetTextureOffset(MainTexProperty, value);
        }

        public Vector2 mainTextureScale
        {
            get => GetTextureScale(MainTexProperty);
            set => SetTextureScale(MainTexProperty, value);
        }

        public void CopyPropertiesFromMaterial(Material mat)
        {
            _shader = mat._shader;
            Copy(mat._floats, _floats);
            Copy(mat._colors, _colors);
            Copy(mat._textures, _textures);
            Copy(mat._textureOffsets, _textureOffsets);
            Copy(mat._textureScales, _textureScales);
            _keywords.Clear();
            _keywords.UnionWith(mat._keywords);
        }

        private static void Copy<T>(Dictionary<string, T> from, Dictionary<string, T> to)
        {
            to.Clear();
            foreach (KeyValuePair<string, T> pair in from)
            {
                to[pair.Key] = pair.Value;
            }
        }

        public void SetFloat(string name, float value)
        {
            _floats[name] = value;
        }

        public float GetFloat(string name)
        {
            return _floats.TryGetValue(name, out float value) ? value : 0f;
        }

        public void SetColor(string name, Color value)
        {
            _colors[name] = value;
        }

        /// <summary>The color set under the name; white for the unset main color, as a new sprite material has.</summary>
        public Color GetColor(string name)
        {
            if (_colors.TryGetValue(name, out Color value))
            {
                return value;
            }
            return name == ColorProperty ? Color.white : new Color(0f, 0f, 0f, 0f);
        }

        public void SetTextureOffset(string name, Vector2 value)
        {
            _textureOffsets[name] = value;
        }

        public Vector2 GetTextureOffset(string name)
        {
            return _textureOffsets.TryGetValue(name, out Vector2 value) ? value : Vector2.zero;
        }

        public void SetTextureScale(string name, Vector2 value)
        {
            _textureScales[name] = value;
        }

        public Vector2 GetTextureScale(string name)
        {
            return _textureScales.TryGetValue(name, out Vector2 value) ? value : Vector2.one;
        }
    }

    public class Shader : Object
    {
        private static readonly Dictionary<string, Shader> Shaders = new Dictionary<string, Shader>();

        private Shader(string name)
        {
            this.name = name;
        }

        /// <summary>The shader of that name; every name is found, as a placeholder.</summary>
        public static Shader Find(string name)
        {
            // Unlike Unity, where Shader.Find gives null for a name that no shader has, any name
            // here, null included, gives a shader. One object is kept per name and reused, and a
            // new one is made once that object has been destroyed.
            if (!Shaders.TryGetValue(name ?? "", out Shader shader) || !shader)
            {
                shader = new Shader(name ?? "");
                Shaders[name ?? ""] = shader;
            }
            return shader;
        }
    }
}
