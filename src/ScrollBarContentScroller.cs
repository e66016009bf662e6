/*
 * Keeps the controller-selected element in view by moving ContentPanel vertically whenever the
 * selection moves to a descendant of this object; pointer input is left to the scroll view.
 * prevSelected is refreshed every frame, so each new selection is handled once.
 */
using PeglinUI.ControllerSupport;
using PeglinUtils;
using Rewired.Integration.UnityUI;
using UnityEngine;
using UnityEngine.UI;

public class ScrollBarContentScroller : MonoBehaviour
{
	public RectTransform Viewport;
	public RectTransform ContentPanel;
	public RectTransform ScrollRectTransform;

	private Scrollbar _scrollbar;
	private RewiredEventSystem _eventSystem;

	private GameObject prevSelected;

	private void OnEnable()
	{
		if (_scrollbar == null)
		{
			_scrollbar = GetComponentInChildren<Scrollbar>();
		}

		if (_eventSystem == null)
		{
			_eventSystem = GameObject.FindWithTag("InputSystem").GetComponent<RewiredEventSystem>();
		}

		if (_scrollbar != null)
		{
			// Reopening resets the scrollbar value to 1.
			_scrollbar.value = 1;
		}
	}

	private void Update()
	{
		if (ControllerInputManager.IsPointerBased)
		{
			return;
		}

		GameObject selected = _eventSystem.currentSelectedGameObject;
		if (selected != null && selected != prevSelected)
		{
			if (selected.transform.IsTransformAChildOfTransformRecursive(transform))
			{
				RectTransform childRect = selected.GetComponent<RectTransform>();

				// Distances are measured down from the content origin, and the visible window
				// spans contentBottom to contentTop, one viewport height apart. For example, with
				// a viewport height of 300, a child at -400 with height 50 gives 450; content at
				// 100 shows up to 400, so the content moves to 150.
				float childTop = Mathf.Abs(childRect.anchoredPosition.y) + childRect.rect.height;
				float contentBottom = ContentPanel.anchoredPosition.y;
				float contentTop = ContentPanel.anchoredPosition.y + ScrollRectTransform.rect.height;
				if (childTop > contentTop)
				{
					//position its too far down
					float newScroll = childTop - ScrollRectTransform.rect.height;
					ContentPanel.anchoredPosition = new Vector2(ContentPanel.anchoredPosition.x, newScroll);
				}
				else if (Mathf.Abs(childRect.anchoredPosition.y) < contentBottom)
				{
					//position its too far up
					ContentPanel.anchoredPosition = new Vector2(ContentPanel.anchoredPosition.x, Mathf.Abs(childRect.anchoredPosition.y));
				}
			}
		}

		prevSelected = selected;
	}
}
