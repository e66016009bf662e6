/*
 * Moves an enemy toward higher ground-slot indices on its special-move turn, and removes it from
 * battle once its path runs past the last slot. StartSpecialMove first looks for a free slot
 * within defaultMovement, then searches further out to MaxMovement. A target beyond the array, or
 * having no slot at all, leads to Flee, which tweens the enemy off-screen and then destroys it.
 * Both tweens finish by clearing isMoving and calling EndAction; the inherited Move is disabled.
 */
namespace Battle.Enemies
{
    using DG.Tweening;
    using MoreMountains.Tools;
    using UnityEngine;
    using Pachinko.Obstacles;
    using Debug = UnityEngine.Debug;

    public class FleeingEnemy : SpecialMovementEnemy
    {
        [Header("Fleeing Enemy Params")]
        public float MoveSpeed = 3.5f;

        [SerializeField] private string _moveAnimName = "Running";

        public override void StartSpecialMove(EnemyManager.EnemySlot[] groundSlots, EnemyManager.EnemySlot[] flyingSlots)
        {
            // Cleared first, so a turn skipped by Thorned or Stunned leaves the enemy marked as
            // not moving.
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

            // Off-screen x position, 8.5 units past the last ground slot.
            float fleeX = groundSlots[^1].Position.x + 8.5f;
            int currentSlotIndex = _enemyManager.GetSlotIndexForEnemy(this, out _);
            // No slot was found, or the normal step would reach past the array. For example, with
            // 5 slots, index 3 and defaultMovement 2, 3 + 2 = 5 ≥ 5, so the enemy flees.
            if (currentSlotIndex < 0 || currentSlotIndex + defaultMovement >= groundSlots.Length)
            {
                Flee(fleeX);
                return;
            }

            int moveTargetIndex = -1;
            // Searches from the farthest reachable slot back toward the current one, so the
            // farthest free slot wins. For example, at index 1 with defaultMovement 2, it checks
            // slot 3 and then slot 2.
            for (int i = currentSlotIndex + defaultMovement; i > currentSlotIndex; i--) 
            {
                if (groundSlots[i].Enemy == null)
                {
                    moveTargetIndex = i;
                    break;
                }
            }
            
            // Runs only when no slot was free within defaultMovement. An index past the end of the
            // array counts as a target, which the next check turns into fleeing.
            if (moveTargetIndex < 0 && MaxMovement > defaultMovement)
            {
                for (int i = currentSlotIndex + defaultMovement + 1; i <= currentSlotIndex + MaxMovement; i++)
                {
                    if (i >= groundSlots.Length || groundSlots[i].Enemy == null)
                    {
                        moveTargetIndex = i;
                        break;
                    }
                }
            }

            // If every slot is blocked, moveTargetIndex stays -1, neither branch runs, and the
            // method returns without starting a move.
            if (moveTargetIndex >= groundSlots.Length)
            {
                Flee(fleeX);
                return;
            }
            else if (moveTargetIndex >= 0 && moveTargetIndex != currentSlotIndex)
            {
                CurrentlyActing = true;
                isMoving = true;

                // Slot occupancy moves before the tween starts, so slot lookups see the enemy in
                // its new slot during the animation.
                groundSlots[currentSlotIndex].Enemy = null;
                groundSlots[moveTargetIndex].Enemy = this;

                // The running flag is set only when the animator has a bool parameter with that
                // name.
                if (_anim.MMHasParameterOfType(_moveAnimName, AnimatorControllerParameterType.Bool))
                {
                    _anim.SetBool(_moveAnimName, true);
                }
                Vector3 groundSlotPos = groundSlots[moveTargetIndex].Position;

                // Duration is distance over speed, e.g. 7 units at 3.5 units per second takes 2
                // seconds.
                float time = (Mathf.Abs(transform.position.x - groundSlotPos.x) / MoveSpeed);
                transform.DOMoveX(groundSlotPos.x, time).SetEase(Ease.InOutSine).onComplete += MoveComplete;
                EnemyManager.OnEnemyMoved?.Invoke(currentSlotIndex, moveTargetIndex, this);
            }
        }

        private void MoveComplete()
        {
            if (_anim.MMHasParameterOfType(_moveAnimName, AnimatorControllerParameterType.Bool))
            {
                _anim.SetBool(_moveAnimName, false);
            }

            isMoving = false;
            EndAction(true);
        }

        private void Flee(float targetX)
        {
            CurrentlyActing = true;
            isMoving = true;

            // Half the normal duration, so fleeing runs twice as fast, e.g. 7 units takes 1
            // second.
            float time = 0.5f * (Mathf.Abs(transform.position.x - targetX) / MoveSpeed);
            transform.DOMoveX(targetX, time).SetEase(Ease.InOutSine).onComplete += FleeComplete;
        }

        private void FleeComplete()
        {
            isMoving = false;
            EndAction(true);
            // Destroyed only after EndAction has closed the turn.
            ForceDestruction();
        }

        public override bool Move(Vector3 position, int slotIndex = -1)
        {
            return false;
        }
    }
}
