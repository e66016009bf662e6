/*
 * Enemy that moves and attacks by jumping, with _stompState deciding jump duration, landing shake
 * and the follow-up after each landing. Move and RangedAttack set the state and call StartMove,
 * which marks the enemy as acting and fires the StartJump trigger; the DOJump tween itself begins
 * in StartJumpDust. On landing, JumpComplete fires StartLand and, depending on the state, either
 * waits for the landing animation and ends the action, or waits, deals the melee hit, and jumps
 * back to its spawn slot as JumpingToReturn.
 */
using System;
using System.Collections;
using DG.Tweening;
using MoreMountains.Feedbacks;
using UnityEngine;
using UnityEngine.Serialization;
using Random = UnityEngine.Random;

namespace Battle.Enemies
{
    public class StompEnemy : Enemy
    {
        [Header("Stomp Params")] public float moveTime = 1f;
        public float attackTime = 0.65f;
        public float jumpForce = 4;

        public float landingScreenshakeWeight = 0.5f;
        public float landingScreenshakeTime = 0.25f;

        [Header("Stomp Refs")] [SerializeField]
        private Animator _dustEffectAnim;
        
        private Vector2 _returnToPos;

        private Vector2 _targetPos;
        private Vector3 _dustEffectOffset;

        private bool _tweenCompleted;

        private StompState _stompState;

        private static readonly int StartJump = Animator.StringToHash("StartJump");
        private static readonly int StartLand = Animator.StringToHash("StartLand");
        private static readonly int Jump = Animator.StringToHash("Jump");
        private static readonly int Land = Animator.StringToHash("Land");

        private void Start()
        {
            // The offset is recorded while the dust is still a child, because StartJumpDust
            // detaches it and later placements rebuild its position from this offset.
            _dustEffectOffset = _dustEffectAnim.transform.localPosition;
        }

        public override bool Move(Vector3 position, int slotIndex = -1)
        {
            if (HasEffect(Battle.StatusEffects.StatusEffectType.Thorned))
            {
                PlayThornedAnimation();
                return false;
            }

            if (HasEffect(Battle.StatusEffects.StatusEffectType.Stunned))
            {
                PlayStunnedAnimation();
                return false;
            }

            _stompState = StompState.JumpingToMove;
            StartMove(position);
            return true;
        }

        private void StartMove(Vector3 targetPos)
        {

            CurrentlyActing = true;
            _targetPos = targetPos;
            _anim.SetTrigger(StartJump);
        }

        private void StartJumpDust()
        {
           var parent = _dustEffectAnim.transform;
           // Detaching leaves the dust at the take-off spot instead of letting it follow the
           // jumping enemy.
           parent.SetParent(null);
           parent.position = transform.position + _dustEffectOffset;
           _dustEffectAnim.SetTrigger(Jump);

           JumpToLocation(_targetPos);
        }
        
        private void JumpToLocation(Vector3 targetPos)
        {
                // Example: a move jump takes moveTime (1 s by default), while both the attack leg
                // and the return leg take attackTime (0.65 s).
                float time = _stompState == StompState.JumpingToMove ? moveTime : attackTime;
                //do a a spring style animation for jumping
                _tweenCompleted = false;
                
                var jumpTween = transform.DOJump
                    (targetPos, jumpForce, 1, time)
                    .SetEase(Ease.Linear);

                // onComplete and onKill can both fire for one tween, so the _tweenCompleted flag
                // makes JumpComplete run exactly once per jump, including when the tween is killed
                // early.
                jumpTween.onComplete += delegate
                {
                    if (_tweenCompleted) return;
                    
                    _tweenCompleted = true;
                    JumpComplete(targetPos);
                };
                jumpTween.onKill += delegate
                {
                    if (_tweenCompleted) return;
                    
                    _tweenCompleted = true;
                    JumpComplete(targetPos);
                };
        }

