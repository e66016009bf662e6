/*
 * When a controller or keyboard moves UI selection onto this object, it invokes the Button on the
 * same GameObject, so highlighting a run summary row acts like clicking it. Mouse or touch
 * selection does nothing.
 */
using PeglinUI.Encirclepedia;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Serialization;
using UnityEngine.UI;

namespace PeglinUI.ControllerSupport
{
    public class CallRunSummaryLineParentOnSelection : MonoBehaviour, ISelectHandler
    {
        Button _button;
        void OnEnable()
        {
            _button = GetComponent<Button>();
        }

        public void OnSelect(BaseEventData eventData)
        {
            if (!ControllerInputManager.IsPointerBased)
            {
                _button.onClick.Invoke();
            }
        }
    }
}
