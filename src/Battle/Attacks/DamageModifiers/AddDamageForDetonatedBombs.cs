/*
 * Adds bonus damage to an attack from the number of regular and rigged bombs thrown so far this
 * battle. The counts come from the scene's BattleController, which is looked up once and cached.
 * If no controller exists, the bonus is zero.
 */
using Battle.StatusEffects;

namespace Battle.Attacks.DamageModifiers
{
    public class AddDamageForDetonatedBombs : AttackBaseDamageModifier
    {
        public int damagePerRegularBomb = 1;
        public int damagePerRiggedBomb = 1;

        I2.Loc.LocalizationParamsManager _paramsManager;
        BattleController _battleController;

        public override float GetDamageMod(DeckManager deckManager, Relics.RelicManager relicManager, PlayerHealthController healthController, PlayerStatusEffectController sfController, int critCount = 0)
        {
            float dmg = 0;

            // FindObjectOfType scans the whole scene, so the result is kept in the field. The
            // search repeats only while the field is still null.
            if (_battleController == null)
            {
                _battleController = UnityEngine.Object.FindObjectOfType<BattleController>();
            }
           
            if (_battleController != null)
            {
                // Example: 3 regular and 2 rigged bombs at the default rate of 1 give 5. critCount
                // is not read, so a crit gets the same bonus.
                dmg += _battleController.bombsThrownThisBattleRegular * this.damagePerRegularBomb
                    + _battleController.bombsThrownThisBattleRigged * this.damagePerRiggedBomb;
            }
            return dmg;
        }

        void SetLocParams()
        {
            _paramsManager.SetParameterValue("BOMB_DMG", damagePerRegularBomb.ToString(), true);
            _paramsManager.SetParameterValue("BOMB_CRIT", damagePerRegularBomb.ToString(), true);
            _paramsManager.SetParameterValue("RIGGED_DMG", damagePerRiggedBomb.ToString(), true);
            _paramsManager.SetParameterValue("RIGGED_CRIT", damagePerRiggedBomb.ToString(), true);
        }

    }
}
