// Stand-in for Unity UI's input modules: BaseInputModule, PointerInputModule and StandaloneInputModule. Clicks
// reach the UI from the start through ExecuteEvents; the pointer module sends pointer enter and exit as the
// pointer moves over the graphics that the canvases' raycasters find.
using System;
using UnityEngine.UI;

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
        [NonSerialized] private GameObject _pointerEnter;

        /// <summary>
        /// Finds the object under the pointer (of the canvases' raycasters, the highest sorting order; the later
        /// raycaster on a tie) and, as it changes, sends exit to the last object and its parents up to the one both
        /// share, then enter to the new object and its parents up to that one.
        /// </summary>
        protected void ProcessPointerHover()
        {
            Vector2 position = Input.mousePosition;
            GameObject over = null;
            int order = int.MinValue;
            foreach (GraphicRaycaster raycaster in FindObjectsOfType<GraphicRaycaster>())
            {
                Graphic hit = raycaster.Raycast(position);
                int sortingOrder = raycaster.GetComponent<Canvas>().sortingOrder;
                if (hit != null && sortingOrder >= order)
                {
                    over = hit.gameObject;
                    order = sortingOrder;
                }
            }
            if (over == _pointerEnter)
            {
                return;
            }
            var data = new PointerEventData(eventSystem) { position = position };
            Transform common = CommonParent(_pointerEnter, over);
            for (Transform t = _pointerEnter != null ? _pointerEnter.transform : null; t != null && t != common; t = t.parent)
            {
                ExecuteEvents.Execute(t.gameObject, data, ExecuteEvents.pointerExitHandler);
            }
            _pointerEnter = over;
            for (Transform t = over != null ? over.transform : null; t != null && t != common; t = t.parent)
            {
                ExecuteEvents.Execute(t.gameObject, data, ExecuteEvents.pointerEnterHandler);
            }
        }

        private static Transform CommonParent(GameObject a, GameObject b)
        {
            if (a == null || b == null)
            {
                return null;
            }
            for (Transform t = a.transform; t != null; t = t.parent)
            {
                for (Transform u = b.transform; u != null; u = u.parent)
                {
                    if (u == t)
                    {
                        return t;
                    }
                }
            }
            return null;
        }
    }
}
