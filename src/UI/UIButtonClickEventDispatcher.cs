/*
 * Turns clicks on the attached Button into static sound events: the preset ButtonSfx normally, or
 * the custom clip when one is assigned.
 */
using PeglinUI;
using UnityEngine;
using UnityEngine.UI;

namespace UI
{
    [RequireComponent(typeof(Button))]
    public class UIButtonClickEventDispatcher : MonoBehaviour
    {
        // Create an empty event that gets called when the button is clicked.
        public static UIButtonClicked OnUIButtonClicked = delegate { };
        /// <summary>
        /// Starts with an empty delegate so the click handler can invoke it without a null check.
        /// </summary>
        public static UIButtonCustomSFX OnUIButtonCustomSfx = delegate { };

        public ButtonSfx buttonSfx;
        public AudioClip sfxOverride; // Allow for overide of the SFX call

        /// <summary>
        /// Fetched on each enable; the listener is removed on disable, so re-enabling never adds a
        /// second copy of the handler.
        /// </summary>
        private Button button;

        private void OnEnable()
        {
            button = GetComponent<Button>();
            button.onClick.AddListener(HandleButtonClick);
        }

        private void OnDisable()
        {
            button.onClick.RemoveListener(HandleButtonClick);
        }

        private void HandleButtonClick()
        {
            if (enabled)
            {
                // A non-null override takes priority over the preset ButtonSfx.
                if (sfxOverride == null)
                {
                    OnUIButtonClicked(buttonSfx);
                }
                else
                {
                    OnUIButtonCustomSfx(sfxOverride);
                }
            }
        }

        public delegate void UIButtonClicked(ButtonSfx bSfx);

        public delegate void UIButtonCustomSFX(AudioClip clip);
    }
}
