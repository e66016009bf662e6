/*
 * Nudges this RectTransform down on button press and back up on release. It listens to the
 * ButtonDownUpHandler on this object or a parent.
 */
using UnityEngine;

namespace PeglinUI.UIUtils
{
    public class RectTransformReactToButtonPressDepress : MonoBehaviour
    {
        private ButtonDownUpHandler _handler;
        private RectTransform rectTransform;

        private void Awake()
        {
            rectTransform = GetComponent<RectTransform>();
            // A ButtonDownUpHandler must exist on this object or a parent, since its events are
            // used at once.
            _handler = GetComponentInParent<ButtonDownUpHandler>();
            _handler.onPointerDown.AddListener(Press);
            _handler.onPointerUp.AddListener(Depress);
        }

        private void OnDestroy()
        {
            // Clears every listener on the handler's events, not just Press and Depress.
            _handler.onPointerDown.RemoveAllListeners();
            _handler.onPointerUp.RemoveAllListeners();
        }

        public void Press()
        {
            Vector3 position = rectTransform.position;
            // Moves 0.1 world units down. Depress adds the same amount back, so a press and
            // release pair returns the rect to where it started.
            rectTransform.position = new Vector3(position.x, position.y - 0.1f, position.z);
        }

        public void Depress()
        {
            Vector3 position = rectTransform.position;
            rectTransform.position = new Vector3(position.x, position.y + 0.1f, position.z);
        }
    }
}
