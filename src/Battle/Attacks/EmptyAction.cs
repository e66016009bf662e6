/*
 * Attack that does nothing: firing only tells the stored attack manager that the animation ended,
 * and its damage per peg is zero.
 */
using Battle.Enemies;
using UnityEngine;

namespace Battle.Attacks
{
    public class EmptyAction : Attack
    {
        public override void Fire(AttackManager attackManager, Enemy target, float[] dmgMultipliers, float dmgMult, int dmgBonus, int critCount = 0)
        {
            _attackManager.AttackAnimationEnded();
        }

        public override float GetModifiedDamagePerPeg(int critCount = 0)
        {
            return 0;
        }
    }
}
