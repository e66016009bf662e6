// Stand-in for Unity UI's Selectable: the base of the interactive UI elements. It holds interactable, its
// navigation and target graphic; Select() and a left pointer press make it the event system's selection, and a
// move event follows the explicit navigation.
using System;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class Selectable : UIBehaviour, IMoveHandler, IPointerDownHandler, IPointerUpHandler, IPointerEnterHandler, IPointerExitHandler, ISelectHandler, IDeselectHandler
    {
        public enum Transition
        {
            None,
            ColorTint,
            Animation
        }

        private Navigation _navigation = Navigation.defaultNavigation;
        /// <summary>
        /// The transition is stored, but no tint or animation is ever applied; Unity changes the
        /// target graphic as the pointer, press and selection state changes.
        /// </summary>
        private Transition _transition = Transition.ColorTint;
        private Graphic _targetGraphic;
        private bool _interactable = true;
        [NonSerialized] private bool _isPointerInside;
        [NonSerialized] private bool _isPointerDown;
        [NonSerialized] private bool _hasSelection;

        public Navigation navigation
        {
            get => _navigation;
            set => _navigation = value;
        }

        public Transition transition
        {
            get => _transition;
            set => _transition = value;
        }

        public Image image
        {
            get => _targetGraphic as Image;
            set => _targetGraphic = value;
        }

        /// <summary>Turning it off deselects it, as the engine does.</summary>
        public bool interactable
        {
            get => _interactable;
            set
            {
                if (_interactable == value)
                {
                    return;
                }
                _interactable = value;
                if (!value && EventSystem.current != null && EventSystem.current.currentSelectedGameObject == gameObject)
                {
                    EventSystem.current.SetSelectedGameObject(null);
                }
            }
        }

        protected override void Awake()
        {
            base.Awake();
            if (_targetGraphic == null)
            {
                _targetGraphic = GetComponent<Graphic>();
            }
        }

        protected override void OnDisable()
        {
            _isPointerInside = false;
            _isPointerDown = false;
            _hasSelection = false;
            base.OnDisable();
        }

        /// <summary>Interactable, and no CanvasGroup above it has turned interaction off.</summary>
        public virtual bool IsInteractable()
        {
            if (!_interactable)
            {
                return false;
            }
            // Every ancestor's groups are checked; Unity stops at a group with ignoreParentGroups
            // set, which this stub's CanvasGroup lacks.
            for (Transform t = transform; t != null; t = t.parent)
            {
                foreach (CanvasGroup group in t.GetComponents<CanvasGroup>())
                {
                    if (group.enabled && !group.interactable)
                    {
                        return false;
                    }
                }
            }
            return true;
        }

        public virtual void Select()
        {
            if (EventSystem.current == null || EventSystem.current.alreadySelecting)
            {
                return;
            }
            EventSystem.current.SetSelectedGameObject(gameObject);
        }

        /// <summary>
        /// Only Explicit mode gives a neighbour, and every other mode gives null; Unity's
        /// Automatic, Horizontal and Vertical modes search for the nearest selectable in that
        /// direction.
        /// </summary>
        public Selectable FindSelectableOnLeft()
        {
            return _navigation.mode == Navigation.Mode.Explicit ? _navigation.selectOnLeft : null;
        }

        public Selectable FindSelectableOnRight()
        {
            return _navigation.mode == Navigation.Mode.Explicit ? _navigation.selectOnRight : null;
        }

        public Selectable FindSelectableOnUp()
        {
            return _navigation.mode == Navigation.Mode.Explicit ? _navigation.selectOnUp : null;
        }

        public Selectable FindSelectableOnDown()
        {
            return _navigation.mode == Navigation.Mode.Explicit ? _navigation.selectOnDown : null;
        }

        public virtual void OnMove(AxisEventData eventData)
        {
            Selectable next = null;
            switch (eventData.moveDir)
            {
                case MoveDirection.Left:
                    next = FindSelectableOnLeft();
                    break;
                case MoveDirection.Right:
                    next = FindSelectableOnRight();
                    break;
                case MoveDirection.Up:
                    next = FindSelectableOnUp();
                    break;
                case MoveDirection.Down:
                    next = FindSelectableOnDown();
                    break;
            }
            if (next != null && next.IsActive())
            {
                eventData.selectedObject = next.gameObject;
            }
        }

        public virtual void OnPointerDown(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left)
            {
                return;
            }
            if (IsInteractable() && _navigation.mode != Navigation.Mode.None && EventSystem.current != null)
            {
                EventSystem.current.SetSelectedGameObject(gameObject, eventData);
            }
            _isPointerDown = true;
        }

        public virtual void OnPointerUp(PointerEventData eventData)
        {
            if (eventData.button == PointerEventData.InputButton.Left)
            {
                _isPointerDown = false;
            }
        }

        public virtual void OnPointerEnter(PointerEventData eventData)
        {
            _isPointerInside = true;
        }

        public virtual void OnPointerExit(PointerEventData eventData)
        {
            _isPointerInside = false;
        }

        public virtual void OnSelect(BaseEventData eventData)
        {
            _hasSelection = true;
        }

        public virtual void OnDeselect(BaseEventData eventData)
        {
            _hasSelection = false;
        }
    }
}
