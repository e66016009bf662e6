/*
 * Turns a large Ballwark stack into a ranged attack: once the stack reaches the threshold, the
 * enemy breaks every shield peg, drops the effect and fires a projectile scaled by the old stack.
 */
using System.Collections;
using System.Collections.Generic;
using Battle.Enemies;
using Battle.Enemies.Attacks;
using Battle.StatusEffects;
using UnityEngine;

namespace Battle.EnemyBehaviours
{
    public class ConvertBallwarkToProjectile : AlternateEnemyAction
    {
        public Projectile ballwarkProjectile;
        public int ballwarkConversionThreshold = 300;

        public float damageModifier = 0.1f;

        private PegManager _pegManager;

        private void Start()
        {
            _pegManager = FindObjectOfType<BattleController>().pegManager;
        }

        public override bool ConditionsMet() => _enemy.GetEffectIntensity(StatusEffectType.Ballwark) >= ballwarkConversionThreshold;

        public override IEnumerator TakeAction(Vector3 target)
        {
            // The amount is read before RemoveEffect clears it. Because this method has no yield,
            // these steps run as soon as TakeAction is called.
            int ballwarkAmount = _enemy.GetEffectIntensity(StatusEffectType.Ballwark);
            _pegManager.BreakAllShieldPegs();
            _enemy.RemoveEffect(StatusEffectType.Ballwark);
            // Example: 300 Ballwark times 0.1 rounds to 30 damage.
            return _enemy.RangedAttack(target, Mathf.RoundToInt(ballwarkAmount * damageModifier),
                ballwarkProjectile.gameObject, "attack_alt");
        }
    }
}
