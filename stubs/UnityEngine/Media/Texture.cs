// Stand-in for Unity's Texture and Texture2D: a size, a filter mode and, for Texture2D, pixels that can be set and read.
namespace UnityEngine
{
    public class Texture : Object
    {
        public int width { get; internal set; }

        public int height { get; internal set; }

        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
    }

    public class Texture2D : Texture
    {
        private readonly Color[] _pixels;

        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            this.width = width;
            this.height = height;
            format = textureFormat;
            _pixels = new Color[System.Math.Max(0, width) * System.Math.Max(0, height)];
        }

        public TextureFormat format { get; }

        /// <summary>The pixel at (x, y), counted from the bottom left; coordinates outside the texture are clamped.</summary>
        public Color GetPixel(int x, int y)
        {
            if (_pixels.Length == 0)
            {
                return new Color(0f, 0f, 0f, 0f);
            }
            x = Mathf.Clamp(x, 0, width - 1);
            y = Mathf.Clamp(y, 0, height - 1);
            return _pixels[y * width + x];
        }

        public void SetPixel(int x, int y, Color color)
        {
            if (x >= 0 && y >= 0 && x < width && y < height)
            {
                _pixels[y * width + x] = color;
            }
        }

        /// <summary>Uploads the pixels to the graphics card in the engine; here they are already where GetPixel reads them.</summary>
        public void Apply(bool updateMipmaps = true, bool makeNoLongerReadable = false)
        {
        }
    }

    public enum FilterMode
    {
        Point,
        Bilinear
    }

    public enum TextureFormat
    {
        ARGB32
    }
}
