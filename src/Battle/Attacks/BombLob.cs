/*
 * Throws a bomb with physics and plays its blast. Shoot sets the volume, pushes the body and
 * starts an endless spin. The first collision freezes the bomb and starts Explode, which stops the
 * spin and plays the explode animation. Explode raises the explosion and toss-complete events 0.3
 * seconds in, then destroys the bomb 0.35 seconds later. The explosion event is static, so its
 * listeners hear every bomb.
 */
using DG.Tweening;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Battle.Attacks
{
    public class BombLob : MonoBehaviour
    {
        public delegate void BombTossComplete(BombLob bomb);
        public delegate void BombExplosionPoint();
        public BombTossComplete OnBombTossComplete;
        public static BombExplosionPoint OnBombExplosionPoint;
        public bool isRigged = false;

        protected Animator _animator;
        protected AudioSource _audioSource;
        protected Rigidbody2D _rb;
        protected Collider2D _collider;
        public Vector2 detonateVolMinMax = new Vector2(0.1f, 0.5f);

        public Vector2 bombThrowForceMin = new Vector2(160, 180);
        public Vector2 bombThrowForceMax = new Vector2(180, 220);
        private DG.Tweening.Tween _rotateTween;

        private void OnEnable()
        {
            _animator = GetComponent<Animator>();
            _audioSource = GetComponent<AudioSource>();
            _rb = GetComponent<Rigidbody2D>();
            _collider = GetComponent<Collider2D>();
        }

        public void Shoot(bool inBoss = false, int totalThrown = 1)
        {
            // Fewer bombs play louder: 1 bomb gives 1, clamped to 0.5; 4 give 0.25; 20 give 0.05,
            // raised to 0.1.
            _audioSource.volume = Mathf.Clamp(1f / totalThrown, detonateVolMinMax.x, detonateVolMinMax.y);

            // Inside a boss the force is fixed at 100 by 120; otherwise each axis is drawn between
            // its min and max.
            Vector2 force = 
                inBoss ? 
                new Vector2(Random.Range(100, 100), Random.Range(120, 120)) :
                new Vector2(Random.Range(bombThrowForceMin.x, bombThrowForceMax.x), Random.Range(bombThrowForceMin.y, bombThrowForceMax.y));

            _rb.AddForce(force);
            Rotate();
        }

        private void OnCollisionEnter2D(Collision2D collision)
        {
            // Stopping, going kinematic and disabling the collider keep the bomb in place and stop
            // further collisions from starting a second Explode.
            _rb.velocity = Vector2.zero;
            _rb.angularVelocity = 0f;
            _rb.isKinematic = true;
            _collider.enabled = false;
            StartCoroutine(Explode());
        }

        private void Rotate()
        {
            // Spins a relative -360 degrees every 0.5 to 0.75 seconds and loops until Explode
            // kills it.
            _rotateTween = transform.DORotate(new Vector3(0, 0, -360), Random.Range(0.5f, 0.75f), RotateMode.FastBeyond360).SetRelative().SetLoops(-1, LoopType.Incremental).SetEase(Ease.Linear);
        }

        private IEnumerator Explode()
        {
            _rotateTween?.Kill();
            _animator.SetTrigger("explode");
            yield return new WaitForSeconds(0.3f);

            OnBombExplosionPoint?.Invoke();
            OnBombTossComplete?.Invoke(this);

            yield return new WaitForSeconds(0.35f);

            Destroy(gameObject);
        }
    }
}
