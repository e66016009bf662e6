/*
 * Each frame, scrolls a list's content so that a newly selected direct child of it moves into the
 * visible area.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace PeglinUI.UIUtils
{
    [RequireComponent(typeof(ScrollRect))]
    public class AutoScrollRect : MonoBehaviour
    {
        public ScrollRect m_templateScrollRect;

        private RectTransform _selectedRectTransform;
        private GameObject _lastSelected;
        private RectTransform _scrollRectTransform;

        private void Awake()
        {
            _scrollRectTransform = m_templateScrollRect.GetComponent<RectTransform>();
        }

        private void Update()
        {
            UpdateScrollToSelected(m_templateScrollRect.content, _scrollRectTransform);
        }

        private void UpdateScrollToSelected(RectTransform contentRectTransform, RectTransform scrollRectTransform)
        {
            GameObject selected = EventSystem.current.currentSelectedGameObject;
            if (selected == null)
            {
                return;
            }
            // Only direct children of the content are handled. Each selection is handled once,
            // until a different object is selected.
            if (selected.transform.parent != contentRectTransform.transform)
            {
                return;
            }

            if (selected == _lastSelected)
            {
                return;
            }
            _selectedRectTransform = selected.GetComponent<RectTransform>();
            // Abs turns the item's y offset into its distance from the content top; adding its
            // height gives its bottom edge.
            float selectedBottomPosition = Mathf.Abs(_selectedRectTransform.anchoredPosition.y) + _selectedRectTransform.rect.height;
            float viewingPosition = contentRectTransform.anchoredPosition.y;
            // Content y is how far the list has scrolled, so the visible band runs from that value
            // to that value plus the viewport height.
            float bottomViewingPosition = contentRectTransform.anchoredPosition.y + scrollRectTransform.rect.height;

            if (selectedBottomPosition > bottomViewingPosition)
            {
                // Item below the view: with item y -300, height 50, scroll 0 and view 200, the
                // bottom is 350 > 200, so scroll becomes 350 - 200 + 50 = 200.
                float newPosition = selectedBottomPosition - scrollRectTransform.rect.height + _selectedRectTransform.rect.height;
                contentRectTransform.anchoredPosition = new Vector2(contentRectTransform.anchoredPosition.x, newPosition);
            }
            else if (Mathf.Abs(_selectedRectTransform.anchoredPosition.y) < viewingPosition)
            {
                // Item above the view: with scroll 200, item y -100 and height 50, 100 < 200, so
                // scroll becomes 100 - 50 = 50.
                contentRectTransform.anchoredPosition = new Vector2(contentRectTransform.anchoredPosition.x, Mathf.Abs(_selectedRectTransform.anchoredPosition.y) - _selectedRectTransform.rect.height);
            }
            // Remembered even when no scroll was needed, so the same selection is not rechecked.
            _lastSelected = selected;
        }

    }
}
