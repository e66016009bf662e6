/*
 * When a controller selects this element, sets the parent scroll view's vertical scrollbar to a
 * fixed value chosen per item.
 */
using PeglinUI.ControllerSupport;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace UI
{
    public class ScrollOnSelect : MonoBehaviour, ISelectHandler
    {
        /// <summary>
        /// Written to a Scrollbar value, which Unity clamps to the range 0–1.
        /// </summary>
        public int ScrollValue;
        private Scrollbar _scrollbar;

        private void OnEnable()
        {
            _scrollbar = GetComponentInParent<ScrollRect>().verticalScrollbar;
        }

        public void OnSelect(BaseEventData eventData)
        {
            if (ControllerInputManager.primaryInputType == InputType.Controller)
            {
                _scrollbar.value = ScrollValue;
            }
        }
    }
}
