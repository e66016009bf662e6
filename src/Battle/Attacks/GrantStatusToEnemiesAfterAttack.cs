/*
 * After an attack finishes, gives every enemy of the first EnemyManager found intensity 1 of each
 * listed effect type; intensities set on effects are ignored.
 */
using Battle.Enemies;
using Battle.StatusEffects;
using UnityEngine;

namespace Battle.Attacks
{
    public class GrantStatusToEnemiesAfterAttack : MonoBehaviour, PostAttackOperation
    {
        public StatusEffect[] effects;

        public void HandleAttackFinished(PlayerStatusEffectController statusController)
        {
            foreach (Enemy enemy in FindObjectOfType<EnemyManager>().Enemies)
            {
                foreach (var effect in effects)
                {
                    enemy.ApplyStatusEffect(new StatusEffect(effect.EffectType, 1), true, false);
                }
            }
        }
    }
}
