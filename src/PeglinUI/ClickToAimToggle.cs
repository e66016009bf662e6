/*
 * Mirrors the click-to-aim setting on a sibling Toggle: OnEnable loads the stored value into the
 * toggle, and ToggleClickToAim writes each new value back to SettingsManager.
 */
using PeglinUI.ControllerSupport;
using UnityEngine;
using UnityEngine.UI;

namespace PeglinUI
{
    public class ClickToAimToggle : MonoBehaviour
    {
        private Toggle _toggle;

        private void OnEnable()
        {
            if (_toggle == null) {
                _toggle = GetComponent<Toggle>();
            }
            _toggle.isOn = SettingsManager.Instance.ClickToAim;
        }

        public void ToggleClickToAim(bool value) {
            SettingsManager.Instance.ClickToAim = value;
        }
    }
}   
