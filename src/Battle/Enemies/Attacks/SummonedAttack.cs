/*
 * Enemy attack that appears directly at the target, placed at SummonOffset from it, instead of
 * travelling. It marks itself as having hit and destroys itself once the child animator's current
 * state has played through once.
 */
using UnityEngine;

namespace Battle.Enemies.Attacks
{
    public class SummonedAttack : Projectile
    {
        public Vector3 SummonOffset = new Vector3(-1, 0.5f);

        protected Vector3 _target;
        protected Animator _animator;

        private void OnEnable()
        {
            _animator = GetComponentInChildren<Animator>();
        }

        public override void Fire(Vector3 target, Vector3 projectileStartOffset)
        {
            HasHitDestination = false;
            _target = target;
            transform.position = _target + SummonOffset;
        }


        void Update()
        {
            // Arrival is tied to the animation rather than to movement, so HasHitDestination is
            // set in the same frame the object is destroyed.
            if(_animator.GetCurrentAnimatorStateInfo(0).normalizedTime >= 1)
            {
                HasHitDestination = true;
                Destroy(gameObject);
            }
        }
    }
}
