/*
 * Stationary boss that cycles through Charging, BreathFire and MeleeAttack across successive
 * Attack calls. While charging, each call raises currentChargeTime, pulls the player toward
 * peglinInhaleTarget in proportion to the charge, and requests an inhale zone. At full charge it
 * triggers the fire animation and removes the zone, and the next call switches to BreathFire. The
 * fire-breath coroutine sets MeleeAttack once its animation ends, if the dragon is alive; the
 * melee call then returns to Charging. Melee contact tweens the player back to its start position,
 * and the flame tick methods apply ranged damage and status effects to the player.
 */
namespace Battle.Enemies
{
    using System.Collections;
    using Battle.StatusEffects;
    using UnityEngine;
    using DG.Tweening;
    using PeglinUtils;
    using MoreMountains.Tools;

    public class MinesDragonBoss : StationaryEnemy
    {
        private enum DragonState
        {
            Charging,
            BreathFire,
            MeleeAttack
        }

        [Header("Dragon Parameters")]
        public StatusEffect[] flameTickStatusEffects;
        public StatusEffect[] flameEndStatusEffects;

        public Transform peglinInhaleTarget;

        private Transform _player;

        /// <summary>
        /// Starts as Charging, the enum's first value.
        /// </summary>
        DragonState _dragonState;
        float _playerInitialPosition;
        float _playerTargetPosition;

        /// <summary>
        /// Caches the player and the two x positions that the charge pull interpolates between;
        /// Attack depends on them.
        /// </summary>
        void Start()
        {
            _player = GameObject.FindWithTag("Player").transform;
            _playerInitialPosition = enemyManager.playerPosition.x;
            _playerTargetPosition = peglinInhaleTarget.position.x;
        }

        public override void Attack(int range, Vector3 targetPos)
        {
            // If enemy has a status effect that stops them from acting, end the action
            if (HasEffect(Battle.StatusEffects.StatusEffectType.Stunned))
            {
                PlayStunnedAnimation();
                return;
            }

            // A dead dragon does nothing on its turn.
            if (CurrentHealth <= 0)
            {
                return;
            }

            if (_enemyAttack == null)
                return;

            // DragonState running on FSM, charging until state updates. Update to Fire once charge is complete
            if (_dragonState == DragonState.Charging && AttackChargeLength > 0 && currentChargeTime < AttackChargeLength)
            {
                // Charge animation until max charge reached, increase charge if not at AttackChargeMax
                _anim.SetBool(CHARGE_ANIMATION_STATE, true);
                currentChargeTime++;
                if (_anim.MMHasParameterOfType(CHARGE_COUNT_ANIMATION_STATE, AnimatorControllerParameterType.Int))
                    _anim.SetInteger(CHARGE_COUNT_ANIMATION_STATE, currentChargeTime);
                // Drag Peglin towards dragons mouth (no backing down)
                _player.DOMoveX(Mathf.Lerp(_playerInitialPosition, _playerTargetPosition, ((float)currentChargeTime / AttackChargeLength)), 0.65F);
                if (currentChargeTime >= AttackChargeLength)
                {
                    _anim.SetTrigger("charge_to_fire");
                    SpecialSlotController.RemoveInhaleZoneRequest?.Invoke();
                    return;
                }
                SpecialSlotController.PlaceInhaleZoneRequest?.Invoke();
            }
            else if (_dragonState == DragonState.Charging && AttackChargeLength > 0 && currentChargeTime >= AttackChargeLength)
            {
                // When charge is reached, breathe fire
                _dragonState = DragonState.BreathFire;
                _anim.SetBool(CHARGE_ANIMATION_STATE, false);
                currentChargeTime = 0;
                if (_anim.MMHasParameterOfType(CHARGE_COUNT_ANIMATION_STATE, AnimatorControllerParameterType.Int))
                    _anim.SetInteger(CHARGE_COUNT_ANIMATION_STATE, currentChargeTime);
            }

            // This branch does not change the state; FireBreathAttack does that after its
            // animation.
            if (_dragonState == DragonState.BreathFire)
            {
                StartCoroutine(FireBreathAttack());
            } else if (_dragonState == DragonState.MeleeAttack)
            {
                StartCoroutine(MeleeAttack());
                // Set right away, so the next Attack call starts charging again.
                _dragonState = DragonState.Charging;
            }
        }

        public override void MeleeAttackMadeContact()
        {
            base.MeleeAttackMadeContact();
            _player.DOMoveX(_playerInitialPosition, 0.8f);
        }

        private IEnumerator FireBreathAttack()
        {
            CurrentlyActing = true;

            if (_enemyAttack != null && !string.IsNullOrEmpty(_enemyAttack.RangedAttackAnimation))
            {
                _anim.SetTrigger(_enemyAttack.RangedAttackAnimation);
            }

            // Waits one frame so the animator has entered the triggered state before its length is
            // read.
            yield return WaitObjectAllocator.waitForEndOfFrame;

            _animationHasFinished = false;
            float timer = 0;
            AnimatorStateInfo stateInfo = _anim.GetCurrentAnimatorStateInfo(0);
            // Ends when _animationHasFinished is set or the state's length has passed, whichever
            // comes first.
            while (!_animationHasFinished && timer <= stateInfo.length)
            {
                timer += Time.deltaTime;
                yield return WaitObjectAllocator.waitForEndOfFrame;
            }
            // Only a living dragon moves on to MeleeAttack and ends its action.
            if (CurrentHealth > 0)
            {
                _dragonState = DragonState.MeleeAttack;
                EndAction(true);
            }
        }

        // Dragon-specific status effect additions
        public void FlameDamageTick()
        {
            // Deals the ranged attack damage to the player, then adds the per-tick flame status
            // effects.
            OnEnemyAttack?.Invoke(DamagePerRangedAttack, false, this, PlayerHealthController.DamageSource.ENEMY_ATTACK);
            PlayerStatusEffectController.OnStatusEffectsAdded?.Invoke(flameTickStatusEffects);
        }

        public void FinalFlameDamageTick()
        {
            // Applies a normal tick, then also the end-of-flame status effects.
            FlameDamageTick();
            PlayerStatusEffectController.OnStatusEffectsAdded?.Invoke(flameEndStatusEffects);
        }
    }
}
