/*
 * Enemy projectile that first fans a ring of particle children out around itself while spinning,
 * then flies like a StraightProjectile. On arrival the ring bursts outward and shrinks before the
 * object is destroyed. The _spreading and _dispersing flags select the spin speed in Update and
 * keep the arrival check from running during those phases.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;

namespace Battle.Enemies.Attacks
{
    public class PaintingProjectile : StraightProjectile
    {
        public int numberOfParticles = 10;
        public float radius = 1f;
        public float spreadTime = 0.2f;
        public float postSpreadFireDelay = 0.6f;
        public float spreadingRotationSpeed = 100;
        public float fastRotationSpeed = 200;
        public float dispearseRotationSpeed = 400;
        public float deathDisperseTime = 0.2f;

        public GameObject _particlePrefab;

        bool _spreading;
        bool _dispersing;
        List<GameObject> _particles;

        public override void Fire(Vector3 target, Vector3 projectileStartOffset)
        {
            HasHitDestination = false;
            // start a little higher
            transform.position += new Vector3(0, 1);
            // The base Fire, which adds its own offsets and starts the move, is called only after
            // the spread delay inside this coroutine.
            StartCoroutine(StartFiring(target, projectileStartOffset));
        }

        private IEnumerator StartFiring(Vector3 target, Vector3 projectileStartOffset)
        {
            _spreading = true;
            _particles = new List<GameObject>();

            for (int i = 0; i < numberOfParticles; i++)
            {
                // Particles are spaced evenly on a circle measured from straight up. With 10
                // particles the step is 36°, so i=0 sits at (0, radius) and i=1 at about (0.59,
                // 0.81) for radius 1.
                float angle = i * 2f * Mathf.PI / numberOfParticles;
                float x = Mathf.Sin(angle) * radius;
                float y = Mathf.Cos(angle) * radius;

                // Particles are children of the projectile, so they turn and travel with it.
                GameObject particle = Instantiate(_particlePrefab, transform);
                particle.transform.DOLocalMove(new Vector3(x, y, 0), spreadTime).SetEase(Ease.InSine);
                // Each particle grows from zero to its prefab scale while moving outward.
                particle.transform.DOScale(particle.transform.localScale, deathDisperseTime).SetEase(Ease.OutSine).From(Vector3.zero, true);
                _particles.Add(particle);
            }

            // With the defaults of 0.2 s and 0.6 s, the projectile spins in place for 0.8 s before
            // it starts moving.
            yield return new WaitForSeconds(spreadTime + postSpreadFireDelay);
            _spreading = false;

            base.Fire(target, projectileStartOffset);
        }

        // Update is called once per frame
        void Update()
        {
            if (_spreading)
            {
                transform.Rotate(0, 0, spreadingRotationSpeed * Time.deltaTime);
                return;
            }
            else if (_dispersing)
            {
                // While dispersing, the early return also stops a second StartDestruction from
                // starting on later frames. That holds because the first one sets _dispersing
                // before its first yield.
                transform.Rotate(0, 0, dispearseRotationSpeed * Time.deltaTime);
                return;
            }

            transform.Rotate(0, 0, fastRotationSpeed * Time.deltaTime);

            if (HasHitDestination && !delayDeathUntilAnimationEnds)
            {
                StartCoroutine(StartDestruction());
            }
            else if (HasHitDestination && delayDeathUntilAnimationEnds)
            {
                // With delayed death, destruction waits until the current animator state has
                // played through once.
                if(_animator.GetCurrentAnimatorStateInfo(0).normalizedTime >= 1)
                {
                    StartCoroutine(StartDestruction());
                }
            }
        }

        private IEnumerator StartDestruction()
        {
            _dispersing = true;
            foreach (GameObject particle in _particles)
            {
                // Each particle moves out to 1.3 times its offset (radius 1 becomes 1.3) while
                // shrinking to nothing.
                particle.transform.DOLocalMove(particle.transform.localPosition*1.3f, deathDisperseTime).SetEase(Ease.OutSine);
                particle.transform.DOScale(Vector3.zero, deathDisperseTime).SetEase(Ease.OutSine);
            }

            yield return new WaitForSeconds(deathDisperseTime);
            _dispersing = false;

            Destroy(gameObject);
        }
    }
}
