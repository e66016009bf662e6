/*
 * Stance that lets the enemy attack and sets its melee damage and damage modifiers. The enemy's
 * previous values are saved on apply and written back on removal. While it is active, targeted
 * hits apply applyWhenHitByTargeted.
 */
using Battle.StatusEffects;
using UnityEngine;

namespace Battle.Enemies.Behaviours.EnemyStances
{
    public class LightningRodStance : EnemyStance
    {
        private string _animationOverride = "stance_change";
        public float damagePerMeleeAttack = 14;
        public float projectileAttackDamageMod = 1;
        public float spellAttackDamageMod = 0.5f;
        public StatusEffect applyWhenHitByTargeted;

        /// <summary>
        /// Filled in by ApplyStanceToEnemy; a removal with no prior apply writes back 0 melee
        /// damage and modifiers of 1.
        /// </summary>
        private float _regulardamagePerMeleeAttack;
        private float _regularProjectileAttackDamageMod = 1;
        private float _regularSpellAttackDamageMod = 1;
        
        private Animator _animator;

        void Awake()
        {
            _animator = GetComponent<Animator>();
        }
        
        public override void ApplyStanceToEnemy(Enemy enemy, bool initial = false)
        {
            // The first application skips the change animation.
            if(!initial) _animator.SetTrigger(_animationOverride);
            
            _regulardamagePerMeleeAttack = enemy.DamagePerMeleeAttack;
            _regularProjectileAttackDamageMod = enemy.projectileAttackDamageMod;
            _regularSpellAttackDamageMod = enemy.spellAttackDamageMod;

            // canAttack stays true after removal unless another stance changes it.
            enemy.canAttack = true;
            enemy.DamagePerMeleeAttack = damagePerMeleeAttack;
            enemy.projectileAttackDamageMod = projectileAttackDamageMod;
            enemy.spellAttackDamageMod = spellAttackDamageMod;
            enemy.applyStatWhenTargetedAttacked = applyWhenHitByTargeted;
        }

        public override void RemoveStanceOnEnemy(Enemy enemy)
        {
            enemy.DamagePerMeleeAttack = _regulardamagePerMeleeAttack;
            enemy.projectileAttackDamageMod = _regularProjectileAttackDamageMod;
            enemy.spellAttackDamageMod = _regularSpellAttackDamageMod;
            enemy.applyStatWhenTargetedAttacked = null;
        }
    }
}
