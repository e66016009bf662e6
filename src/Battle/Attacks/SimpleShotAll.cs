/*
 * Turns an all-enemy attack's animation into two one-shot events, OnHitPointReached and
 * OnAttackAnimationEnded. Calling HitPointReached or AttackAnimationEnded raises the matching
 * event. A three-second fallback in Update raises any event that has not fired yet. Flags ensure
 * each event fires once.
 */
using UnityEngine;

namespace Battle.Attacks
{
    public class SimpleShotAll : MonoBehaviour
    {
        public delegate void AttackEvent();

        /// <summary>
        /// Both delegates start as no-op lambdas, so invoking them with no subscribers does
        /// nothing.
        /// </summary>
        public AttackEvent OnHitPointReached = () => { };
        public AttackEvent OnAttackAnimationEnded = () => { };
        [Header("Audio")]
        public AttackSfx AttackSfx;
        private float _defaultTimer = 3;

        private float _timer;

        private bool _hitPointReached;
        private bool _attackAnimationEnded;

        private AudioSource _audioSource;

        public void Initialize(AudioSource audioSource)
        {
            this._audioSource = audioSource;
            // Plays the slow clip if one is set, otherwise the fast clip. With neither set, no
            // launch sound plays.
            if (this.AttackSfx.SlowAttackClip != null)
            {
                audioSource.PlayOneShot(this.AttackSfx.SlowAttackClip);
            }
            else if (this.AttackSfx.FastAttackClip != null)
            {
                audioSource.PlayOneShot(this.AttackSfx.FastAttackClip);
            }
        }

        void Update()
        {
            this._timer += Time.deltaTime;
            // Example: after 3 seconds with neither call made, both events fire on the same frame,
            // hit first. This path plays no hit clip and does not destroy the object.
            if (this._timer >= this._defaultTimer)
            {
                if (!this._hitPointReached)
                {
                    this.OnHitPointReached?.Invoke();
                    this._hitPointReached = true;
                }
                if (!this._attackAnimationEnded)
                {
                    this.OnAttackAnimationEnded?.Invoke();
                    this._attackAnimationEnded = true;
                }
            }
        }

        public void HitPointReached()
        {
            if (!this._hitPointReached)
            {
                this.OnHitPointReached?.Invoke();
                this._audioSource.PlayOneShot(this.AttackSfx.OnHitClip);
                this._hitPointReached = true;
            }
        }

        public void AttackAnimationEnded()
        {
            if (!this._attackAnimationEnded)
            {
                this.OnAttackAnimationEnded?.Invoke();
                this._attackAnimationEnded = true;
                // Destroys the parent object, so this script must sit on a child of the spawned
                // prefab.
                Destroy(this.transform.parent.gameObject);
            }
        }
    }
}
