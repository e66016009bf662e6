/*
 * Applies one randomly chosen status effect to an enemy on hit and reports use of the
 * random-status relic to the relic manager; the crit count plays no part.
 */
using System;
using Battle.Enemies;
using Battle.StatusEffects;
using UnityEngine;
using Relics;

namespace Battle.Attacks.AttackBehaviours
{
#pragma warning disable CS0649
    public class AddRandomStatusEffectOnHit : MonoBehaviour, IAffectEnemyOnHit
    {
        private readonly StatusEffectType[] potentialEffects = new StatusEffectType[] {
            StatusEffectType.Thorned,
            StatusEffectType.Poison,
            StatusEffectType.Blind,
            StatusEffectType.Exploitaball,
            StatusEffectType.Transpherency
        };
        /// <summary>
        /// Kept in step with potentialEffects, so each entry is the intensity for the effect at the
        /// same index; for example, a roll of 2 gives Blind at intensity 4.
        /// </summary>
        private readonly int[] effectIntensity = new int[] {1, 2, 4, 3, 2};

        public void AffectEnemy(Enemy enemy, RelicManager rm, int critCount)
        {
            var index = UnityEngine.Random.Range(0, potentialEffects.Length);
            var selected = potentialEffects[index];

            rm.AttemptUseRelic(RelicEffect.RANDOM_STATUS_EFFECT_ON_HIT);
            enemy.ApplyStatusEffect(new Battle.StatusEffects.StatusEffect(selected, effectIntensity[index]));
        }
    }
#pragma warning restore
}
