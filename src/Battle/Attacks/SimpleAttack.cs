/*
 * Implements an attack that hits every enemy at once. Fire computes the damage up front and spawns
 * a shot prefab whose SimpleShotAll signals the hit point and the end of the animation. At the hit
 * point, DealDamageAll gives each enemy in the manager's list the stored damage and crit count,
 * runs on-hit behaviours and applies status effects. The animation-end signal is passed on to the
 * AttackManager so the attack sequence can continue.
 */
using Battle.Attacks.AttackBehaviours;
using UnityEngine;
using Battle.StatusEffects;
using Battle.Enemies;

namespace Battle.Attacks
{
    public class SimpleAttack : Attack
    {
        public GameObject shotPrefab;
        private SimpleShotAll _shotAll;

        protected float _hitDamage;

        protected int _critCount;

        public override void Fire(AttackManager attackManager,
                                    Enemy target, float[] dmgValues, float dmgMult, int bonus, int critCount = 0)
        {
            this._critCount = critCount;
            _attackManager = attackManager;
            // The SimpleShotAll may sit on a child of the spawned prefab, so it is found with
            // GetComponentInChildren.
            this._shotAll = Instantiate(shotPrefab).GetComponentInChildren<SimpleShotAll>();
            this._shotAll.Initialize(attackManager.SfxAudioSource);
            this._shotAll.OnHitPointReached += new SimpleShotAll.AttackEvent(this.DealDamageAll);
            this._shotAll.OnAttackAnimationEnded += new SimpleShotAll.AttackEvent(this.HandleAttackAnimationEnded);
            _critCount = critCount;
            // Damage is computed once here and reused for every enemy, so all enemies receive the
            // same amount before their own type modifiers.
            _hitDamage = GetDamage(attackManager, dmgValues, dmgMult, bonus, critCount, false);
        }

        void DealDamageAll()
        {
            // The on-hit behaviours are gathered once and then applied to each enemy in turn.
            var affectEnemyOnHitAttackBehaviours = this.GetComponents<IAffectEnemyOnHit>();
            for (var i = 0; i < _attackManager.enemyManager.Enemies.Count; i++)
            {
                var enemy = _attackManager.enemyManager.Enemies[i];

                // Null entries in the enemy list are skipped, so an emptied slot does not stop the
                // loop.
                if (enemy == null)
                {
                    continue;
                }

                enemy.DamageWithTypeMods(_hitDamage, 1, _critCount, Enemy.EnemyDamageSource.AOE);

                if (affectEnemyOnHitAttackBehaviours != null && affectEnemyOnHitAttackBehaviours.Length > 0)
                {
                    foreach (var behaviour in affectEnemyOnHitAttackBehaviours)
                    {
                        behaviour.AffectEnemy(enemy, this._relicManager, this._critCount);
                    }
                }

                // The effect list is fetched again for each enemy using the crit count stored by
                // Fire.
                StatusEffect[] effectsList = GetStatusEffects(_critCount).ToArray();

                foreach (StatusEffect effect in effectsList)
                {
                    if (effect.EffectType != StatusEffectType.Damage)//not enemy damage, can't immediately induce confusion anyway
                    {
                        enemy.ApplyStatusEffect(effect, true, false);
                    }
                }

                // Begin enemy damage animation
                _attackManager.WaitForEnemyDamageAnimationToEnd(enemy);
            }
        }

        void HandleAttackAnimationEnded()
        {
            this._attackManager.AttackAnimationEnded();
        }
    }
}
