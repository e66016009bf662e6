/*
 * Shows player health as a slider fraction and a current/max label, refreshing whenever either
 * float variable changes. It also forwards external damage requests to the dialogue interactions
 * object.
 */
using Battle;
using Scenarios;
using TMPro;
using UnityEngine;

namespace Peglin
{
    public class PlayerScenarioHealthBar: MonoBehaviour
    {        
        public FloatVariable playerHealth;
		public FloatVariable playerMaxHealth;

		public TMP_Text healthText;

		private UpdateSlider _updateSlider;
		public DialogueScriptableObjectInteractions _soInteractions;

		private void OnEnable()
		{
			// Handlers are added in OnEnable and removed in OnDisable, so only enabled bars react.
			PlayerHealthController.OnExternalDamageRequested += DealDamage;

			playerHealth.onValueChanged += UpdateHealth;
			playerMaxHealth.onValueChanged += UpdateHealth;
		}

		private void Start()
		{
			// Initial fill: with 30 health of 60, the slider is set to 0.5 and the text reads
			// 30/60.
			_updateSlider = GetComponent<UpdateSlider>();
			_updateSlider.UpdateSize(playerHealth.Value / playerMaxHealth.Value);
			healthText.text = playerHealth.Value.ToString() + "/" + playerMaxHealth.Value.ToString();
		}

		private void OnDisable()
		{
			PlayerHealthController.OnExternalDamageRequested -= DealDamage;

			playerHealth.onValueChanged -= UpdateHealth;
			playerMaxHealth.onValueChanged -= UpdateHealth;
		}

		void UpdateHealth(float newVar, float oldVar)
		{
			// A change can arrive before Start has cached the slider, so it is fetched here when
			// needed.
			if (_updateSlider == null)
			{
				_updateSlider = GetComponent<UpdateSlider>();
			}
			// Health above max is clamped to max before display, so 70 of 60 shows as 60/60 and a
			// full bar.
			if (playerHealth.Value > playerMaxHealth.Value)
			{
				playerHealth.Set(playerMaxHealth.Value);
			}
			_updateSlider.UpdateSize(playerHealth.Value / playerMaxHealth.Value);
			healthText.text = playerHealth.Value.ToString() + "/" + playerMaxHealth.Value.ToString();
		}

		void DealDamage(float damage= 0, PlayerHealthController.DamageSource source= PlayerHealthController.DamageSource.UNSPECIFIED)
		{
			// Damage and source default to 0 and UNSPECIFIED, and only the amount is passed on.
			_soInteractions.DamagePlayer(damage);			
		}
	}
}
