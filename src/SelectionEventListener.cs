/*
 * Relays EventSystem select and deselect events to the optional OnSelectionEvent and
 * OnDeselectionEvent delegates; unassigned delegates are skipped.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class SelectionEventListener : MonoBehaviour, ISelectHandler, IDeselectHandler
{
	public delegate void SelectionEvent();
	public SelectionEvent OnSelectionEvent;
	public SelectionEvent OnDeselectionEvent;

	public void OnSelect(BaseEventData eventData)
	{
		OnSelectionEvent?.Invoke();
	}

	public void OnDeselect(BaseEventData eventData)
	{
		OnDeselectionEvent?.Invoke();
	}
}
