/*
 * Settings slider for rumble intensity. On enable it shows the stored 0 to 1 value, then saves
 * every slider change to SettingsManager and shows it as a percentage, so 0.35 shows as 35%.
 */
using UnityEngine;

namespace PeglinUI
{
    public class RumbleSlider : SettingsSlider
    {
        protected override void OnEnable()
        {
            base.OnEnable();
            UpdateValue(SettingsManager.Instance.RumbleInstensity);
            _slider.onValueChanged.AddListener(OnValueChange);
        }

        private void OnValueChange(float value)
        {
            SettingsManager.Instance.RumbleInstensity = value;
            CurrentValueText.text = $"{Mathf.RoundToInt(_slider.value * 100)}%";
        }

        private void OnDisable()
        {
            _slider.onValueChanged.RemoveAllListeners();
        }
    }
}
