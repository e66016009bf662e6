/*
 * Stages the boss's ranged attack as a short volley by three minion knight animators, with
 * exclamation emotes, before the base ranged attack fires. When this boss's own Enemy health drops
 * to zero, all three knights play their death animation. The handler for the static
 * Enemy.OnEnemyDamaged event is subscribed in OnEnable and removed in OnDisable, and it ignores
 * every enemy but the Enemy component cached on this object.
 */
using System.Collections;
using PeglinUtils;
using UnityEngine;


namespace Battle.Enemies
{
    public class BallistaBoss : StationaryEnemy
    {
        // Parameters //
        [Header("Ballista Boss References")]
        public Animator FloorKnight;
        public Animator ArcherKnight;
        public Animator LadderKnight;

        [Header("Ballista Boss Properties")]
        [SerializeField] private float _minionKnightAttackDelay = 0.5f;
        [SerializeField] private float _delayBetweenShoutAndFire = 0.25f;
        [SerializeField] private float _minionKnightEmoteTime = 0.25f;

        // Fields //
        private Enemy _enemy;
        /// <summary>
        /// Latches after the first lethal hit, so later damage events at zero or below health do
        /// not re-fire the knights' death triggers.
        /// </summary>
        private bool _dead;

        // Unity Defaults //
        protected override void OnEnable()
        {
            base.OnEnable();

            _enemy = GetComponent<Enemy>();
            // The event is static and fires for every enemy, which is why HandleEnemyDamaged
            // compares against the cached _enemy.
            Enemy.OnEnemyDamaged += HandleEnemyDamaged;
        }

        protected override void OnDisable()
        {
            base.OnDisable();
            Enemy.OnEnemyDamaged -= HandleEnemyDamaged;
        }

        // Enemy Behaviour //
        private static readonly int AttackParam = Animator.StringToHash("attack");
        private static readonly int DeathParam = Animator.StringToHash("death");

        /// <summary>
        /// The override ignores its damage, projectile and trigger arguments and always passes
        /// defaults to the base. With default delays, the ladder knight moves at 0s, the floor and
        /// archer knights at 0.5s, and the base shot at 0.75s.
        /// </summary>
        public override IEnumerator RangedAttack(Vector3 targetPos, float damage = -1, GameObject projectileOverride = null, string animTriggerOverride = "")
        {
            CurrentlyActing = true;
            
            LadderKnight.SetTrigger(AttackParam);
            yield return new WaitForSeconds(_minionKnightAttackDelay);

            FloorKnight.SetTrigger(AttackParam);
            FloorKnight.GetComponent<Emoter>().ShowEmote(Emoter.Emote.EXCLAMATION, _minionKnightEmoteTime);

            ArcherKnight.SetTrigger(AttackParam);
            ArcherKnight.GetComponent<Emoter>().ShowEmote(Emoter.Emote.EXCLAMATION, _minionKnightEmoteTime);

            yield return new WaitForSeconds(_delayBetweenShoutAndFire);
            // CurrentlyActing is cleared before the base attack runs inside this same coroutine.
            CurrentlyActing = false;
            
            yield return base.RangedAttack(targetPos, -1, null, "");
        }

        private void HandleEnemyDamaged(Enemy enemy, float damage)
        {
            if (enemy != _enemy) return;

            if (enemy.CurrentHealth <= 0 && !_dead)
            {
                _dead = true;
                LadderKnight.SetTrigger(DeathParam);
                FloorKnight.SetTrigger(DeathParam);
                ArcherKnight.SetTrigger(DeathParam);
            }
        }
    }
}
