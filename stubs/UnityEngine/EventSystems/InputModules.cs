// Stand-in for Unity UI's input modules: BaseInputModule, PointerInputModule and StandaloneInputModule. Clicks on
// named UI elements reach the UI from the start through ExecuteEvents; the pointer module sends the mouse's events
// to what the raycasters find under the pointer.
using System;
using System.Collections.Generic;
using System.Linq;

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

    /// <summary>
    /// The mouse's events: each frame the object under the pointer (the first that an enabled raycaster finds) gets
    /// OnPointerEnter / OnPointerExit when it changes; the left button sends OnPointerDown to it (or the nearest
    /// parent that handles it), OnDrag to what was pressed while the pointer moves with the button held, and on
    /// release OnPointerUp, then OnPointerClick when released over what was pressed.
    /// </summary>
    public abstract class PointerInputModule : BaseInputModule
    {
        [NonSerialized] private GameObject _pointerEnter;
        [NonSerialized] private GameObject _pointerPress;
        [NonSerialized] private GameObject _pointerDrag;
        [NonSerialized] private Vector2 _lastPosition;

        protected void ProcessMouseEvent()
        {
            Vector2 position = Input.mousePosition;
            var data = new PointerEventData(eventSystem)
            {
                button = PointerEventData.InputButton.Left,
                position = position,
                delta = position - _lastPosition
            };
            _lastPosition = position;
            GameObject over = null;
            foreach (BaseRaycaster raycaster in BaseRaycaster.Enabled)
            {
                over = raycaster.Raycast(position).FirstOrDefault();
                if (over != null)
                {
                    break;
                }
            }
            if (over != _pointerEnter)
            {
                ExitAndEnter(data, over);
            }
            if (Input.GetMouseButtonDown(0))
            {
                _pointerPress = ExecuteEvents.ExecuteHierarchy(over, data, ExecuteEvents.pointerDownHandler) ?? ExecuteEvents.GetEventHandler<IPointerClickHandler>(over);
                _pointerDrag = ExecuteEvents.GetEventHandler<IDragHandler>(over);
            }
            else if (_pointerDrag != null && Input.GetMouseButton(0) && data.delta != Vector2.zero)
            {
                ExecuteEvents.Execute(_pointerDrag, data, ExecuteEvents.dragHandler);
            }
            if (Input.GetMouseButtonUp(0))
            {
                ExecuteEvents.Execute(_pointerPress, data, ExecuteEvents.pointerUpHandler);
                if (_pointerPress != null && ExecuteEvents.GetEventHandler<IPointerClickHandler>(over) == _pointerPress)
                {
                    ExecuteEvents.Execute(_pointerPress, data, ExecuteEvents.pointerClickHandler);
                }
                _pointerPress = null;
                _pointerDrag = null;
            }
        }

        /// <summary>Exit to the old object and its parents that do not hold the new one; enter to the new one and its parents that do not hold the old.</summary>
        private void ExitAndEnter(PointerEventData data, GameObject over)
        {
            List<GameObject> left = Hierarchy(_pointerEnter);
            List<GameObject> entered = Hierarchy(over);
            foreach (GameObject go in left.Where(g => !entered.Contains(g)))
            {
                ExecuteEvents.Execute(go, data, ExecuteEvents.pointerExitHandler);
            }
            foreach (GameObject go in entered.Where(g => !left.Contains(g)))
            {
                ExecuteEvents.Execute(go, data, ExecuteEvents.pointerEnterHandler);
            }
            _pointerEnter = over;
        }

        private static List<GameObject> Hierarchy(GameObject go)
        {
            var list = new List<GameObject>();
            for (Transform t = go != null ? go.transform : null; t != null; t = t.parent)
            {
                list.Add(t.gameObject);
            }
            return list;
        }
    }
}
