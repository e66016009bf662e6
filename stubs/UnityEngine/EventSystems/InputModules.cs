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

    public class StandaloneInputModule : PointerInputModule
    {
        /// <summary>Selects the event system's first selected object when nothing is selected yet.</summary>
        public override void ActivateModule()
        {
            base.ActivateModule();
            EventSystem system = eventSystem;
            if (system == null)
            {
                return;
            }
            GameObject toSelect = system.currentSelectedGameObject;
            if (toSelect == null)
            {
                toSelect = system.firstSelectedGameObject;
            }
            system.SetSelectedGameObject(toSelect, GetBaseEventData());
        }

        public override void Process()
        {
        }
    }
}
