/*
 * Exposes pointer press and release on a button as inspector events, raised only while the button
 * is interactable.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace PeglinUI.UIUtils
{
    [RequireComponent(typeof(Button))]
    public class ButtonDownUpHandler : MonoBehaviour, IPointerDownHandler, IPointerUpHandler
    {
        public UnityEvent onPointerDown;
        public UnityEvent onPointerUp;

        private Button _button;
        
        private void Awake()
        {
            _button = GetComponent<Button>();
        }
        public void OnPointerDown(PointerEventData eventData)
        {
            // A non-interactable button raises neither event, so listeners see no presses on it.
            if (!_button.interactable)
            {
                return;
            }
            
            // The null-conditional call skips invocation when the event field is null.
            onPointerDown?.Invoke();
        }

        public void OnPointerUp(PointerEventData eventData)
        {
            if (!_button.interactable)
            {
                return;
            }
            
            onPointerUp?.Invoke();
        }
    }
}
