/*
 * Lets dialogue read and change run state through a ScriptableObject asset, bridging the Dialogue
 * System's Lua variables with health, gold, the deck and relics. The Populate methods write
 * derived values into Lua variables for conversation branches to test. The other methods apply
 * heals, damage, max-health changes, gold transfers and random rolls, some reading their amounts
 * from named Lua variables.
 */
using Currency;
using Data.Scenarios;
using Map;
using PixelCrushers.DialogueSystem;
using Relics;
using UnityEngine;

namespace Scenarios
{

    public class DialogueScriptableObjectInteractions : ScriptableObject
    {
        public DeckManager deckManager;
        public RelicManager relicManager;
        public FloatVariable playerHealth;
        public FloatVariable playerMaxHealth;

        public void PopulateDialogueHealthVars()
        {
            DialogueLua.SetVariable("currentHealth", playerHealth.Value);
            DialogueLua.SetVariable("maxHealth", playerMaxHealth.Value);
            // Floors half of max health; a max of 55 gives 27.
            DialogueLua.SetVariable("halfMaxHealth", Mathf.FloorToInt(playerMaxHealth.Value / 2));
        }
        public void PopulateDialogueGoldVars()
        {
            int gold = CurrencyManager.Instance.GoldAmount;
            DialogueLua.SetVariable("allGold", gold);
            // Both round up: 25 gold gives halfGold ceil(12.5) = 13, and thirdGold, which uses a
            // 0.3 factor, gives ceil(7.5) = 8.
            DialogueLua.SetVariable("halfGold", Mathf.CeilToInt(gold * .5f));
            DialogueLua.SetVariable("thirdGold", Mathf.CeilToInt(gold * .3f));
        }
        public void PopulateDialogueUpgradeableOrbVars()
        {
            int numUpgradeableOrbs = deckManager.GetUpgradeableOrbs().Count;
            // The count is stored as an invariant-culture string. canUpgrade needs upgradeCost
            // already set in Lua, gold at least that cost, and one or more upgradeable orbs.
            DialogueLua.SetVariable("numUpgradeableOrbs", numUpgradeableOrbs.ToString(System.Globalization.CultureInfo.InvariantCulture));
            bool hasGoldForUpgrade = DialogueLua.GetVariable("upgradeCost").asInt <= CurrencyManager.Instance.GoldAmount;
            DialogueLua.SetVariable("canUpgrade", hasGoldForUpgrade && numUpgradeableOrbs > 0);
        }

        public void PopulateDialogueCostToLeave()
        {
            // Caps leaveCost at current gold and overwrites it in place; a cost of 50 with 30 gold
            // becomes 30.
            int cost = Mathf.Min(DialogueLua.GetVariable("leaveCost").asInt, CurrencyManager.Instance.GoldAmount);
             DialogueLua.SetVariable("leaveCost", cost);
        }

        public void PopulateDialogueGamblinInvestment()
        {
            int numHidden = relicManager.GetRemainingCountdownForRelic(RelicEffect.GAMBLIN_IOU);
            // The relic's remaining countdown times ceil(Act × 1.5); in Act 2 the factor is 3, so
            // a countdown of 40 returns 120.
            DialogueLua.SetVariable("investmentReturn", numHidden * Mathf.CeilToInt(MapController.instance.Act * 1.5f));
        }

        public void HealPlayer(float heal)
        {
            playerHealth.Add(heal);
        }

        public void IncreaseMaxHealth(float health)
        {
            // One extra point is added only when the relic use succeeds; max and current health
            // then rise by the same amount.
            if (relicManager.AttemptUseRelic(RelicEffect.INCREASE_MAX_HP_GAIN))
            {
                health += 1;
            }
            playerMaxHealth.Add(health);
            playerHealth.Add(health);
        }

        public void ReduceMaxHealth(float health)
        {
            playerMaxHealth.Subtract(health);
            playerHealth.Add(0);
        }

        public void ReduceMaxHealthByHalf()
        {
            // Subtracts the floored half, so a max of 55 loses 27 and becomes 28.
            playerMaxHealth.Subtract(Mathf.FloorToInt(playerMaxHealth.Value / 2));
            playerHealth.Add(0);
        }

        public void DamagePlayer(float damage)
        {
            // A successful IMMORTAL use cancels the whole hit. Otherwise REDUCE_LOST_HEALTH takes
            // 1 off, so 5 damage becomes 4.
            if(relicManager.AttemptUseRelic(RelicEffect.IMMORTAL))
            {
                return;
            }

            if (relicManager.AttemptUseRelic(RelicEffect.REDUCE_LOST_HEALTH))
            {
                damage -= 1;
            }

            playerHealth.Subtract(damage);
        }

        public void DamagePlayerByDialogueVar(string damageVar)
        {
            float damage = DialogueLua.GetVariable(damageVar).asFloat;
            DamagePlayer(damage);
        }

        public void AddGoldFromDialogueVar(string goldVar)
        {
            CurrencyManager.Instance.AddGold(DialogueLua.GetVariable(goldVar).asInt);
            CurrencyManager.Instance.GoldAddedUpdateTextRequest();
        }

        public void RemoveGoldFromDialogueVar(string goldVar)
        {
            // Removal is capped at the gold on hand, so asking for 50 with 30 gold removes 30.
            int goldToRemove = Mathf.Min(DialogueLua.GetVariable(goldVar).asInt, CurrencyManager.Instance.GoldAmount);
            CurrencyManager.Instance.RemoveGold(goldToRemove);
        }

        public void SetGamblerIOUAmount()
        {
            // investAmt becomes both the relic countdown and the gold removed.
            int amt = DialogueLua.GetVariable("investAmt").asInt;
            relicManager.SetRemainingCountdownForRelic(RelicEffect.GAMBLIN_IOU, amt);
            CurrencyManager.Instance.RemoveGold(amt);
        }

        public void SetRandomRoll()
        {
            // Random.Range's int upper bound is exclusive, so this yields 1 to 100 and the next
            // method yields 15 to 45.
            DialogueLua.SetVariable("randomRoll", Random.Range(1, 101));
        }

        public void SetRandomMidasGoldGain()
        {
            DialogueLua.SetVariable("randomGoldGain", Random.Range(15, 46));
        }
    }
}
