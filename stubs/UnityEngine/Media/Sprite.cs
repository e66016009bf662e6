// Stand-in for Unity's Sprite: a placeholder with a name, a texture, a rect, a pivot and pixels per unit.
namespace UnityEngine
{
    public class Sprite : Object
    {
        private Texture2D _texture;
        private Rect _rect;
        private Vector2 _pivot;
        private float _pixelsPerUnit = 100f;

        private Sprite()
        {
        }

        public Texture2D texture => _texture;

        public Rect rect => _rect;

        /// <summary>The pivot in pixels, from the bottom left of the rect.</summary>
        public Vector2 pivot => _pivot;

        public float pixelsPerUnit => _pixelsPerUnit;

        /// <summary>The sprite's box in its own units, around the pivot.</summary>
        public Bounds bounds
        {
            get
            {
                Vector2 size = _rect.size / _pixelsPerUnit;
                Vector2 center = (_rect.size * 0.5f - _pivot) / _pixelsPerUnit;
                return new Bounds(new Vector3(center.x, center.y, 0f), new Vector3(size.x, size.y, 0f));
            }
        }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot)
        {
            return Create(texture, rect, pivot, 100f);
        }

        /// <summary>A sprite showing the rect of the texture (which may be null for a placeholder); pivot is relative, 0 to 1.</summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit)
        {
            return new Sprite
            {
                _texture = texture,
                _rect = rect,
                _pivot = new Vector2(pivot.x * rect.width, pivot.y * rect.height),
                _pixelsPerUnit = pixelsPerUnit > 0f ? pixelsPerUnit : 100f
            };
        }
    }
}