        private void JumpComplete(Vector2 targetPos)
        {
            // Snapping covers a tween killed before it arrived; assigning a Vector2 also sets z to
            // 0.
            transform.position = targetPos;
            _anim.SetTrigger(StartLand);

            switch (_stompState)
            {
                case StompState.JumpingToMove:
                    StartCoroutine(WaitForLandingAndFinishMove());
                    break;
                case StompState.JumpingToAttack:
                    StartCoroutine(WaitForLandingAndAttack());
                    break;
                case StompState.JumpingToReturn:
                    StartCoroutine(WaitForLandingAndFinishMove());
                    break;
            }
        }

        private void StartLandingDust()
        {
            _dustEffectAnim.transform.position = transform.position + _dustEffectOffset;
            _dustEffectAnim.SetTrigger(Land);

            if (_stompState == StompState.JumpingToMove)//We don't want to shake when we are attacking
            {
              LandingScreenshake();
            }
        }

        private IEnumerator WaitForLandingAndAttack()
        {
            // Waits a frame at a time until _animationHasFinished is set, then clears it so the
            // next wait starts fresh.
            while (!_animationHasFinished)
            {
                yield return null;
            }
            _animationHasFinished = false;

            _audioSource?.PlayOneShot(_enemySfx.MeleeAttackClip);
            // Damage is announced before status effects, and both happen before the return jump
            // starts.
            OnEnemyAttack?.Invoke(DamagePerMeleeAttack, true, this, PlayerHealthController.DamageSource.ENEMY_ATTACK);
            if (_meleeAppliedStatusEffects.Length > 0 && !lastAttackDodged)
            {
                Battle.StatusEffects.PlayerStatusEffectController.OnStatusEffectsAdded?.Invoke(_meleeAppliedStatusEffects);
            }
            
            _stompState = StompState.JumpingToReturn;
            StartMove(_returnToPos);
        }

        private IEnumerator WaitForLandingAndFinishMove()
        {
            while (!_animationHasFinished)
            {
                yield return null;
            }
            _animationHasFinished = false;

            
            // _targetPos was set by StartMove, so on a return leg it is _returnToPos.
            transform.position = _targetPos;
            EndAction(true);
        }

        private void LandingScreenshake()
        {
            if (landingScreenshakeWeight > 0f && !screenShakeBlocked)
            {
                // With the defaults, the camera shakes downward at strength 0.5 for 0.25 s, with
                // vibrato 10 and randomness 90.
                _camera.DOShakePosition(landingScreenshakeTime, Vector3.down * landingScreenshakeWeight, 10, 90f);
            }
        }

        public override void Attack(int range, Vector3 targetPos)
        {
            if (HasEffect(Battle.StatusEffects.StatusEffectType.Thorned))
            {
                PlayThornedAnimation();
                return;
            }

            if (HasEffect(Battle.StatusEffects.StatusEffectType.Stunned))
            {
                PlayStunnedAnimation();
                return;
            }

            //Melee attack
            if (range <= _enemyAttack.AttackRange)
            {
                // Any range up to AttackRange starts the jump attack, and a larger range does
                // nothing.
                StartCoroutine(RangedAttack(targetPos));
            }
        }

        public override IEnumerator RangedAttack(Vector3 targetPos, float damage = -1f,
            GameObject projectileOverride = null, string animTriggerOverride = "")
        {
            CurrentlyActing = true;
            // The return point is the spawn point of the ground slot this enemy holds when the
            // attack begins.
            _returnToPos = enemyManager.GetSpawnPointForGroundSlot(enemyManager.GetSlotIndexForGroundEnemy(this));
            _stompState = StompState.JumpingToAttack;
            StartMove(targetPos);
            // The jump and hit continue through tween callbacks and other coroutines, so this
            // coroutine ends after one frame.
            yield return null;
        }

        protected void OnDestroy()
        {
            if (_dustEffectAnim != null)
            {
                // The dust was detached in StartJumpDust, so it is not destroyed along with this
                // enemy and is removed here.
                Destroy(_dustEffectAnim.gameObject);
                _dustEffectAnim = null;
            }
        }

        /// <summary>
        /// JumpingToReturn ends like a move, but its landing skips the screenshake.
        /// </summary>
        private enum StompState
        {
            JumpingToMove,
            JumpingToAttack,
            JumpingToReturn
        }
    }
}
