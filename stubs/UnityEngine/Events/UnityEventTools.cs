// Stand-in for the editor's UnityEventTools: how a scene or prefab file gets its persistent listeners (a button's
// onClick list), which Instantiate copies with the prefab.
using UnityEngine.Events;

namespace UnityEditor.Events
{
    public static class UnityEventTools
    {
        public static void AddPersistentListener(UnityEvent unityEvent, UnityAction call)
        {
            unityEvent.AddPersistentCall(call);
        }
    }
}
