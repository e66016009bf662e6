/*
 * Routes a toggle's value changes into the shared button-click sound events, so toggles make the
 * same UI sounds as buttons.
 */
using UnityEngine;
using UnityEngine.UI;

namespace PeglinUI
{
    [RequireComponent(typeof(Toggle))]
    public class UIToggleClickEventDispatcher : MonoBehaviour
    {
        public ButtonSfx buttonSfx;
        public AudioClip sfxOverride;
        private Toggle toggle;

        private void OnEnable()
        {
            toggle = GetComponent<Toggle>();
            // Added on each enable and removed on each disable, so the listener is registered at
            // most once.
            toggle.onValueChanged.AddListener(HandleButtonClick);
        }

        private void OnDisable()
        {
            toggle.onValueChanged.RemoveListener(HandleButtonClick);
        }

        private void HandleButtonClick(bool val)
        {
            if (enabled)
            {
                // Fires for both on and off changes. An assigned override clip is sent as a custom
                // sound in place of the click type.
                if (sfxOverride == null)
                {
                    UI.UIButtonClickEventDispatcher.OnUIButtonClicked.Invoke(buttonSfx);
                }
                else
                {
                    UI.UIButtonClickEventDispatcher.OnUIButtonCustomSfx.Invoke(sfxOverride);
                }
            }
        }
    }
}
