/*
 * Beam attack driven by its child Animator. Fire only activates the object; once HitPointReached
 * marks the hit, Update destroys the object after the current state on layer 0 has played through
 * once.
 */
using UnityEngine;
using DG.Tweening;

namespace Battle.Enemies.Attacks
{
    public class BeamProjectile : Projectile
    {
        public float startDelay = 1f;
        
        protected Animator _animator;

        private void OnEnable()
        {
            HasHitDestination = false;
            _animator = GetComponentInChildren<Animator>();
        }

        void Update()
        {
            if (HasHitDestination)
            {
                var state = _animator.GetCurrentAnimatorStateInfo(0);

                // normalizedTime reaches 1 at the end of one full play of the state.
                if (state.normalizedTime >= 1)
                {
                    Destroy(gameObject);
                }
            }
        }

        public override void Fire(Vector3 target, Vector3 projectileStartOffset)
        {
            HasHitDestination = false;
            gameObject.SetActive(true);
        }

        protected void HitPointReached()
        {
            HasHitDestination = true;
        }
    }
}
