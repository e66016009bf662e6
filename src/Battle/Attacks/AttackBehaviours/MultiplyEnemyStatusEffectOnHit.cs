/*
 * On hit, passes the enemy a fixed multiplier, 2 by default, for one chosen status effect type;
 * the relic manager and crit count are not used.
 */
using Battle.Enemies;
using Battle.StatusEffects;
using UnityEngine;
using Relics;

namespace Battle.Attacks.AttackBehaviours
{
    public class MultiplyEnemyStatusEffectOnHit : MonoBehaviour, IAffectEnemyOnHit
    {
        public int multiplier = 2;
        public StatusEffectType type;

        public void AffectEnemy(Enemy enemy, RelicManager rm, int critCount)
        {
            enemy.IncrementStatusEffectMultiplier(type, multiplier);
        }
    }
}
