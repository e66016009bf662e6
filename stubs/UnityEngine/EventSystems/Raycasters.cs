// Stand-in for Unity UI's BaseRaycaster: the base of the components that find what the pointer is over.
namespace UnityEngine.EventSystems
{
    public abstract class BaseRaycaster : UIBehaviour
    {
    }
}
