/*
 * Applies a configured status effect to the player on every Nth hit by a live ball on a regular
 * peg. Awake caches the ball and the player status controller, and OnEnable and OnDisable manage
 * PegHit's subscription to the ball's peg-hit event. PegHit counts the hits, raises the static
 * OnPegHitStatusEffectApplied event and applies the effect. OnValidate writes the threshold and
 * the intensity into localisation parameters whose keys are set in the inspector.
 */
using Battle.StatusEffects;
using Relics;
using UnityEngine;

namespace Battle.Pachinko.BallBehaviours
{
    public class GrantStatusOnPegHits : MonoBehaviour
    {
        public RelicManager relicManager;
        public StatusEffect statusToAdd;

        public int hitsUntilAddStatus = 5;

        /// <summary>
        /// An empty key means the matching parameter is not written.
        /// </summary>
        public string pegHitsParamString = "";
        public string intensityParamString = "";

        private PachinkoBall _pachinkoBall;
        private PlayerStatusEffectController _playerStatusEffectController;

        private int _currentHits = 0;

        public delegate void PegHitEvent(Peg peg, StatusEffectType effectType, int intensity);

        public static PegHitEvent OnPegHitStatusEffectApplied = (a, b, c) => { };

        private void Awake()
        {
            _pachinkoBall = GetComponent<PachinkoBall>();
            _playerStatusEffectController = FindObjectOfType<PlayerStatusEffectController>();
        }

        private void OnEnable()
        {
            _pachinkoBall.OnPachinkoBallPegHit += PegHit;
        }

        private void OnDisable()
        {
            _pachinkoBall.OnPachinkoBallPegHit -= PegHit;
        }

        public virtual void PegHit(Peg peg)
        {
            if (_pachinkoBall.IsDummy)
                return;
            if (peg.pegType != Peg.PegType.REGULAR)
                return;

            _currentHits++;

            // With 5, the 5th, 10th and later regular hits trigger. The counter resets even when
            // no player status controller was found, so those triggers apply nothing.
            if (_currentHits >= hitsUntilAddStatus)
            {
                _currentHits = 0;

                if (_playerStatusEffectController != null)
                {
                    // The relic bonus changes only the intensity reported to the event. Intensity
                    // 2 with the relic used reports 3, while ApplyStatusEffect still receives
                    // statusToAdd as it is. relicManager must be assigned.
                    var intensityModifier = relicManager.AttemptUseRelic(RelicEffect.INCREASE_POSITIVE_STATUS) ? statusToAdd.Intensity + 1 : statusToAdd.Intensity;
                    OnPegHitStatusEffectApplied?.Invoke(peg, statusToAdd.EffectType, intensityModifier);
                    _playerStatusEffectController.ApplyStatusEffect(statusToAdd);
                }
            }
        }

        private void OnValidate()
        {
            var locParam = GetComponent<I2.Loc.LocalizationParamsManager>();

            if (locParam != null)
            {
                if (!string.IsNullOrEmpty(pegHitsParamString))
                {
                    locParam.SetParameterValue(pegHitsParamString, hitsUntilAddStatus.ToString());
                }
                if (!string.IsNullOrEmpty(intensityParamString) && statusToAdd != null)
                {
                    locParam.SetParameterValue(intensityParamString, statusToAdd.Intensity.ToString());
                }
            }
        }
    }
}
