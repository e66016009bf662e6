/*
 * Fires a projectile shot at an enemy and resolves each hit it reports. Initialize spawns a normal
 * and a critical shot from the prefabs and hides them. Fire works out the damage, picks and places
 * one shot, hooks its hit and disabled events and launches it. OnEnemyHit deals the carried
 * damage, lets on-hit components act, shrinks the damage for overflow or transpherency and applies
 * status effects. On the last hit it tears down the shot and this object. Post-attack operations
 * run once per Fire, on shot disable or component disable, whichever comes first.
 */
using Battle.Attacks.AttackBehaviours;
using Battle.Enemies;
using Battle.StatusEffects;
using Cruciball;
using Relics;
using UnityEngine;

namespace Battle.Attacks
{
    public class ProjectileAttack : Attack
    {
        [SerializeField]
        protected GameObject _shotPrefab;
        [SerializeField]
        protected GameObject _criticalShotPrefab;

        protected ShotBehavior _shot;
        protected ShotBehavior _criticalShot;

        /// <summary>
        /// Set by Fire and cleared by the first CheckForPostAttackOperations call, so post-attack
        /// operations run once per firing even though both OnShotDisabled and OnDisable check it.
        /// </summary>
        private bool _checkForPostAttackOperations;
        private int _critCount;
        /// <summary>
        /// Damage the shot still carries; OnEnemyHit lowers it after overflow or transpherency
        /// hits, so later hits by the same shot use the remainder.
        /// </summary>
        protected float _hitDamage;

        public float shotDamage
        {
            get
            {
                return _hitDamage;
            }
            set
            {
                _hitDamage = value;
            }
        }

        public override void Initialize(
            Vector2 playerPosition,
            AttackManager attackManager,
            RelicManager relicManager,
            DeckManager deckManager,
            CruciballManager cruciballManager,
            PlayerHealthController healthController,
            PlayerStatusEffectController playerStatusEffectController)
        {
            base.Initialize(playerPosition, attackManager, relicManager, deckManager, cruciballManager, healthController, playerStatusEffectController);

            // Both shot objects belong to this attack and are destroyed in OnDisable and
            // OnDestroy.
            _shot = Instantiate(_shotPrefab, _playerPosition, Quaternion.identity).GetComponent<ShotBehavior>();
            _criticalShot = Instantiate(_criticalShotPrefab, _playerPosition, Quaternion.identity).GetComponent<ShotBehavior>();

            _shot.Initialize(this, attackManager.SfxAudioSource, _relicManager);
            _criticalShot.Initialize(this, attackManager.SfxAudioSource, _relicManager);

            if (!_shot)
            {
                Debug.LogError("ProjectileAttack::OnEnable(): Fireball shot prefab has no ShotBehavior component");
                return;
            }
            if (!_criticalShot)
            {
                Debug.LogError("ProjectileAttack::OnEnable(): Ice Spike shot prefab has no ShotBehavior component");
                return;
            }

            _shot.gameObject.SetActive(false);
            _criticalShot.gameObject.SetActive(false);
        }

        public override void Fire(AttackManager attackManager, Enemy target, float[] dmgValues, float dmgMult, int dmgBonus, int critCount = 0)
        {
            _critCount = critCount;
            _hitDamage = GetDamage(attackManager, dmgValues, dmgMult, dmgBonus, critCount);
            // A crit with zero or less damage still uses the normal shot, which then whiffs below.
            ShotBehavior shot = critCount > 0 && _hitDamage > 0 ? _criticalShot : _shot;

            // Reporting a finished hit with no enemy makes OnEnemyHit end the attack animation at
            // once.
            if (shot == null)
            {
                Debug.LogWarning("ProjectileAttack::Fire(): Somehow we got called after the shot itself has been destroyed, due to a dangling delegate call");
                OnEnemyHit(null, null, true);
                return;
            }

            ReverseAttack reverse = GetComponent<ReverseAttack>();
            // The shot is reversed unless there is no ReverseAttack, or it is crit-only and no
            // crit happened; a reversed shot starts at x 16 at the player's height.
            bool noReverse = reverse == null || (reverse.onlyOnCrit && critCount <= 0);
            Vector3 spawnPos = (!noReverse) ? new Vector2(16, _playerPosition.y) : _playerPosition;
            shot.gameObject.transform.position = spawnPos;

            // Against a flying target, a shot that can aim up moves to the target's height if the
            // relic is used; the relic call comes last, so it runs only when the other checks
            // pass.
            if (target != null && target.enemyTypes.HasFlag(Enemy.EnemyType.Flying) && shot.canAimUp && _relicManager.AttemptUseRelic(RelicEffect.FLYING_HORIZONTAL_PIERCE))
            {
                Vector2 pos = shot.gameObject.transform.position;
                pos.y = target.transform.position.y;
                shot.transform.position = pos;
            }

            shot.gameObject.SetActive(true);
            // OnEnemyHit removes the hit handler when the attack finishes, and OnShotDisabled
            // removes the disabled handler.
            shot.OnShotHit += OnEnemyHit;
            shot.OnShotDisabled += OnShotDisabled;
            _checkForPostAttackOperations = true;

            if (_hitDamage > 0)
                shot.Fire(dmgValues.Length, target, critCount);
            else
                shot.Whiff();
        }

        private void OnShotDisabled(ShotBehavior shot)
        {
            CheckForPostAttackOperations();
            shot.OnShotDisabled -= OnShotDisabled;
        }

        /// <summary>
        /// Changes only the prefabs; shot objects already made by Initialize stay as they are until
        /// the next Initialize.
        /// </summary>
        public void SetShotPrefab(GameObject shot, GameObject crit)
        {
            Debug.Log(string.Format("Set Shot Prefab called {0}", shot));
            _shotPrefab = shot;
            _criticalShotPrefab = crit;
        }

