using Battle.StatusEffects;
using I2.Loc;
using System.Collections.Generic;
using UnityEngine;

namespace Battle.Attacks
{
    /// <summary>
    /// Poison attack differs from normal projectile attacks by applying Poison as well as the standard effects and damage
    /// </summary>
    public class PoisonAttack : ProjectileAttack
    {
        public int PoisonIntensity = 5;

		/// <summary>
		/// This runs in the editor so the localized text shows the current PoisonIntensity; it
		/// requires a LocalizationParamsManager on the object.
		/// </summary>
		private void OnValidate()
		{
			LocalizationParamsManager param = GetComponent<LocalizationParamsManager>();
			param.SetParameterValue("STATUS_EFFECT_AMOUNT", PoisonIntensity.ToString(), true);
		}

		public override List<StatusEffect> GetStatusEffects(int critCount)
		{
			List<StatusEffect> statuses = base.GetStatusEffects(critCount);

			statuses.Add(new StatusEffect(StatusEffectType.Poison, PoisonIntensity));
            return statuses;
        }
    }
}
