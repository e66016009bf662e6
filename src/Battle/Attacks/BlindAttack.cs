/*
 * Projectile attack that adds one Blind effect of BlindIntensity to the base status effects,
 * whatever the crit count.
 */
using Battle.StatusEffects;
using System.Collections.Generic;
using UnityEngine;

namespace Battle.Attacks
{
    public class BlindAttack : ProjectileAttack
    {
		public int BlindIntensity = 1;

		public override List<StatusEffect> GetStatusEffects(int critCount)
		{
			List<StatusEffect> statuses =  base.GetStatusEffects(critCount);

			statuses.Add(new StatusEffect(StatusEffectType.Blind, BlindIntensity));
			return statuses;
		}
    }
}
