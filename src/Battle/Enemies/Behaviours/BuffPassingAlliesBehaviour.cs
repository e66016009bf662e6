/*
 * Overrides ApplyEffect from EffectPassingEnemiesBehaviour so the enemy passed in receives a fresh
 * copy of each configured status effect, and this component's own enemy receives copies too when
 * alsoBuffSelf is set. An optional sound and an optional animation trigger accompany each call.
 * Awake caches the Animator and AudioSource that ApplyEffect relies on.
 */
using UnityEngine;
using StatusEffect = Battle.StatusEffects.StatusEffect;

namespace Battle.Enemies.Behaviours
{
    public class BuffPassingAlliesBehaviour : EffectPassingEnemiesBehaviour
    {
        public bool alsoBuffSelf;
        public StatusEffect[] statusEffects;

        public string animOverride;

        public AudioClip buffSoundEffect;

        private Animator _animator;
        
        private AudioSource _audioSource;

        protected override void Awake()
        {
            base.Awake();
            _animator = GetComponent<Animator>();
            _audioSource = GetComponent<AudioSource>();
        }

        protected override void ApplyEffect(Enemy enemy)
        {
            // The sound plays once per call, before any effects are applied, and is skipped if
            // either the source or the clip is missing.
            if (_audioSource != null && buffSoundEffect != null)
            {
                _audioSource.PlayOneShot(buffSoundEffect);
            }
            foreach (StatusEffect effect in statusEffects)
            {
                // A new StatusEffect is built for each application, so the target gets its own
                // instance rather than the configured entry itself.
                enemy.ApplyStatusEffect(new StatusEffect(effect.EffectType, effect.Intensity), true, false);
            }

            if (alsoBuffSelf)
            {
                foreach (StatusEffect effect in statusEffects)
                {
                    _enemy.ApplyStatusEffect(new StatusEffect(effect.EffectType, effect.Intensity), true,
                        false);
                }
            }

            if (!string.IsNullOrEmpty(animOverride))
            {
                _animator.SetTrigger(animOverride);
            }
        }
    }
}
