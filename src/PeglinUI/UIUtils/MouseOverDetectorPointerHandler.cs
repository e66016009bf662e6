/*
 * Forwards UI pointer enter and exit events on this object to two MouseOverDetector.MouseEvent
 * delegates, passing this GameObject.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace PeglinUI.UIUtils
{
    public class MouseOverDetectorPointerHandler : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
    {
        public MouseOverDetector.MouseEvent OnPointerEntered;
        public MouseOverDetector.MouseEvent OnPointerExited;
        
        private bool pointerEnteredCalled = false;
        
        public void OnPointerEnter(PointerEventData eventData)
        {
            if (!pointerEnteredCalled)
            {
                // The null-conditional call skips invocation when no handler is attached.
                OnPointerEntered?.Invoke(gameObject);
            }
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            if (!pointerEnteredCalled)
            {
                OnPointerExited?.Invoke(gameObject);
            }
        }
    }
}
