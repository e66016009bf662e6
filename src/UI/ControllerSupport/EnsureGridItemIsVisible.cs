using DG.Tweening;
using PeglinUI.ControllerSupport;
using PeglinUtils;
using Rewired.Integration.UnityUI;
using UnityEngine;
using UnityEngine.UI;

namespace UI.ControllerSupport
{
    /// <summary>
    /// For controller input, tweens the parent ScrollRect so the newly selected descendant is on
    /// screen.
    /// </summary>
    public class EnsureGridItemIsVisible : MonoBehaviour
    {
        public bool UseUnscaledTime;
        public bool useParent; // For some UIs, we want to grab the parent's rect rather than the child, for content size adjusting UIs

        private ScrollRect _scrollRect;
        private RewiredEventSystem _eventSystem;

        private GameObject prevSelected;

        private void Awake()
        {
            _scrollRect = GetComponentInParent<ScrollRect>();
            _eventSystem = GameObject.FindWithTag("InputSystem").GetComponent<RewiredEventSystem>();
        }
            

        /// <summary>
        /// Each time this is enabled, the list is reset to the top, where 1 is the top in Unity's
        /// normalized position.
        /// </summary>
        private void OnEnable()
        {
            if (_scrollRect != null)
            {
                var scrollTo = _scrollRect.normalizedPosition;
                scrollTo.y = 1;
                _scrollRect.normalizedPosition = scrollTo;
            }
        }

        private void Update()
        {
            var selected = _eventSystem.currentSelectedGameObject;
            // The scroll happens only on a change of selection, and only for selections inside
            // this transform.
            if (selected != null && selected != prevSelected && !ControllerInputManager.IsPointerBased &&
                ObjectUtils.IsTransformAChildOfTransformRecursive(selected.transform,transform))
            {
                // Cancels any scroll tween still running, so quick navigation does not stack
                // tweens.
                _scrollRect.DOKill();
                RectTransform rect;
                if (useParent)
                {
                    // With useParent, the selected object must have a parent that carries a
                    // RectTransform.
                    rect = selected.transform.parent.GetComponent<RectTransform>();
                }
                else
                {
                    rect = selected.GetComponent<RectTransform>();
                }

                var height = GetComponent<RectTransform>().rect.height;
                var currentHeight = Mathf.Abs(rect.anchoredPosition.y);
                var objectHeight = rect.rect.height;
                // This assumes the item's y distance from the top is measured against the content
                // height. For example, a content height of 1000 and an item 250 down give 1 -
                // 250/1000 = 0.75.
                var percentage = 1 - (currentHeight / height);

                //We want to either offset the start position or offset the end position (but not both) because otherwise the scroll view stops moving to show the full element
                if (currentHeight <= objectHeight)
                {
                    percentage = 1; // At the top
                }
                else if (currentHeight >= height - objectHeight)
                {
                    percentage = 0; // At the bottom
                }

                // Tweens over 0.35 seconds, and UseUnscaledTime lets it run while the game is
                // paused.
                _scrollRect.DOVerticalNormalizedPos(percentage, .35f).SetUpdate(UseUnscaledTime);
            }

            prevSelected = selected;
        }
    }
}
