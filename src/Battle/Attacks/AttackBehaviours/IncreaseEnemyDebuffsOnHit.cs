/*
 * On hit, passes the enemy a fixed increment, 1 by default, for its debuff status effects; the
 * relic manager and crit count are not used.
 */
using Battle.Enemies;
using Battle.StatusEffects;
using UnityEngine;
using Relics;

namespace Battle.Attacks.AttackBehaviours
{
    public class IncreaseEnemyDebuffsOnHit : MonoBehaviour, IAffectEnemyOnHit
    {
        public int DebuffIncreaseAmt = 1;

        public void AffectEnemy(Enemy enemy, RelicManager rm, int critCount)
        {
            enemy.IncrementAllDebuffStatusEffects(DebuffIncreaseAmt);
        }
    }
}
