/*
 * Stance that stops the enemy from attacking and sets its melee damage and damage modifiers. It
 * also gives the enemy a Reflect status that grows each time the stance is applied. The changes
 * land in a coroutine one frame after ApplyStanceToEnemy, which saves the enemy's previous values
 * first. RemoveStanceOnEnemy writes those back, removes Reflect and clears the projectile-hit
 * status.
 */
using System.Collections;
using Battle.StatusEffects;
using UnityEngine;

namespace Battle.Enemies.Behaviours.EnemyStances
{

    public class MirrorStance : EnemyStance
    {
        private string _animationOverride = "stance_change";
        public float damagePerMeleeAttack = 7;
        public float projectileAttackDamageMod = 0.5f;
        public float spellAttackDamageMod = 1f;
        public int startingReflectPercent = 4;
        public int reflectIncrease = 2;
        public StatusEffect applyWhenHitByProjectile;

        private float _regulardamagePerMeleeAttack;
        private float _regularProjectileAttackDamageMod = 1;
        private float _regularSpellAttackDamageMod = 1;
        /// <summary>
        /// Starts at startingReflectPercent and rises by reflectIncrease after every application,
        /// e.g. 4, then 6, then 8 with the defaults; it is never lowered.
        /// </summary>
        private int _currentReflectionIntensity;
        
        private Animator _animator;

        void Awake()
        {
            _animator = GetComponent<Animator>();
            _currentReflectionIntensity = startingReflectPercent;
        }
        
        public override void ApplyStanceToEnemy(Enemy enemy, bool initial = false)
        {
            // The first application skips the change animation.
            if(!initial) _animator.SetTrigger(_animationOverride);
            
            StartCoroutine(WaitAndApplyStatuses(enemy));
        }

        private IEnumerator WaitAndApplyStatuses(Enemy enemy)
        {
            yield return PeglinUtils.WaitObjectAllocator.waitForEndOfFrame; //Bit of a hack so that it doesn't apply before the reflect intensity is shown on the panel.
            _regulardamagePerMeleeAttack = enemy.DamagePerMeleeAttack;
            _regularProjectileAttackDamageMod = enemy.projectileAttackDamageMod;
            _regularSpellAttackDamageMod = enemy.spellAttackDamageMod;

            enemy.canAttack = false;
            enemy.DamagePerMeleeAttack = damagePerMeleeAttack;
            enemy.projectileAttackDamageMod = projectileAttackDamageMod;
            enemy.spellAttackDamageMod = spellAttackDamageMod;
            // Reflect uses the intensity before this application's increase.
            enemy.ApplyStatusEffect(new StatusEffect(StatusEffectType.Reflect, _currentReflectionIntensity), true, false);
            enemy.applyStatWhenProjectileAttacked = applyWhenHitByProjectile;
            _currentReflectionIntensity += reflectIncrease;
        }

        public override void RemoveStanceOnEnemy(Enemy enemy)
        {
            enemy.DamagePerMeleeAttack = _regulardamagePerMeleeAttack;
            enemy.projectileAttackDamageMod = _regularProjectileAttackDamageMod;
            enemy.spellAttackDamageMod = _regularSpellAttackDamageMod;
            // Reflect is removed entirely, and the next application adds it back at the higher
            // stored intensity.
            enemy.RemoveEffect(StatusEffectType.Reflect);
            enemy.applyStatWhenProjectileAttacked = null;
        }
    }
}
