/*
 * Settings slider for vignette strength. It starts at the intensity of the stored level and shows
 * its value as a whole percentage.
 */
using TMPro;
using UnityEngine;

namespace PeglinUI
{
	public class VignetteSlider : SettingsSlider
	{
		protected override void OnEnable() 
		{
			base.OnEnable();
			UpdateValue(SettingsManager.VignetteLevelToIntensity(SettingsManager.Instance.VignetteIntensity));
			_slider.onValueChanged.AddListener(OnValueChange);
		}

		private void OnValueChange(float value)
		{
			// Shows a slider value of 0.35 as 35%.
			CurrentValueText.text = $"{Mathf.RoundToInt((_slider.value * 100))}%";
		}

		private void OnDisable() 
		{
			// Removes every listener on the slider's change event, not only OnValueChange.
			_slider.onValueChanged.RemoveAllListeners();
		}
	}
}
