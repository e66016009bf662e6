/*
 * Targeted attack that, on impact, damages every enemy the enemy manager reports within splash
 * range of the main target. CopyFromTargetedAttack clones another TargetedAttack's settings so an
 * existing attack can be turned into a splash version. SpawnSpell places the spell effect on the
 * target and subscribes to its hit and end events. HandleSpellHit then applies damage, on-hit
 * behaviours and status effects to each enemy in range, and HandleSpellEnded reports the animation
 * as finished to the attack manager.
 */
using System.Collections.Generic;
using System.Linq;
using Battle.Attacks.AttackBehaviours;
using Battle.Enemies;
using Battle.StatusEffects;
using UnityEngine;

namespace Battle.Attacks
{
    public class AoeAttack : TargetedAttack
    {
        // Range of 1 means just next to, 2 means one apart, etc.
        public int range = 1;
        /// <summary>
        /// Chooses which neighbours of the target count as in range; it is passed straight to the
        /// enemy manager's splash query.
        /// </summary>
        public AoeType aoeType;
        /// <summary>
        /// Flags field whose default includes ground, flying and stationary slots, so the splash
        /// can reach all three kinds unless narrowed.
        /// </summary>
        public EnemyManager.SlotType slotTypes = EnemyManager.SlotType.GROUND | EnemyManager.SlotType.FLYING | EnemyManager.SlotType.STATIONARY;

        public enum AoeType
        {
            SIDE,
            BEHIND,
            BOTH
        }

        public void CopyFromTargetedAttack(TargetedAttack attack)
        {
            verticalAttack = attack.verticalAttack;
            offset = attack.offset;
            targetColumn = attack.targetColumn;
            targetColumnOnCrit = attack.targetColumnOnCrit;
            locName = attack.locName;
            locDescription = attack.locDescription;
            _thunderPrefab = attack.SpellPrefab;
            _criticalThunderPrefab = attack.CritPrefab;
            DamagePerPeg = attack.DamagePerPeg;
            CritDamagePerPeg = attack.CritDamagePerPeg;
            PeglinAttackAnimationTrigger = attack.PeglinAttackAnimationTrigger;
            Level = attack.Level;
            locName = attack.locName;
            locDescStrings = attack.locDescStrings;
            targetingType = attack.targetingType;
            ExhaustOnFire = attack.ExhaustOnFire;
            DestroyOnFire = attack.DestroyOnFire;
        }

        protected override void SpawnSpell(SpellBehavior spell, Enemy target, int critCount)
        {
            _critCount = critCount;
            // When both the stored target and the passed one are inactive, the stored target is
            // replaced by the passed one; the check below still sees an inactive target in that
            // case.
            if (_target != null && !_target.gameObject.activeSelf && target != null && !target.gameObject.activeSelf)
            {
                _target = target;
            }

            // With no live target, the attack animation is ended right away and the method returns
            // before the spell is shown or subscribed to.
            if (_target == null || !_target.gameObject.activeSelf)
            {
                _attackManager.AttackAnimationEnded();
                return;
            }

            //animate to the target

            spell.gameObject.transform.position = target.GetComponentInChildren<TargetingUI>(true).transform.position;
            // The spell is activated only after being moved onto the target's TargetingUI. The hit
            // and end handlers are attached after activation.
            spell.gameObject.SetActive(true);
            spell.OnSpellHit += HandleSpellHit;
            spell.OnSpellEnded += HandleSpellEnded;
        }

        private void HandleSpellHit()
        {
            // Guards against the target dying or being disabled between spawn and impact; nothing
            // is damaged in that case.
            if (_target == null || !_target.gameObject.activeSelf)
            {
                return;
            }

            // The splash enemies are copied into a list before damage is dealt, so iteration runs
            // over that snapshot.
            List<Enemy> inRangeEnemies = _attackManager.enemyManager.GetSplashRangeEnemies(_target, range, aoeType, slotTypes).ToList();
            foreach (Enemy enemy in inRangeEnemies)
            {
                if (enemy == null)
                {
                    continue;
                }
                // Damage is scaled separately for each enemy through its own spellAttackDamageMod,
                // so enemies in the same splash can take different amounts.
                enemy.DealTargetedAttackDamage(_hitDamage, GetDamageMod(enemy.spellAttackDamageMod), _critCount);
                // Every IAffectEnemyOnHit component on this attack runs for each enemy in the
                // splash, not only for the main target.
                var attackBehaviors = GetComponents<IAffectEnemyOnHit>();
                if (attackBehaviors != null && attackBehaviors.Length > 0)
                {
                    foreach (var attackBehavior in attackBehaviors)
                    {
                        attackBehavior.AffectEnemy(enemy, _relicManager, _critCount);
                    }
                }

                // Status effects are rebuilt from the crit count for each enemy, and all of them
                // are applied to that enemy.
                foreach (StatusEffect status in GetStatusEffects(_critCount))
                {
                    enemy.ApplyStatusEffect(status);
                }
                _attackManager.WaitForEnemyDamageAnimationToEnd(enemy);
            }
        }

        private void HandleSpellEnded()
        {
            _attackManager.AttackAnimationEnded();
        }
    }
}