        protected virtual void OnEnemyHit(Enemy enemy, ShotBehavior shot, bool attackFinished)
        {
            if (enemy == null)
            {
                _attackManager.AttackAnimationEnded();
                return;
            }

            // Intensity is read as tenths of the damage kept: intensity 5 keeps half, 10 keeps
            // all.
            StatusEffect transpherencyEffect = enemy.GetEffect(StatusEffectType.Transpherency);
            float transpherency = -1;

            if (transpherencyEffect != null)
            {
                transpherency = transpherencyEffect.Intensity;
            }

            // Health before the hit is what an overflow shot has to spend to get through this
            // enemy.
            float lastHealth = enemy.CurrentHealth;
            float damageMod = GetDamageMod(enemy.projectileAttackDamageMod);
            enemy.DealProjectileAttackDamage(_hitDamage, damageMod, _critCount);

            IAffectEnemyOnHit[] affectEnemyOnHits = GetComponents<IAffectEnemyOnHit>();
            if(affectEnemyOnHits != null && affectEnemyOnHits.Length > 0)
            {
                foreach(IAffectEnemyOnHit o in affectEnemyOnHits)
                {
                    o.AffectEnemy(enemy, _relicManager, _critCount);
                }
            }

            // Turns the enemy's health into the raw damage it took to kill it. With a mod of 0.5,
            // health 8 costs 16, so a 20 damage shot keeps 4. A mod of 0 costs the whole shot; a
            // mod of 1 or more costs just the health.
            if (shot.isOverflowShot)
            {
                float overflowDamage = lastHealth;
                if (damageMod < 1 && damageMod > 0)
                {
                    overflowDamage /= damageMod;
                }
                else if (damageMod == 0)
                {
                    overflowDamage = _hitDamage;
                }

                // With transpherency the spent part is only partly lost: intensity 5, damage 20,
                // cost 8 gives 20 - 8 + 4 = 16. If the cost reaches the whole damage, the shot
                // keeps half instead.
                if(transpherencyEffect != null && _hitDamage - overflowDamage <= 0)
                {
                    _hitDamage = _hitDamage * (transpherency / 10f);
                }
                else if (transpherencyEffect != null && (_hitDamage - overflowDamage > 0))
                {
                    _hitDamage = _hitDamage - overflowDamage + (overflowDamage * (transpherency / 10f));
                }
                else
                {
                    _hitDamage -= overflowDamage;
                }

                // With nothing left, the shot stops and this hit counts as the last.
                if (_hitDamage <= 0)
                {
                    shot.DisableShot();
                    attackFinished = true;
                }
                else if (!shot.isNaturalOverflow)
                {
                    _relicManager.AttemptUseRelic(RelicEffect.NORMAL_ATTACKS_OVERFLOW);
                }
            }
            else if (transpherencyEffect != null)
            {
                // Without overflow, transpherency scales the damage for later hits; a pierce shot
                // is scaled only when intensity is 10 or more.
                if (shot.isPierceShot && transpherency >= 10)
                    _hitDamage = _hitDamage * (transpherency / 10f);
                else if (!shot.isPierceShot)
                    _hitDamage = _hitDamage * (transpherency / 10f);
            }

            // Effects of type None are skipped.
            foreach (StatusEffect st in GetStatusEffects(_critCount))
            {
                if (st.EffectType != StatusEffectType.None)
                {
                    enemy.ApplyStatusEffect(st, true, false);
                }
            }

            _attackManager.WaitForEnemyDamageAnimationToEnd(enemy);

            // On the final hit the shot is unhooked and hidden, the animation ends, and the ball
            // behind the attack is cleaned up.
            if (attackFinished)
            {
                shot.OnShotHit -= OnEnemyHit;
                shot.gameObject.SetActive(false);
                _attackManager.AttackAnimationEnded();

                PachinkoBall ball = gameObject.GetComponent<PachinkoBall>();
                // A summoner's multiballs and object are destroyed instead, and the return leaves
                // this object in place.
                if (IsSummonedBy != null)
                {
                    IsSummonedBy.DestroyMultiballs();
                    Destroy(IsSummonedBy.gameObject);
                    IsSummonedBy = null;
                    return;
                }
                else if (ball != null)
                {
                    ball.DestroyMultiballs();
                }
                Destroy(gameObject);
            }
        }

        /// <summary>
        /// Passes the player status controller to every PostAttackOperation component on this
        /// object.
        /// </summary>
        private void CallPostAttackOperations()
        {
            PostAttackOperation[] postAttacks = GetComponents<PostAttackOperation>();
            if(postAttacks != null && postAttacks.Length > 0)
            {
                foreach ( PostAttackOperation op in postAttacks )
                {
                    op.HandleAttackFinished(_playerStatusEffectController);
                }
            }
        }

        /// <summary>
        /// Runs any post-attack operations still pending, then destroys both shot objects.
        /// </summary>
        void OnDisable()
        {
            CheckForPostAttackOperations();
            if (_shot != null && _shot.gameObject != null) Destroy(_shot.gameObject);
            if (_criticalShot != null && _criticalShot.gameObject != null) Destroy(_criticalShot.gameObject);
        }

        void CheckForPostAttackOperations()
        {
            if (_checkForPostAttackOperations == true)
            {
                _checkForPostAttackOperations = false;
                CallPostAttackOperations();
            }
        }

        /// <summary>
        /// Repeats the shot clean-up on destruction; the null checks skip shots already gone.
        /// </summary>
        void OnDestroy()
        {
            if (_shot != null && _shot.gameObject != null) Destroy(_shot.gameObject);
            if (_criticalShot != null && _criticalShot.gameObject != null) Destroy(_criticalShot.gameObject);
        }
    }
}
