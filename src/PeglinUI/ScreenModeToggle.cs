/*
 * One toggle per FullScreenMode. OnEnable turns it on only when its mode is the stored screen
 * mode. Switching it on stores that mode and rebuilds the resolution list.
 */
using PeglinUI.ControllerSupport;
using UnityEngine;
using UnityEngine.UI;

namespace PeglinUI
{
    public class ScreenModeToggle : MonoBehaviour
    {
        public FullScreenMode ScreenMode;
        public ResolutionModeEnumerator ResolutionModeEnumerator;

        private Toggle _toggle;

        private void OnEnable()
        {
            if (_toggle == null) {
                _toggle = GetComponent<Toggle>();
            }

            if (SettingsManager.Instance.ScreenMode == ScreenMode)
            {
                _toggle.isOn = true;
            }
            else {
                _toggle.isOn = false;
            }

            // The listener is added after isOn is set, so setting the initial state does not store
            // the mode again.
            _toggle.onValueChanged.AddListener(SetFullscreenMode);
        }

        private void SetFullscreenMode(bool status) {
            if(status){
                SettingsManager.Instance.ScreenMode = ScreenMode;
                ResolutionModeEnumerator.SetAvailableResolutionOptions(SettingsManager.Instance.ScreenMode);
            }
        }

        private void OnDisable()
        {
            _toggle.onValueChanged.RemoveAllListeners();
        }
    }
}
