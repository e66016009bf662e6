/*
 * Turns Unity's per-frame OnMouseOver callbacks (which need a collider on this object) into a
 * single entered event per hover, paired with an exited event. Both pass this GameObject.
 * mouseEnteredCalled blocks repeat entries until OnMouseExit clears it.
 */
using UnityEngine;

namespace PeglinUI
{
    public class MouseOverDetector : MonoBehaviour
    {
        public LayerMask UiLayerMask;
        
        public delegate void MouseEvent(GameObject gameObject);
        public MouseEvent OnMouseEntered;
        
        public MouseEvent OnMouseExited;
        
        
        private bool mouseEnteredCalled;

        private void OnMouseOver()
        {
            if (!mouseEnteredCalled)
            {
                OnMouseEntered?.Invoke( gameObject );
                
                mouseEnteredCalled = true;
            }
        }

        private void OnMouseExit()
        {
            OnMouseExited?.Invoke( gameObject );
            
            mouseEnteredCalled = false;
        }
    }
}
