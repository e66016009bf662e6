// Stand-in for Unity's SpriteRenderer: holds the sprite, color, flips, draw mode and size; renders nothing.
namespace UnityEngine
{
    public class SpriteRenderer : Renderer
    {
        [SerializeField] private Sprite _sprite;
        [SerializeField] private Color _color = Color.white;
        [SerializeField] private bool _flipX;
        [SerializeField] private bool _flipY;
        [SerializeField] private SpriteDrawMode _drawMode;
        [SerializeField] private Vector2 _size = Vector2.one;
        [SerializeField] private SpriteMaskInteraction _maskInteraction;

        public Sprite sprite
        {
            get => _sprite;
            set
            {
                _sprite = value;
                if (_drawMode == SpriteDrawMode.Simple && value != null)
                {
                    _size = value.bounds.size;
                }
            }
        }

        public Color color
        {
            get => _color;
            set => _color = value;
        }

        public bool flipX
        {
            get => _flipX;
            set => _flipX = value;
        }

        /// <summary>The drawn size in local units: the sprite's own size in Simple mode, the set size otherwise.</summary>
        public Vector2 size
        {
            get => _drawMode == SpriteDrawMode.Simple && _sprite != null ? (Vector2)_sprite.bounds.size : _size;
            set => _size = value;
        }

        public SpriteMaskInteraction maskInteraction
        {
            get => _maskInteraction;
            set => _maskInteraction = value;
        }

        internal override Bounds GetLocalBounds()
        {
            if (_sprite == null)
            {
                return new Bounds(Vector3.zero, Vector3.zero);
            }
            Bounds b = _sprite.bounds;
            if (_drawMode != SpriteDrawMode.Simple)
            {
                b.size = new Vector3(_size.x, _size.y, 0f);
            }
            Vector3 c = b.center;
            b.center = new Vector3(_flipX ? -c.x : c.x, _flipY ? -c.y : c.y, c.z);
            return b;
        }
    }

    public enum SpriteDrawMode
    {
        /// <summary>
        /// Unity also has Sliced and Tiled, but this stub has only Simple, so the checks against
        /// Simple always find it and the set size is never used.
        /// </summary>
        Simple
    }

    public enum SpriteMaskInteraction
    {
        None,
        VisibleInsideMask
    }
}
