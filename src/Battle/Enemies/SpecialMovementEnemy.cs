/*
 * Base for enemies with their own movement turn: it adds an isMoving flag and a virtual
 * StartSpecialMove that receives the ground and flying slot arrays, which subclasses override.
 */
namespace Battle.Enemies
{
    using UnityEngine;

    public class SpecialMovementEnemy : Enemy
    {
        public bool isMoving = false;
        
        public virtual void StartSpecialMove(EnemyManager.EnemySlot[] groundSlots, EnemyManager.EnemySlot[] flyingSlots)
        {
            // The base version only logs a warning and moves nothing.
            Debug.LogWarning("SpecialMove not implemented in base class.");
        }
    }
}
