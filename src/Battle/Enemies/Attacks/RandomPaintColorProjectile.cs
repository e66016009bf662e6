/*
 * Straight enemy projectile that picks a random tint from possibleColors when it is created and
 * applies it to both its sprite and its particle system. On arrival it hides the sprite and stops
 * emitting, leaving already emitted particles to play out before the object is removed.
 */
using System.Collections;
using UnityEngine;
using DG.Tweening;

namespace Battle.Enemies.Attacks
{
    public class RandomPaintColorProjectile : StraightProjectile
    {
        public Color[] possibleColors;
        public GameObject splatterParticles;

        private SpriteRenderer _spriteRenderer;
        private ParticleSystem _particles;

        void Awake()
        {
            _spriteRenderer = GetComponent<SpriteRenderer>();
            _particles = GetComponent<ParticleSystem>();

            // Random.Range with ints excludes the upper bound, so any index from 0 to Length-1 can
            // be picked.
            Color c = possibleColors[Random.Range(0, possibleColors.Length)];
            _spriteRenderer.color = c;

            var main = _particles.main;
            main.startColor = c;
        }

        // Update is called once per frame
        void Update()
        {
            if (HasHitDestination && !delayDeathUntilAnimationEnds)
            {
                StartCoroutine(StartDestruction());
            }
            else if (HasHitDestination && delayDeathUntilAnimationEnds)
            {
                if (_animator.GetCurrentAnimatorStateInfo(0).normalizedTime >= 1)
                {
                    StartCoroutine(StartDestruction());
                }
            }
        }

        private IEnumerator StartDestruction()
        {
            _spriteRenderer.enabled = false;
            _particles.Stop();
            // Realtime waiting ignores the time scale, so removal happens after five real seconds
            // even if the game is slowed or paused.
            yield return new WaitForSecondsRealtime(5f);
            Destroy(gameObject);
        }
    }
}
