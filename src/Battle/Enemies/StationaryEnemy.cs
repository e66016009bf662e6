/*
 * Enemy whose Move always returns false, so Move never changes its position.
 */
namespace Battle.Enemies
{
    using UnityEngine;

    public class StationaryEnemy : Enemy
    {
        public override bool Move(Vector3 position, int slotIndex = -1)
        {
            return false;
        }
    }
}
