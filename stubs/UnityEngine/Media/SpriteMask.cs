// Stand-in for Unity's SpriteMask: holds the sprite that shapes the mask; masks nothing.
namespace UnityEngine
{
    public class SpriteMask : Renderer
    {
        [SerializeField] private Sprite _sprite;

        public Sprite sprite
        {
            get => _sprite;
            set => _sprite = value;
        }

        internal override Bounds GetLocalBounds()
        {
            return _sprite != null ? _sprite.bounds : new Bounds(Vector3.zero, Vector3.zero);
        }
    }
}
