// Stand-in for Rewired's RewiredEventSystem: Unity UI's EventSystem as Rewired's UI integration ships it.
using UnityEngine.EventSystems;

namespace Rewired.Integration.UnityUI
{
    public class RewiredEventSystem : EventSystem
    {
    }
}
