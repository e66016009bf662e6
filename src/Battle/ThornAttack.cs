/*
 * Projectile attack that appends a Thorned status of ThornIntensity to the base status effects.
 * After the base hit handling, it stores ThornDamage as the bramble damage of each non-null enemy
 * hit.
 */
using Battle.Attacks;
using Battle.StatusEffects;
using System.Collections.Generic;
using UnityEngine;

namespace Battle
{
    public class ThornAttack : Attacks.ProjectileAttack
    {
        public int ThornIntensity = 1;
        public int ThornDamage = 10;

        protected override void OnEnemyHit(Enemies.Enemy enemy, ShotBehavior shot, bool attackFinished)
        {
            base.OnEnemyHit(enemy, shot, attackFinished);

            if (enemy != null)
            {
                enemy.brambleDamage = ThornDamage;
            }
        }

        public override List<StatusEffect> GetStatusEffects(int critCount)
        {
            var list = base.GetStatusEffects(critCount);
            list.Add(new StatusEffect((StatusEffectType.Thorned), ThornIntensity));
            return list;
        }
    }
}
