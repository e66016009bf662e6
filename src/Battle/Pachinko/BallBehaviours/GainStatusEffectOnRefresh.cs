/*
 * Grants the player a status effect after a set number of refresh-potion activations that happen
 * while this ball is firing. While enabled it listens to BattleController's static refresh event,
 * counts qualifying activations, and broadcasts the effect through
 * PlayerStatusEffectController.OnStatusEffectsAdded.
 */
using Battle.StatusEffects;
using UnityEngine;

namespace Battle.Pachinko.BallBehaviours
{
    public class GainStatusEffectOnRefresh : MonoBehaviour
    {
        public StatusEffectType statusEffect;
        public int intensity = 0;
        public int numberOfRefreshToTrigger = 0;

        private int _currentRefreshCounter = 0;
        private PachinkoBall _pBall;

        private void OnValidate()
        {
            var locParam = GetComponent<I2.Loc.LocalizationParamsManager>();
            locParam.SetParameterValue("NUMBER_OF_REFRESH", numberOfRefreshToTrigger.ToString());
        }

        private void OnEnable()
        {
            _pBall = GetComponent<PachinkoBall>();
            BattleController.onRefreshPotionActivated += CheckAndApplyEffect;
        }

        private void OnDisable()
        {
            BattleController.onRefreshPotionActivated -= CheckAndApplyEffect; ;
        }

        private void CheckAndApplyEffect ()
        {
            if (_pBall.CurrentState != PachinkoBall.FireballState.FIRING || _pBall.IsDummy)
                return;

            _currentRefreshCounter++;

            // The counter is reset only when the effect triggers. With a threshold of 3, every
            // third qualifying refresh grants the effect, and a threshold of 0 grants it on each
            // one.
            if (_currentRefreshCounter >= numberOfRefreshToTrigger)
            {
                _currentRefreshCounter = 0;
                PlayerStatusEffectController.OnStatusEffectsAdded?.Invoke(new[] { new StatusEffect(statusEffect, intensity) });
            }
        }
    }
}
