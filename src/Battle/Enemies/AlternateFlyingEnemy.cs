/*
 * Moves an enemy between a ground slot and the flying slot at the same index, then tweens it to
 * that row's height. StartSpecialMove first gives up if the enemy is Thorned or Stunned. It then
 * finds which row holds the enemy and swaps it into the other row only if that slot is empty.
 * isMoving stays true from a successful swap until the height tween completes.
 */
using DG.Tweening;
using UnityEngine;

namespace Battle.Enemies
{
    public class AlternateFlyingEnemy : SpecialMovementEnemy
    {
        [Header("Alternate Flying Params")]
        public float MoveSpeed = 1f;
        [SerializeField] private string _moveDownAnimName = "MovingDown";
        [SerializeField] private string _moveUpAnimName = "MovingUp";

        protected override void Awake()
        {
            base.Awake();
            _anim = GetComponent<Animator>();
        }

        public override void StartSpecialMove(EnemyManager.EnemySlot[] groundSlots, EnemyManager.EnemySlot[] flyingSlots)
        {
            // Cleared first, so every early return below leaves the enemy marked as not moving.
            isMoving = false;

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

            isMoving = true;
            var isCurrentlyGrounded = false;
            var targetHeight = 0f;
            var slotIndex = 0;

            // slotIndex counts slots passed, so it ends at the enemy's index; a grounded enemy
            // targets the flying height.
            foreach (var groundSlot in groundSlots)
            {
                if (groundSlot.Enemy == this)
                {
                    isCurrentlyGrounded = true;
                    targetHeight = _enemyManager.flyingEnemiesHeight;
                    break;
                }

                slotIndex++;
            }

            if (!isCurrentlyGrounded)
            {
                // Reset because the ground search above left slotIndex at the ground array's
                // length.
                slotIndex = 0;
                foreach (var flyingSlot in flyingSlots)
                {
                    if (flyingSlot.Enemy == this)
                    {
                        targetHeight = _enemyManager.groundEnemiesHeight;
                        break;
                    }

                    slotIndex++;
                }
            }

            // Both arrays are indexed alike: a grounded enemy at index 2 can only fly up into
            // flying slot 2, and the move is cancelled if that slot is taken.
            if (isCurrentlyGrounded)
            {
                if (flyingSlots[slotIndex].Enemy == null)
                {
                    // The Flying flag, the two slot entries and IsFlying are updated together so
                    // that all of them agree on the new row.
                    enemyTypes |= EnemyType.Flying;

                    flyingSlots[slotIndex].Enemy = this;
                    groundSlots[slotIndex].Enemy = null;
                    IsFlying = true;
                }
                else
                {
                    isMoving = false;
                    return;
                }
            }
            else
            {
                if (groundSlots[slotIndex].Enemy == null)
                {
                    enemyTypes &= ~EnemyType.Flying;
                    flyingSlots[slotIndex].Enemy = null;
                    groundSlots[slotIndex].Enemy = this;
                    IsFlying = false;
                }
                else
                {
                    isMoving = false;
                    return;
                }
            }

            // Duration is distance over speed: going from y 0 to a flying height of 3 at MoveSpeed
            // 1.5 takes 2 seconds.
            var verticalMoveTime = Mathf.Abs(targetHeight - transform.position.y) / MoveSpeed;

            // isMoving is cleared only when this tween finishes.
            transform.DOMoveY(targetHeight, verticalMoveTime)
                .onComplete += VerticalMoveComplete;
        }

        private void VerticalMoveComplete()
        {
            isMoving = false;
        }

        /// <summary>
        /// Always refuses ordinary repositioning; this enemy changes place only through the
        /// vertical swap above.
        /// </summary>
        public override bool Move(Vector3 position, int slotIndex = -1)
        {
            return false;
        }

        protected override void OnVinesAnimationEnded()
        {
            // Unsubscribed before anything else, so later ends of the vine animation don't call
            // EndAction again.
            _vineAnimation.OnAnimationEnded -= OnVinesAnimationEnded;
            _vineAnimation.gameObject.SetActive(false);
            EndAction();
        }
    }
}
