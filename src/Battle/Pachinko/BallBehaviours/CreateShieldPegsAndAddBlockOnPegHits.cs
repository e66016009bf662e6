/*
 * Extends the shield-peg hit counter so that whenever the base decides to shield a peg, the player
 * also gains one stack of the Ballwark status.
 */
using Battle.StatusEffects;
using UnityEngine;

namespace Battle.Pachinko.BallBehaviours
{
    public class CreateShieldPegsAndAddBlockOnPegHits : CreateShieldPegsOnPegHits
    {
        private PlayerStatusEffectController _playerStatusEffectController;

        protected override void Awake()
        {
            base.Awake();

            _playerStatusEffectController = FindObjectOfType<PlayerStatusEffectController>();
        }

        public override bool ShouldShieldCurrentPeg(Peg peg)
        {
            // The base call advances the shared hit counter, so this method must be called only
            // once per hit.
            bool baseResolution = base.ShouldShieldCurrentPeg(peg);

            if (baseResolution)
            {
                if (_playerStatusEffectController != null)
                {
                    _playerStatusEffectController.ApplyStatusEffect(new StatusEffect(StatusEffectType.Ballwark, 1));
                }
            }

            return baseResolution;
        }
    }
}
