/*
 * Computes bonus damage from the stone attacks in the player's deck, with a separate per-stone
 * amount on crits. Boulders and orbelisks can be counted too through two flags. It prefers the
 * in-battle deck from the passed DeckManager. It falls back to the static complete deck when that
 * deck is missing, empty or holds a null entry.
 */
using System.Collections.Generic;
using UnityEngine;
using Battle.StatusEffects;

namespace Battle.Attacks.DamageModifiers
{
    public class AddDamageForStonesInDeck : AttackBaseDamageModifier
    {
        public int damagePerStone = 1;
        public int critPerStone = 2;
        public bool includeBoulder;
        public bool includeOrbelisk;
        
        I2.Loc.LocalizationParamsManager _paramsManager;

        public override float GetDamageMod(DeckManager deckManager,
            Relics.RelicManager relicManager, PlayerHealthController healthController, PlayerStatusEffectController sfxCtrl, int critCount = 0)
        {
            float dmg = 0;

            // this DeckManager is used during the battle.
            // But it's null when this method gets called by the Enchanting Anvil effect!
            // We should account for that to count stones correctly.
            List<GameObject> deckToCountFrom;

            // The battle deck is used only if it exists, is non-empty and has no null entries. A
            // single null entry switches the whole count to the complete deck.
            bool userBattleDeck = true;
            if (deckManager == null || deckManager.battleDeck == null || deckManager.battleDeck.Count == 0)
            {
                userBattleDeck = false;
            }
            else
            {
                foreach (GameObject gameObject in deckManager.battleDeck)
                {
                    if (gameObject == null)
                    {
                        userBattleDeck = false;
                        break;
                    }
                }
            }

            if (userBattleDeck)
            {
                deckToCountFrom = deckManager.battleDeck;
            }
            else
            {
                // completeDeck is static on DeckManager, so it can be read even when no manager
                // instance was passed in.
                deckToCountFrom = DeckManager.completeDeck;
            }

            if (deckToCountFrom != null)
            {
                foreach (GameObject shot in deckToCountFrom)
                {
                    if (shot != null)
                    {
                        var attack = shot.GetComponent<Attack>();
                        // A shot counts when it is a stone, a boulder with includeBoulder set, or
                        // an orbelisk with includeOrbelisk set.
                        if (attack != null && (attack.IsStone || (this.includeBoulder && attack.IsBoulder)) ||
                            (this.includeOrbelisk && attack.IsOrbelisk))
                        {
                            // Each counted shot adds the same amount. Example: 4 stones give 4
                            // with critCount 0, and 8 with any crit at the defaults.
                            dmg += critCount == 0 ? this.damagePerStone : this.critPerStone;
                        }
                    }
                }
            }

            return dmg;
        }

        void SetLocParams()
        {
            _paramsManager.SetParameterValue("STONE_BONUS_DMG", damagePerStone.ToString(), true);
            _paramsManager.SetParameterValue("STONE_BONUS_CRIT", critPerStone.ToString(), true);
        }

    }
}
