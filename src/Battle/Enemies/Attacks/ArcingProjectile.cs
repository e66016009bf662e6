/*
 * Lobs a projectile at a target. x moves linearly to the target's x while y rises once and falls
 * back. When the x tween ends, the projectile marks itself as having hit and deactivates.
 */
using UnityEngine;
using DG.Tweening;

namespace Battle.Enemies.Attacks
{
    public class ArcingProjectile : Projectile
    {
        public float xDistanceHeightMaxMod = 0.3f;
        public float ArcHeight;
        public float MinFlightTime = 0.5f;
        public float MaxFlightTime = 1;
        public float Speed;


        Vector3 _startPos;
        Vector2 _targetPos;

        public override void Fire(Vector3 target, Vector3 projectileStartOffset)
        {
            HasHitDestination = false;
            Vector3 currentPos = transform.position;
            _startPos = currentPos + projectileStartOffset;
            _targetPos = target;
            float xDistance = Mathf.Abs(_targetPos.x - _startPos.x);
            // Arc height is capped by horizontal distance, e.g. ArcHeight 2 with a 5 unit gap
            // gives min(2, 1.5) = 1.5.
            var archHeight = Mathf.Min(ArcHeight, xDistance * xDistanceHeightMaxMod);
            var destinationDistance = Mathf.Clamp(xDistance / Speed, MinFlightTime, MaxFlightTime);
            transform.DOMoveX(_targetPos.x, destinationDistance).SetEase(Ease.Linear).onComplete += FireComplete;
            // Rises over 48% of the flight and yoyos back to its starting height, so the fall ends
            // at 96%, just before the x tween completes.
            transform.DOMoveY(currentPos.y + archHeight, destinationDistance*0.48f).SetEase(Ease.OutQuad).SetLoops(2, LoopType.Yoyo);
        }

        void FireComplete()
        {
            HasHitDestination = true;
            gameObject.SetActive(false);
        }
    }
}
