/*
 * Settings slider for screenshake intensity. Each change is saved to SettingsManager and shown as
 * a rounded percentage.
 */
using UnityEngine;

namespace PeglinUI
{
    public class ScreenshakeSlider : SettingsSlider
    {
        protected override void OnEnable()
        {
            base.OnEnable();
            UpdateValue(SettingsManager.Instance.ScreenshakeInstensity);
            // Added after UpdateValue, so loading the stored value does not write it back.
            _slider.onValueChanged.AddListener(OnValueChange);
        }

        private void OnValueChange(float value)
        {
            SettingsManager.Instance.ScreenshakeInstensity = value;
            CurrentValueText.text = $"{Mathf.RoundToInt(_slider.value * 100)}%";
        }

        private void OnDisable()
        {
            _slider.onValueChanged.RemoveAllListeners();
        }
    }
}
