/*
 * Disables the walker's normal Move, so this enemy moves only when ForceMoveToPoint runs the
 * inherited StartMove coroutine toward a given point.
 */
namespace Battle.Enemies
{
    using UnityEngine;

    public class FodderEnemy : WalkEnemy
    {
        public override bool Move(Vector3 position, int slotIndex = -1)
        {
            return false;
        }

        public void ForceMoveToPoint(Vector3 position)
        {
            StartCoroutine(StartMove(position));
        }
    }
}
