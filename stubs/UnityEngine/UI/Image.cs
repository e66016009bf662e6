// Stand-in for Unity UI's Image: holds its sprite.
namespace UnityEngine.UI
{
    public class Image : MaskableGraphic
    {
        private Sprite _sprite;

        public Sprite sprite
        {
            get => _sprite;
            set => _sprite = value;
        }
    }
}
