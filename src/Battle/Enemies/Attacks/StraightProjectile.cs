/*
 * Enemy projectile that tweens along x toward a target at a set speed, optionally tweening y and
 * spinning through its Rigidbody2D. When the x tween completes, MoveComplete sets
 * HasHitDestination, and Update polls that flag to destroy the object. Destruction happens either
 * at once or after the child animator's current state finishes, depending on
 * delayDeathUntilAnimationEnds.
 */
using UnityEngine;
using DG.Tweening;

namespace Battle.Enemies.Attacks
{
    public class StraightProjectile : Projectile
    {
        public float Speed = 1;
        public Vector3 FiringOffset = new Vector3(-1, 0.5f);
        public Ease EaseType = Ease.Linear;
        public float rotateForce = -1f;
        public bool tweenYAxis = false;
        public bool delayDeathUntilAnimationEnds = false;

        protected Vector3 _target;
        protected Animator _animator;

        private void OnEnable()
        {
            // The child Animator is looked up whenever the object is enabled; it is needed only
            // for the delayed-death check.
            _animator = GetComponentInChildren<Animator>();
        }

        public override void Fire(Vector3 target, Vector3 projectileStartOffset)
        {
            HasHitDestination = false;

            transform.position += FiringOffset + projectileStartOffset;

            _target = target;
            // Travel time comes from the x distance alone. Starting at x 5 toward x 1 at speed 2
            // gives (5 − 1) / 2 = 2 seconds, and the y tween reuses that time.
            float time = ((transform.position - target).x / Speed);

            transform.DOMoveX(target.x, time).SetEase(EaseType).onComplete += MoveComplete;
            if(tweenYAxis)
            {
                transform.DOMoveY(target.y, time).SetEase(EaseType);
            }

            // Torque is applied only for a positive rotateForce and only when a Rigidbody2D
            // exists. The sign is flipped, so the projectile spins clockwise.
            if(rotateForce > 0)
            {
                var rb2d = GetComponent<Rigidbody2D>();
                if(rb2d != null)
                {
                    rb2d.AddTorque(-rotateForce);
                }
            }
        }

        void Update()
        {
            if (HasHitDestination && !delayDeathUntilAnimationEnds)
            {
                Destroy(gameObject);
            }
            else if(HasHitDestination && delayDeathUntilAnimationEnds)
            {
                if(_animator.GetCurrentAnimatorStateInfo(0).normalizedTime >= 1)
                {
                    Destroy(gameObject);
                }
            }
        }

        protected void MoveComplete()
        {
            HasHitDestination = true;
        }
    }
}
