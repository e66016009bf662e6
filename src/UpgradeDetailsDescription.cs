/*
 * Hides an empty before text, and an after text that is empty or equal to before, then calls the
 * base with neutral ratios. Initialize hides the base method rather than overriding it, so calls
 * through an UpgradeDetails reference skip this.
 */
using UnityEngine;

public class UpgradeDetailsDescription : UpgradeDetails
{
	private I2.Loc.LocalizationParamsManager[] locParamsManagers = null;
	public void Initialize(string title, string before, string after,
		float beforeBaseToModRatio = 1, float afterBaseToModRatio = 1)
	{
		if (string.IsNullOrEmpty(before))
		{
			_beforeText.gameObject.SetActive(false);
		}

		if (string.IsNullOrEmpty(after) || before == after)
		{
			_afterText.gameObject.SetActive(false);
		}

		base.Initialize(title, before, after);
	}

	public void UpdateLocalizationParameters(string key, string value)
	{
		if (locParamsManagers == null)
		{
			// Child parameter managers are gathered once, on the first call.
			locParamsManagers = GetComponentsInChildren<I2.Loc.LocalizationParamsManager>();
		}

		foreach (var locParams in locParamsManagers)
		{
			locParams.SetParameterValue(key, value);
		}
	}
}
