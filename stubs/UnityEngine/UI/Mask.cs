// Stand-in for Unity UI's Mask: clips its children's graphics; here it only holds its settings.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class Mask : UIBehaviour
    {
        public RectTransform rectTransform => transform as RectTransform;
    }
}
