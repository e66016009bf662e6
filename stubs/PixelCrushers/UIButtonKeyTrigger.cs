// Stand-in for the Dialogue System's UIButtonKeyTrigger (PixelCrushers.DialogueSystem): clicks the Selectable beside
// it when its key is pressed, as a submit on it would.
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace PixelCrushers.DialogueSystem
{
    public class UIButtonKeyTrigger : MonoBehaviour
    {
        public string buttonName = string.Empty;
        public KeyCode key = KeyCode.None;
        public bool anyKeyOrButton;
        public bool skipIfBeingClickedBySubmit = true;
        public bool monitorInput = true;

        protected Selectable selectable { get; set; }

        protected virtual void Awake()
        {
            selectable = GetComponent<Selectable>();
            if (selectable == null)
            {
                enabled = false;
            }
        }

        protected virtual void Update()
        {
            if (!monitorInput)
            {
                return;
            }
            if (!selectable.enabled || !selectable.interactable || !selectable.gameObject.activeInHierarchy)
            {
                return;
            }
            if ((key != KeyCode.None && Input.GetKeyDown(key)) || (anyKeyOrButton && Input.anyKeyDown))
            {
                if (skipIfBeingClickedBySubmit && IsBeingClickedBySubmit())
                {
                    return;
                }
                Click();
            }
        }

        /// <summary>
        /// Whether the selectable is selected and the Submit button is down, so that the submit already clicks it. The
        /// engine stand-in's Input has no virtual buttons (no Submit), so only a selected object can be in that case.
        /// </summary>
        protected bool IsBeingClickedBySubmit()
        {
            return EventSystem.current != null && EventSystem.current.currentSelectedGameObject == selectable.gameObject && IsSubmitDown();
        }

        private static bool IsSubmitDown()
        {
            return false;
        }

        /// <summary>Submits the selectable, which clicks a Button.</summary>
        protected virtual void Click()
        {
            ExecuteEvents.Execute(selectable.gameObject, new BaseEventData(EventSystem.current), ExecuteEvents.submitHandler);
        }
    }
}
