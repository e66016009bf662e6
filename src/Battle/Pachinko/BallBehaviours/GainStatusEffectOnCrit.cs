/*
 * Grants the player a status effect after a set number of critical-hit activations that happen
 * while this ball is firing. While enabled it listens to BattleController's static crit event.
 * When the counter reaches the threshold, it resets the counter and broadcasts the effect through
 * PlayerStatusEffectController.OnStatusEffectsAdded.
 */
using Battle.StatusEffects;
using UnityEngine;

namespace Battle.Pachinko.BallBehaviours
{
    public class GainStatusEffectOnCrit : MonoBehaviour
    {
        public StatusEffectType statusEffect;
        public int intensity = 0;
        public int numberOfCritsToTrigger = 0;

        private int _currentCritCounter = 0;
        private PachinkoBall _pBall;

        private void OnValidate()
        {
            var locParam = GetComponent<I2.Loc.LocalizationParamsManager>();
            locParam.SetParameterValue("NUMBER_OF_CRITS", numberOfCritsToTrigger.ToString());
        }

        private void OnEnable()
        {
            _pBall = GetComponent<PachinkoBall>();
            BattleController.onCriticalHitActivated += CheckAndApplyEffect;
        }

        private void OnDisable()
        {
            BattleController.onCriticalHitActivated -= CheckAndApplyEffect;
        }

        private void CheckAndApplyEffect()
        {
            if (_pBall.CurrentState != PachinkoBall.FireballState.FIRING || _pBall.IsDummy)
                return;

            _currentCritCounter++;

            // With the default threshold of 0, the first crit already satisfies 1 >= 0, so every
            // crit while firing grants the effect.
            if (_currentCritCounter >= numberOfCritsToTrigger)
            {
                _currentCritCounter = 0;
                PlayerStatusEffectController.OnStatusEffectsAdded?.Invoke(new[] { new StatusEffect(statusEffect, intensity) });
            }
        }
    }
}
