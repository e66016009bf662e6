/*
 * Moves a Toggle's RectTransform by fixed offsets to give hover and press feedback. Hover offsets
 * are applied on select or pointer enter and undone on deselect or pointer exit. Press offsets
 * follow pointer down and up, and a value change made with non-pointer input plays a 0.1 s press
 * hop through a coroutine. _isHoverOffset and _isPressOffset record which offsets are applied, so
 * each is undone once and OnDisable can move the item back. Offsets add to the current position,
 * so every apply must be paired with the opposite call.
 */
using System.Collections;
using PeglinUI.ControllerSupport;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace PeglinUI
{
    public class ToggleOffsetItem : MonoBehaviour, IPointerDownHandler, IPointerUpHandler, ISelectHandler, IDeselectHandler, IPointerEnterHandler, IPointerExitHandler
    {
        public float XOffsetHover;
        public float YOffsetHover;
        public float XOffsetPress;
        public float YOffsetPress;

        private Toggle _toggle;
        private RectTransform _rectTransform;
        private UnityEngine.Events.UnityAction<bool> _pressAction;
        private bool _isHoverOffset;
        private bool _isPressOffset;
        
        //Used to determine if mouse can affect hover. Needed because of scrolling.
        private bool _canHover;
        /// <summary>
        /// Compared with Input.mousePosition every frame to compute _canHover.
        /// </summary>
        private Vector3 _previousMousePosition;

        /// <summary>
        /// Animates with a small hop
        /// </summary>
        private IEnumerator PressDepressController(){
            Offset(XOffsetPress, YOffsetPress);
            _isPressOffset = true;
            // Waits in real time, so the hop still finishes while Time.timeScale is zero or
            // changed.
            yield return new WaitForSecondsRealtime(.1f);
            Offset(-XOffsetPress, -YOffsetPress);
            _isPressOffset = false;
        }

        private void OnEnable(){
            if(_toggle == null) {
                _toggle = GetComponent<Toggle>();
            }
            // Ignores the new value, so the hop plays when the toggle turns either on or off. It
            // plays only for non-pointer input and only while the object is active, since a
            // coroutine cannot start on an inactive object.
            _pressAction = (x) => {
                if(!ControllerInputManager.IsPointerBased && gameObject.activeInHierarchy) {
                    StartCoroutine(PressDepressController());
                }
            };
            _rectTransform = GetComponent<RectTransform>();
            _toggle.onValueChanged.AddListener(_pressAction);
        }

        private void Update()
        {
            // True only on frames where the mouse has moved since the previous frame; a pointer
            // enter without mouse movement then applies no hover.
            _canHover = Input.mousePosition != _previousMousePosition;
            _previousMousePosition = Input.mousePosition;
        }

        private void OnDisable(){
            _toggle.onValueChanged.RemoveListener(_pressAction);

            //reset the button back to normal position so things aren't messed up when they return
            if(_isHoverOffset){
                Offset(-XOffsetHover, -YOffsetHover);
                _isHoverOffset = false;
            }
            if(_isPressOffset){
                Offset(-XOffsetPress, -YOffsetPress);
                _isPressOffset = false;
            }
        }

        private void Offset(float x, float y){
            Vector3 localPosition = _rectTransform.localPosition;
            _rectTransform.localPosition = new Vector3(localPosition.x + x, localPosition.y + y, localPosition.z);
        }

        public void OnPointerDown(UnityEngine.EventSystems.PointerEventData eventData)
        {
            // A non-interactable toggle gets no press offset, and a pointer up while it is
            // non-interactable likewise skips the undo.
            if(!_toggle.interactable){
                return;
            }
            Offset(XOffsetPress, YOffsetPress);
            _isPressOffset = true;
        }

        public void OnPointerUp(UnityEngine.EventSystems.PointerEventData eventData)
        {
            if(!_toggle.interactable){
                return;
            }
            Offset(-XOffsetPress, -YOffsetPress);
            _isPressOffset = false;
        }

        public void OnSelect(BaseEventData eventData)
        {
            DoHoverOffset();
        }

        public void OnDeselect(BaseEventData eventData)
        {
            DoUnhoverOffset();
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            if (_canHover)
            {
                DoHoverOffset();
            }
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            DoUnhoverOffset();
        }

        private void DoHoverOffset()
        {
            // The flag keeps a second select or enter from stacking the offset, so a select
            // followed by a pointer enter moves the item only once.
            if (!_toggle.interactable || _isHoverOffset)
            {
                return;
            }

            Offset(XOffsetHover, YOffsetHover);
            _isHoverOffset = true;
        }

        private void DoUnhoverOffset()
        {
            // Uses the same checks as DoHoverOffset. If the toggle is non-interactable, the hover
            // offset stays in place until OnDisable undoes it.
            if (!_toggle.interactable || !_isHoverOffset)
            {
                return;
            }

            Offset(-XOffsetHover, -YOffsetHover);
            _isHoverOffset = false;
        }
    }
}
