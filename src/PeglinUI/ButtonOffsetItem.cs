/*
 * Nudges a button's RectTransform by fixed offsets while it is hovered, selected or pressed, and
 * takes each nudge back when that state ends. Two flags record which offsets are applied right
 * now, and OnDisable subtracts whatever is still applied so the button goes back to where it
 * started. Hover offsets are guarded by their flag, so repeated select or enter events do not
 * stack. For non-pointer input, a click runs a short coroutine that holds the press offset for 0.1
 * seconds of real time.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using PeglinUI.ControllerSupport;

namespace PeglinUI {
    [RequireComponent(typeof(Button))]
    public class ButtonOffsetItem : MonoBehaviour, IPointerDownHandler, IPointerUpHandler, ISelectHandler, IDeselectHandler, IPointerEnterHandler, IPointerExitHandler {
        public float XOffsetHover;

        public float YOffsetHover;

        public float XOffsetPress;

        public float YOffsetPress;

        private Button _button;

        private RectTransform _rectTransform;

        private UnityEngine.Events.UnityAction _pressAction;

        private bool _isHoverOffset;

        private bool _isPressOffset;

        private bool _canHover;

        private Vector3 _previousMousePosition;

        private void OnEnable() {
            if (_button == null) {
                _button = GetComponent<Button>();
            }
            // The listener is kept in a field so OnDisable can remove the same delegate instance,
            // and a new one is made on each enable. Only controller-style input gets the timed
            // press, because pointer input already gets OnPointerDown and OnPointerUp.
            _pressAction = delegate {
                if (!ControllerInputManager.IsPointerBased && gameObject.activeInHierarchy) {
                    StartCoroutine(PressDepressController());
                }
            };
            _rectTransform = GetComponent<RectTransform>();
            _button.onClick.AddListener(_pressAction);
        }

        private void Update() {
            // Hover from pointer enter only counts if the mouse moved since the previous frame, so
            // a button that appears under a still cursor is not offset.
            _canHover = Input.mousePosition != _previousMousePosition;
            _previousMousePosition = Input.mousePosition;
        }

        private void OnDisable() {
            _button.onClick.RemoveListener(_pressAction);
            // Offsets are relative to the current position, so undoing them here keeps the button
            // from staying shifted when it is enabled again.
            if (_isHoverOffset) {
                Offset(0f - XOffsetHover, 0f - YOffsetHover);
                _isHoverOffset = false;
            }
            if (_isPressOffset) {
                Offset(0f - XOffsetPress, 0f - YOffsetPress);
                _isPressOffset = false;
            }
        }

        private void Offset(float x, float y) {
            Vector3 localPosition = _rectTransform.localPosition;
            _rectTransform.localPosition = new Vector3(localPosition.x + x, localPosition.y + y, localPosition.z);
        }

        public void OnPointerDown(PointerEventData eventData) {
            if (_button.interactable) {
                Offset(XOffsetPress, YOffsetPress);
                _isPressOffset = true;
            }
        }

        public void OnPointerUp(PointerEventData eventData) {
            // The press offset is added on down and subtracted on up relative to the current
            // position, so down and up need to pair up while the button is interactable.
            if (_button.interactable) {
                Offset(0f - XOffsetPress, 0f - YOffsetPress);
                _isPressOffset = false;
            }
        }

        public void OnSelect(BaseEventData eventData) {
            DoHoverOffset();
        }

        public void OnDeselect(BaseEventData eventData) {
            DoUnhoverOffset();
        }

        public void OnPointerEnter(PointerEventData eventData) {
            if (_canHover) {
                DoHoverOffset();
            }
        }

        public void OnPointerExit(PointerEventData eventData) {
            DoUnhoverOffset();
        }

        private void DoHoverOffset() {
            if (_button.interactable && !_isHoverOffset) {
                Offset(XOffsetHover, YOffsetHover);
                _isHoverOffset = true;
            }
        }

        private void DoUnhoverOffset() {
            if (_button.interactable && _isHoverOffset) {
                Offset(0f - XOffsetHover, 0f - YOffsetHover);
                _isHoverOffset = false;
            }
        }

        private System.Collections.IEnumerator PressDepressController() {
            Offset(XOffsetPress, YOffsetPress);
            _isPressOffset = true;
            // Real time is used, so the press still finishes when the time scale is zero.
            yield return new WaitForSecondsRealtime(0.1f);
            Offset(0f - XOffsetPress, 0f - YOffsetPress);
            _isPressOffset = false;
        }
    }
}
