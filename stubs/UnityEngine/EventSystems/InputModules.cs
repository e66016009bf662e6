// Stand-in for Unity UI's input modules: BaseInputModule, PointerInputModule and StandaloneInputModule. Input
// reaches the UI from the start through ExecuteEvents, so processing reads nothing by itself.
using System;

namespace UnityEngine.EventSystems
{
    public abstract class BaseInputModule : UIBehaviour
    {
        [NonSerialized] private EventSystem _eventSystem;

        protected EventSystem eventSystem => _eventSystem != null ? _eventSystem : (_eventSystem = GetComponent<EventSystem>());

        public abstract void Process();

        public virtual void UpdateModule()
        {
        }

        public virtual bool IsModuleSupported()
        {
            return true;
        }

        public virtual bool ShouldActivateModule()
        {
            return enabled && gameObject.activeInHierarchy;
        }

        public virtual void ActivateModule()
        {
        }

        public virtual void DeactivateModule()
        {
        }

        protected virtual BaseEventData GetBaseEventData()
        {
            return new BaseEventData(eventSystem);
        }
    }

    public abstract class PointerInputModule : BaseInputModule
    {
    }
}
