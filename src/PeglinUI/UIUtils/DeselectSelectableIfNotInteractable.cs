/*
 * Caches the Selectable on this object each time it is enabled, and receives select events;
 * OnSelect takes no action.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace PeglinUI.UIUtils
{
    public class DeselectSelectableIfNotInteractable : MonoBehaviour, ISelectHandler
    {
        private Selectable _selectable;

        private void OnEnable()
        {
            _selectable = GetComponent<Selectable>();
        }

        public void OnSelect(BaseEventData eventData)
        {
        }
    }
}
