/*
 * Fires a projectile in a straight line at a target. It applies both start offsets and faces away
 * from the target. It then tweens x and y linearly over one shared time, and finishes through
 * MoveComplete.
 */
using DG.Tweening;
using UnityEngine;

namespace Battle.Enemies.Attacks
{
    public class AimedProjectile : StraightProjectile
    {
        public override void Fire(Vector3 target, Vector3 projectileStartOffset)
        {
            HasHitDestination = false;
            transform.position += FiringOffset + projectileStartOffset;
            _target = target;
            transform.right = transform.position - _target;
            float distance = transform.position.x - target.x;
            // Time comes from the horizontal gap alone, e.g. 6 units at Speed 12 gives 0.5 s.
            float travelTime = distance / Speed;
            
            transform.DOMoveY(target.y, travelTime).SetEase(Ease.Linear);
            transform.DOMoveX(target.x, travelTime).SetEase(Ease.Linear).onComplete += MoveComplete;
        }
    }
}
