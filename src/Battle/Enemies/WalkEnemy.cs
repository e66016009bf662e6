/*
 * Enemy that walks horizontally to a target with a DOTween move. Move first checks Thorned,
 * Stunned and a one-turn skip flag, then starts StartMove, which waits for its entry in
 * queuedAnimations before tweening X at MoveSpeed and calling MoveComplete. With MoveAndShoot set,
 * the enemy shoots after moving, or even when Thorned, and runs its IExtraTurnTrigger components
 * before each shot.
 */
using DG.Tweening;
using MoreMountains.Tools;
using PeglinUtils;
using System.Collections;
using UnityEngine;

namespace Battle.Enemies
{
    public class WalkEnemy : Enemy
    {
        [Header("Walk Enemy Params")]
        public float MoveSpeed = 1f;
        public float MoveScreenShakeWeight = 0f;
        [Tooltip("Should this enemy attempt a ranged attack after moving?\nIgnores range values. The intention is moving + shooting until melee range.")]
        public bool MoveAndShoot = false;
        [Tooltip("Count the shooting as an extra turn for status effects")]
        public bool MoveAndShootTickStatusEffects = false;

        /// <summary>
        /// Filled in Awake from every component on this object that implements IExtraTurnTrigger.
        /// </summary>
        private IExtraTurnTrigger[] _extraTurnTriggers;
        private int _targetSlotIndex = -1;

        [SerializeField]
        private string _moveAnimName = "Running";

        protected override void Awake()
        {
            base.Awake();
            _anim = GetComponent<Animator>();
            _extraTurnTriggers = GetComponents<IExtraTurnTrigger>();
        }

        public override bool Move(Vector3 position, int slotIndex = -1)
        {
            // MoveComplete shoots only when this index is above 0, so the default -1 and slot 0
            // never trigger the move-and-shoot attack.
            _targetSlotIndex = slotIndex;

            if (HasEffect(Battle.StatusEffects.StatusEffectType.Thorned))
            {
                PlayThornedAnimation();
                // A thorned enemy cannot move, but a MoveAndShoot enemy still takes its shot.
                if (MoveAndShoot)
                {
                    DoMoveAndShootAttack();
                }
                return false;
            }

            if (HasEffect(Battle.StatusEffects.StatusEffectType.Stunned))
            {
                PlayStunnedAnimation();
                return false;
            }

            if (_skipActionThisTurn) {
                // The flag is consumed here, so it cancels exactly one move.
                _skipActionThisTurn = false;
                return false;
            }

            StartCoroutine(StartMove(position));
            return true;
        }

        protected IEnumerator StartMove(Vector3 targetPosition)
        {
            var timer = 0f;
            queuedAnimations.Enqueue(AnimationTypes.MOVEMENT);

            // Waits while another action is running or a different animation heads the queue, and
            // gives up after 300 seconds of accumulated frame time.
            while (timer <= 5 * 60 && (CurrentlyActing || queuedAnimations.Peek() != AnimationTypes.MOVEMENT))
            {
                timer += Time.deltaTime;
                yield return WaitObjectAllocator.waitForEndOfFrame;

                if (timer > 5 * 60)
                {
                    Debug.LogWarning("Timed out on our move start wait");
                }
            }

            // Either we're ready to start our attack, or we timed out.
            CurrentlyActing = true;

            // only set the movement animation if the character has it, otherwise play the idle animation
            if (_anim.MMHasParameterOfType(_moveAnimName, AnimatorControllerParameterType.Bool))
            {
                _anim.SetBool(_moveAnimName, true);
            }

            //time = distance / velocity
            float time = Mathf.Abs(transform.position.x - targetPosition.x) / MoveSpeed;
            transform.DOMoveX(targetPosition.x, time).SetEase(Ease.InOutSine).onComplete +=
                new TweenCallback(MoveComplete);

            if (MoveScreenShakeWeight > 0f && !screenShakeBlocked)
            {
                _camera.DOShakePosition(time, MoveScreenShakeWeight, 10, 90f);
            }
        }

        private void MoveComplete()
        {
            // only set the movement animation if the character has it, otherwise play the idle animation
            if (_anim.MMHasParameterOfType(_moveAnimName, AnimatorControllerParameterType.Bool))
            {
                _anim.SetBool(_moveAnimName, false);
            }
            if (MoveAndShoot && _targetSlotIndex > 0)
            {
                DoMoveAndShootAttack();
            }
            else
            {
                EndAction(true);
            }

            // Removes the queue head that StartMove waited on, and logs a warning if the queue is
            // already empty.
            if (queuedAnimations.Count > 0) { queuedAnimations.Dequeue(); } else { Debug.LogWarning("Found no animations to dequeue from MoveComplete"); }
        }

        protected override void OnVinesAnimationEnded()
        {
            _vineAnimation.OnAnimationEnded -= OnVinesAnimationEnded;
            _vineAnimation.gameObject.SetActive(false);
            if (!MoveAndShoot)
            {
                EndAction(true);
            }
        }

        public void DoMoveAndShootAttack()
        {
            // A dead enemy neither shoots nor runs its extra-turn triggers.
            if (CurrentHealth <= 0) { return; }
            CurrentlyActing = false;

            if (_extraTurnTriggers != null)
            {
                for (int i = 0; i < _extraTurnTriggers.Length; i++)
                {
                    _extraTurnTriggers[i].DoExtraTurnBehavior(this);
                }
            }
            // Shoots at the enemy manager's player position regardless of AttackRange, as the
            // MoveAndShoot tooltip describes.
            StartCoroutine(RangedAttack(_enemyManager.playerPosition));
        }
    }
}
