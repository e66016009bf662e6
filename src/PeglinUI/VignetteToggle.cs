/*
 * One toggle per vignette level: it shows whether its level is the stored one, and stores its
 * level when switched on.
 */
using UnityEngine;
using UnityEngine.UI;

namespace PeglinUI
{
	public class VignetteToggle : MonoBehaviour
	{
		public SettingsManager.IntensityLevel VignetteLevel;

		private Toggle _toggle;

		private void OnEnable() 
		{
			if (_toggle == null)
			{
				_toggle = GetComponent<Toggle>();
			}
			// State is set before the listener is added, so syncing on enable does not write the
			// setting back.
			if (SettingsManager.Instance.VignetteIntensity == VignetteLevel)
			{
				_toggle.isOn = true;
			}
			else
			{
				_toggle.isOn = false;
			}
			
			
			_toggle.onValueChanged.AddListener(SetVignetteLevel);

		}

		private void SetVignetteLevel(bool status)
		{
			// Switching off changes nothing; the toggle that is switched on sets the level.
			if (status)
			{
				SettingsManager.Instance.VignetteIntensity = VignetteLevel;
			}
		}

		private void OnDisable() 
		{
			// Removes every listener on the toggle's change event, not only SetVignetteLevel.
			_toggle.onValueChanged.RemoveAllListeners();
		}
	}
}
