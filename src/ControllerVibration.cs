using UnityEngine;
using Rewired;
using RewiredConsts;
using PeglinUI.ControllerSupport;

/// <summary>
/// Rumbles every joystick of player 0 when the primary input is a controller; intensity is scaled
/// by the rumble setting, and a setting of 0 or below skips it.
/// </summary>
public static class ControllerVibration
{
	public static void DoVibration(float intensityPercentage, float duration, float intensityRandomOffest = 0, float durationRandomOffset = 0, bool leftSide = true, bool rightSide = true)
	{
		if(ControllerInputManager.primaryInputType == InputType.Controller)
		{
			float intensity = Mathf.Clamp(intensityPercentage + Random.Range(-intensityRandomOffest, intensityRandomOffest), 0, 1);
			if(SettingsManager.Instance != null)
			{
				if(SettingsManager.Instance.RumbleInstensity <= 0) {return;}
				intensity *= SettingsManager.Instance.RumbleInstensity;
			}
			// Duration is kept at 0.01 seconds or more so random jitter cannot make it zero or
			// negative.
			float actDur = Mathf.Max(duration + Random.Range(-durationRandomOffset, durationRandomOffset), 0.01f);
			foreach (Joystick joystick in ReInput.players.GetPlayer(0).controllers.Joysticks) // Get all the Joystick Controllers that belong to the Player (this includes ones not assigned)
			{
				if (!joystick.supportsVibration) continue; // controller does not support vibration
				// Motor 0 is treated as the left side and motor 1 as the right; absent motors are
				// skipped.
				if(joystick.vibrationMotorCount > 0 && leftSide)
				{
					joystick.SetVibration(0, intensity, actDur); // set motor 0 to the intensity for the duration
				}
				if (joystick.vibrationMotorCount > 1 && rightSide)
				{
					joystick.SetVibration(1, intensity, actDur); // set motor 1 to the intensity for the duration
				}
			}
		}
	}

	public static void DoEnemyHitVibration(float damage, float enemyMaxHealth, float screenShakeIntensityReference)
	{
		if(damage < screenShakeIntensityReference) {return;}
		if(damage > enemyMaxHealth)
		{
			DoVibration(1, 0.35f, 0.0f, 0.05f);
			return;
		}
		else//lerp from referenceDamage to *enemy*maxHealth
		{
			// Maps damage between the reference and max health onto 0.3–0.9 intensity. Example:
			// reference 10, max 50, damage 30 gives 0.6.
			DoVibration(Mathf.Lerp(0.3f, 0.9f, (damage - screenShakeIntensityReference) / (enemyMaxHealth - screenShakeIntensityReference)), 0.2f, 0.05f, 0.05f);
		}
	}

	public static void DoPlayerHitVibration(float damage, float maxHealth)
	{
		if(damage < 5) {return;}
		// Full strength is reached at half max health. Example: max 100, damage 25 gives 0.65;
		// hits under 5 give no rumble.
		DoVibration(Mathf.Lerp(0.3f, 1, damage / (maxHealth / 2)), 0.2f, 0.05f, 0.05f);
	}
}
