// Stand-in for Unity UI's GraphicRaycaster: a canvas's raycaster; it only holds its enabled state here.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class GraphicRaycaster : BaseRaycaster
    {
    }
}
