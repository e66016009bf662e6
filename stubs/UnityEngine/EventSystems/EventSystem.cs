// Stand-in for Unity UI's EventSystem: the current event system, the selected object (sending OnDeselect and
// OnSelect when it changes) and the input module it runs each frame.
using System;
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
    public class EventSystem : UIBehaviour
    {
        private static readonly List<EventSystem> EventSystems = new List<EventSystem>();

        private GameObject _firstSelected;
        [NonSerialized] private GameObject _currentSelected;
        [NonSerialized] private BaseInputModule _currentInputModule;
        [NonSerialized] private bool _selectionGuard;

        static EventSystem()
        {
            PlayerLoop.Resetting += () => EventSystems.Clear();
        }

        public static EventSystem current
        {
            get => EventSystems.Count > 0 ? EventSystems[0] : null;
            set
            {
                // An event system that is not in the list is ignored without a word here, unlike
                // Unity, which logs an error for it.
                if (EventSystems.Remove(value))
                {
                    EventSystems.Insert(0, value);
                }
            }
        }

        public GameObject firstSelectedGameObject
        {
            get => _firstSelected;
            set => _firstSelected = value;
        }

        public GameObject currentSelectedGameObject => _currentSelected;

        public bool alreadySelecting => _selectionGuard;

        public void SetSelectedGameObject(GameObject selected)
        {
            SetSelectedGameObject(selected, new BaseEventData(this));
        }

        public void SetSelectedGameObject(GameObject selected, BaseEventData pointer)
        {
            if (_selectionGuard)
            {
                Debug.LogError("Attempting to select " + selected + " while already selecting an object.");
                return;
            }
            _selectionGuard = true;
            if (selected == _currentSelected)
            {
                _selectionGuard = false;
                return;
            }
            ExecuteEvents.Execute(_currentSelected, pointer, ExecuteEvents.deselectHandler);
            _currentSelected = selected;
            ExecuteEvents.Execute(_currentSelected, pointer, ExecuteEvents.selectHandler);
            _selectionGuard = false;
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            EventSystems.Add(this);
        }

        protected override void OnDisable()
        {
            if (_currentInputModule != null)
            {
                _currentInputModule.DeactivateModule();
                _currentInputModule = null;
            }
            EventSystems.Remove(this);
            base.OnDisable();
        }

        /// <summary>Activates the first input module that wants to run, then has it process its input each frame.</summary>
        protected virtual void Update()
        {
            if (current != this)
            {
                return;
            }
            if (_currentInputModule != null && !_currentInputModule.isActiveAndEnabled)
            {
                _currentInputModule.DeactivateModule();
                _currentInputModule = null;
            }
            foreach (BaseInputModule module in GetComponents<BaseInputModule>())
            {
                if (module.isActiveAndEnabled)
                {
                    module.UpdateModule();
                }
            }
            // A module is chosen only while none is current, so a running module keeps running as
            // long as it stays active and enabled; Unity chooses again every frame, switching to
            // the first module that should activate, or else to the first supported one.
            if (_currentInputModule == null)
            {
                foreach (BaseInputModule module in GetComponents<BaseInputModule>())
                {
                    if (module.isActiveAndEnabled && module.IsModuleSupported() && module.ShouldActivateModule())
                    {
                        _currentInputModule = module;
                        module.ActivateModule();
                        return;
                    }
                }
                return;
            }
            _currentInputModule.Process();
        }
    }
}
