/*
 * Adds a flat damage bonus equal to the strength of one chosen status effect on the player, times
 * a per-stack amount. It derives from AttackFlatDamageModifier and gets no status controller
 * passed in. It therefore finds the player's status controller in the scene and caches it for
 * later calls.
 */
using Battle.StatusEffects;
using UnityEngine;

namespace Battle.Attacks.DamageModifiers
{
    public class AddFlatDamageBonusPerStatusEffectStackOnPlayer : AttackFlatDamageModifier
    {
        public int damagePerStatusEffectStack = 1;

        public StatusEffectType effect;

        I2.Loc.LocalizationParamsManager _paramsManager;
        PlayerStatusEffectController _playerStatusEffectController;

        public override float GetFlatDamageMod(DeckManager deckManager, Relics.RelicManager relicManager, int critCount = 0)
        {
            float dmg = 0;
            if(this._playerStatusEffectController == null)
            {
                this._playerStatusEffectController = UnityEngine.Object.FindObjectOfType<PlayerStatusEffectController>();
            }
            if (this._playerStatusEffectController != null)
            {
                // Example: strength 3 of the chosen effect with damagePerStatusEffectStack 2 gives
                // 6. critCount is not read, so crits do not change it.
                dmg = this._playerStatusEffectController.EffectStrength(this.effect) * this.damagePerStatusEffectStack;
            }

            return dmg;
        }

        void OnValidate()
        {
            // The manager is fetched again on each validation before writing, keeping the
            // DAMAGE_PER_STACK text in step with the inspector value.
            this._paramsManager = GetComponent<I2.Loc.LocalizationParamsManager>();
            this.SetLocParams();
        }

        void SetLocParams()
        {
            this._paramsManager.SetParameterValue("DAMAGE_PER_STACK", this.damagePerStatusEffectStack.ToString(), true);
        }
    }
}
