/*
 * Heals an enemy that moves past this one by healAmount, but only when it is below max health.
 */
using UnityEngine;

namespace Battle.Enemies.Behaviours
{
    public class HealPassingAlliesBehaviour : EffectPassingEnemiesBehaviour
    {
        public float healAmount = 30;

        protected override void ApplyEffect(Enemy enemy)
        {
            if (enemy.CurrentHealth < enemy.maxHealth)
            {
                enemy.Heal(healAmount);
            }
        }
    }
}
