/*
 * Moves an enemy around a square path over two slot rows, using the four phases in
 * _currentRotation. Phase 0 moves one flying slot to a higher index, phase 1 drops to the ground
 * slot at the same index, phase 2 steps one ground slot to a lower index, and phase 3 rises to the
 * flying slot above. Start waits one frame and then picks the starting row and phase. A square
 * that has another RotatingSquareEnemy in the slot just below its index starts one phase ahead, so
 * neighbouring squares rotate out of step. Each StartSpecialMove advances one phase, updating slot
 * occupancy and flying flags, and tweens to the new slot; the inherited Move is disabled.
 */
namespace Battle.Enemies
{
    using System.Collections;
    using DG.Tweening;
    using PeglinUtils;
    using UnityEngine;

    public class RotatingSquareEnemy : SpecialMovementEnemy
    {
        [Header("Rotating Square Params")]
        public float MoveSpeed = 1f;

        public float FlyingYOffset = 1f;

        [SerializeField] private string _moveAnim = "moving";

        /// <summary>
        /// -1 means the start slot has not been determined yet; 0 to 3 are the phases.
        /// </summary>
        private int _currentRotation = -1;
        private int _previousSlotIndex = -1;

        protected override void Awake()
        {
            base.Awake();
            // Looks up _anim again on this GameObject after the base setup.
            _anim = GetComponent<Animator>();
        }

        private IEnumerator Start()
        {
            // Wait to gauge row for start slot.
            yield return WaitObjectAllocator.waitForEndOfFrame;
            // Runs only once, while no phase has been assigned.
            if (_currentRotation < 0)
            {
                int slotIndex;
                slotIndex = _enemyManager.GetSlotIndexForFlyingEnemy(this);
                if (slotIndex >= 0)
                {
                    _previousSlotIndex = slotIndex;
                    IsFlying = true;
                    enemyTypes |= EnemyType.Flying;
                    _currentRotation = 0;

                    // A flying start gets a z offset of -0.5. When the slot below holds another
                    // square, it gets -1 and phase 1 instead. For example, squares in flying slots
                    // 2 and 3 start in phases 0 and 1.
                    float offset = -0.5f;
                    if (slotIndex > 0)
                    {
                        Enemy slotEnemy = _enemyManager.GetFlyingEnemyAtSlot(slotIndex - 1);
                        if (slotEnemy != null && slotEnemy is RotatingSquareEnemy)
                        {
                            _currentRotation = 1;
                            offset = -1f;
                        }
                    }

                    // Only a flying start is also raised by FlyingYOffset.
                    transform.position += new Vector3(0, FlyingYOffset, offset);
                }
                else
                {
                    slotIndex = _enemyManager.GetSlotIndexForGroundEnemy(this);
                    if (slotIndex >= 0)
                    {
                        _previousSlotIndex = slotIndex;
                        IsFlying = false;
                        enemyTypes &= ~EnemyType.Flying;
                        // A ground start uses phase 3, so it rises next, or phase 2 with a z
                        // offset of -0.1 when a square sits in the slot below.
                        _currentRotation = 3;

                        float offset = 0f;
                        if (slotIndex > 0)
                        {
                            Enemy slotEnemy = _enemyManager.GetGroundEnemyAtSlot(slotIndex - 1);
                            if (slotEnemy != null && slotEnemy is RotatingSquareEnemy)
                            {
                                _currentRotation = 2;
                                offset = -0.1f;
                            }
                        }

                        transform.position += new Vector3(0, 0, offset);
                    }
                }
            }
        }

        public override void StartSpecialMove(EnemyManager.EnemySlot[] groundSlots, EnemyManager.EnemySlot[] flyingSlots)
        {
            isMoving = false;

            // If enemy has a status effect that stops them from acting, end the action
            if (HasEffect(Battle.StatusEffects.StatusEffectType.Thorned))
            {
                PlayThornedAnimation();
                return;
            }
            else if (HasEffect(Battle.StatusEffects.StatusEffectType.Stunned))
            {
                PlayStunnedAnimation();
                return;
            }

            isMoving = true;
            Vector3 targetPos = Vector3.zero;
            // Each case clears the old slot only if it still holds this enemy, so another occupant
            // is not wiped. Starting at flying slot 2 in phase 0, the enemy goes to flying 3,
            // ground 3, ground 2 and back to flying 2 over four calls. The z offsets match those
            // chosen in Start.
            switch (_currentRotation)
            {
                case 0:
                {
                    if (flyingSlots[_previousSlotIndex].Enemy == this)
                    {
                        flyingSlots[_previousSlotIndex].Enemy = null;
                    }
                    _previousSlotIndex++;
                    flyingSlots[_previousSlotIndex].Enemy = this;
                    targetPos = flyingSlots[_previousSlotIndex].Position + new Vector3(0, FlyingYOffset, -1f);
                    IsFlying = true;
                    enemyTypes |= EnemyType.Flying;
                    _currentRotation = 1;
                    break;
                }
                case 1:
                {
                    if (flyingSlots[_previousSlotIndex].Enemy == this)
                    {
                        flyingSlots[_previousSlotIndex].Enemy = null;
                    }
                    groundSlots[_previousSlotIndex].Enemy = this;
                    targetPos = groundSlots[_previousSlotIndex].Position + new Vector3(0, 0, -0.1f);
                    IsFlying = false;
                    enemyTypes &= ~EnemyType.Flying;
                    _currentRotation = 2;
                    break;
                }
                case 2:
                {
                    if (groundSlots[_previousSlotIndex].Enemy == this)
                    {
                        groundSlots[_previousSlotIndex].Enemy = null;
                    }
                    _previousSlotIndex--;
                    groundSlots[_previousSlotIndex].Enemy = this;
                    targetPos = groundSlots[_previousSlotIndex].Position + new Vector3(0, 0, 0f);
                    IsFlying = false;
                    enemyTypes &= ~EnemyType.Flying;
                    _currentRotation = 3;
                    break;
                }

                case 3:
                {
                    if (groundSlots[_previousSlotIndex].Enemy == this)
                    {
                        groundSlots[_previousSlotIndex].Enemy = null;
                    }
                    flyingSlots[_previousSlotIndex].Enemy = this;
                    targetPos = flyingSlots[_previousSlotIndex].Position + new Vector3(0, FlyingYOffset, -0.5f);
                    IsFlying = true;
                    enemyTypes |= EnemyType.Flying;
                    _currentRotation = 0;
                    break;
                }
            }

            _anim.SetBool(_moveAnim, true);
            // Duration is the x/y distance (Vector2 drops z) divided by MoveSpeed, e.g. 2 units at
            // speed 1 takes 2 seconds.
            float time = Mathf.Abs(Vector2.Distance(targetPos, transform.position)) / MoveSpeed;
            transform.DOMove(targetPos, time).onComplete += SpecialMoveComplete;
        }

        /// <summary>
        /// Only clears the animation and isMoving; this method does not call EndAction.
        /// </summary>
        private void SpecialMoveComplete()
        {
            _anim.SetBool(_moveAnim, false);
            isMoving = false;
        }

        public override bool Move(Vector3 position, int slotIndex = -1)
        {
            return false;
        }

        /// <summary>
        /// Unsubscribes from the vine animation and hides the vine object when it finishes.
        /// </summary>
        protected override void OnVinesAnimationEnded()
        {
            _vineAnimation.OnAnimationEnded -= OnVinesAnimationEnded;
            _vineAnimation.gameObject.SetActive(false);
        }
    }
}
