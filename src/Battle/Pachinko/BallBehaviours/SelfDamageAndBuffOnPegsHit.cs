/*
 * Every Nth regular-peg hit by a live ball costs the player health and grants a status effect,
 * Strength by default. OnEnable looks up the battle, ball, health and status controllers, then
 * subscribes PegHit, and OnDisable unsubscribes it. OnValidate writes SELF_DAMAGE_AMOUNT and
 * NUMBER_OF_PEGS.
 */
using Battle.StatusEffects;
using UnityEngine;

namespace Battle.Pachinko.BallBehaviours
{
    public class SelfDamageAndBuffOnPegsHit : MonoBehaviour
    {
        public float selfDamage = 3f;
        /// <summary>
        /// This is a float compared against the int counter, so a value such as 19.5 triggers on
        /// the 20th hit.
        /// </summary>
        public float numberOfPegs = 20f;

        public StatusEffectType effectType = StatusEffectType.Strength;
        public int intensity = 1;

        private BattleController _battleController;
        private PachinkoBall _pachinkoBall;
        private PlayerHealthController _playerHealthController;
        private PlayerStatusEffectController _playerStatusEffectController;

        private int _currentHits;

        private void OnEnable()
        {
            // Each lookup runs only while its field is null, so re-enabling reuses the earlier
            // results.
            if (_battleController == null)
            {
                _battleController = GameObject.FindWithTag("GameController")?.GetComponent<BattleController>();
            }

            if (_pachinkoBall == null)
            {
                _pachinkoBall = GetComponent<PachinkoBall>();
            }

            if (_playerHealthController == null)
            {
                _playerHealthController = FindObjectOfType<PlayerHealthController>();
            }

            if (_playerStatusEffectController == null)
            {
                _playerStatusEffectController = FindObjectOfType<PlayerStatusEffectController>();
            }

            _pachinkoBall.OnPachinkoBallPegHit += PegHit;
        }

        private void OnDisable()
        {
            _pachinkoBall.OnPachinkoBallPegHit -= PegHit;
        }

        private void OnValidate()
        {
            var locParam = GetComponent<I2.Loc.LocalizationParamsManager>();
            locParam.SetParameterValue("SELF_DAMAGE_AMOUNT", selfDamage.ToString());
            locParam.SetParameterValue("NUMBER_OF_PEGS", numberOfPegs.ToString());
        }

        private void PegHit(Peg peg)
        {
            if (_pachinkoBall.IsDummy)
                return;
            if (peg.pegType != Peg.PegType.REGULAR)
                return;

            _currentHits++;

            // With the defaults, the 20th regular hit deals 3 self-damage and applies Strength 1,
            // then counting restarts.
            if (_currentHits >= numberOfPegs)
            {
                _currentHits = 0;
                _playerHealthController.DealSelfDamage(selfDamage, true, PlayerHealthController.DamageSource.ORB_SELF);
                _playerStatusEffectController.ApplyStatusEffect(new StatusEffect(effectType, intensity));
            }
        }
    }
}
