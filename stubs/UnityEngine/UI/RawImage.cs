// Stand-in for Unity UI's RawImage: a graphic that shows a texture; it holds what is set.
namespace UnityEngine.UI
{
    public class RawImage : MaskableGraphic
    {
    }
}
