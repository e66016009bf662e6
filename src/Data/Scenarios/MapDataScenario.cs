/*
 * Holds data for a scenario map node and decides whether the scenario may appear by checking its
 * prerequisites. ValidatePreReqs walks the prerequisite array in order and returns false at the
 * first check that fails, or true when all pass or none are set. The checks use the deck, relic,
 * map and health values passed in, the static complete deck, and the gold held by the currency
 * singleton.
 */
using Battle.Attacks;
using Currency;
using Map;
using Relics;
using Stats;
using UnityEngine;
using Worldmap;

namespace Data.Scenarios
{
    [CreateAssetMenu(fileName = "New Text Scenario", menuName = "Scenarios/Scenario")]
    public class MapDataScenario : MapData
    {
        public string scenarioName = "";
        public ScenarioPreReq[] scenarioPreReqs;
        public GameObject[] scenarioDoodads;
        public PegLayout navigationPegLayout;
        
        public override SceneType GetSceneType()
        {
            return SceneType.SCENARIO;
        }

        /// <summary>
        /// Empty in this class; subclasses may override it to prepare from the deck.
        /// </summary>
        public virtual void Init(DeckManager deckManager)
        {
            
        }

        /// <summary>
        /// Health defaults of 100 and 100 make TenPlusDamage and LessThan35PercentHP fail unless
        /// real values are passed. A null deckManager or relicManager fails every check that needs
        /// it, and a null node fails SecretTunnelAvailable.
        /// </summary>
        public bool ValidatePreReqs(MapController mapController, DeckManager deckManager = null, RelicManager relicManager = null, MapNode node = null, float currentHealth = 100, float maxHealth = 100)
        {
            // A null array passes; an empty one also passes, because the loop never runs.
            if (scenarioPreReqs == null)
            {
                return true;
            }
            
            foreach (var preReq in scenarioPreReqs)
            {
                // Prerequisite values with no case here pass silently, and a value listed twice is
                // simply checked twice.
                switch (preReq)
                {
                    case ScenarioPreReq.OneUpgradableOrb:
                        // Deck checks count the orbs that the deck manager reports as upgradeable,
                        // removable or both.
                        if (deckManager == null || deckManager.GetUpgradeableOrbs().Count < 1)
                        {
                            return false;
                        }
                        break;

                    case ScenarioPreReq.TwoUpgradableOrbs:
                        if (deckManager == null || deckManager.GetUpgradeableOrbs().Count < 2)
                        {
                            return false;
                        }
                        break;

                    case ScenarioPreReq.TwoUpgradableAndRemovableOrbs:
                        if (deckManager == null || deckManager.GetUpgradeableAndRemovableOrbs().Count < 2)
                        {
                            return false;
                        }
                        break;

                    case ScenarioPreReq.OneOrMoreRemovableOrbs:
                        if (deckManager == null || deckManager.GetRemovableOrbs().Count < 1)
                        {
                            return false;
                        }
                        break;

                    // Orb-count checks read the static complete deck, so they work even when
                    // deckManager is null.
                    case ScenarioPreReq.OneOrMoreOrbs:
                        if (DeckManager.completeDeck.Count < 1)
                        {
                            return false;
                        }
                        break;

                    case ScenarioPreReq.TwoOrMoreOrbs:
                        if (DeckManager.completeDeck.Count < 2)
                        {
                            return false;
                        }
                        break;

                    case ScenarioPreReq.ThreeOrMoreOrbs:
                        if (DeckManager.completeDeck.Count < 3)
                        {
                            return false;
                        }
                        break;

                    // Uses the same removable list as above but needs at least three orbs.
                    case ScenarioPreReq.ThreeOrMoreRemovableOrbs:
                        if (deckManager == null || deckManager.GetRemovableOrbs().Count < 3)
                        {
                            return false;
                        }
                        break;
                    case ScenarioPreReq.FiveOrMoreOrbs:
                        if (DeckManager.completeDeck.Count < 5)
                        {
                            return false;
                        }
                        break;

                    // Needs two or more stones in the deck.
                    case ScenarioPreReq.TwoOrMoreStones:
                        if (deckManager == null || deckManager.GetNumberOfStonesInDeck() < 2)
                        {
                            return false;
                        }
                        break;

                    // Passes only with at least one upgradeable stone.
                    case ScenarioPreReq.OneOrMoreUpgradeableStones:
                        if (deckManager == null || deckManager.GetNumberOfUpgradeableStonesInDeck() <= 0)
                        {
                            return false;
                        }
                        break;
                    // Counts orbs whose Attack component is an orbelisk; orbs with no Attack are
                    // skipped by the null check before IsOrbelisk is read.
                    case ScenarioPreReq.OneOrMoreOrbelisk:
                        var countOfOrbelisks = 0;
                        foreach (var orb in DeckManager.completeDeck)
                        {
                            var attack = orb.GetComponent<Attack>();
                            if (attack != null && attack.IsOrbelisk)
                            {
                                countOfOrbelisks++;
                            }
                        }
                        if (countOfOrbelisks <= 0)
                        {
                            return false;
                        }
                        break;

                    // Damage taken is max minus current health: 100 max and 88 current is 12
                    // taken, which passes, while 95 current fails.
                    case ScenarioPreReq.TenPlusDamage:
                        if (maxHealth - currentHealth < 10)
                        {
                            return false;
                        }
                        break;

                    // The ratio must be at most 0.35: 35 of 100 passes and 36 of 100 fails.
                    case ScenarioPreReq.LessThan35PercentHP:
                        if (currentHealth / maxHealth > 0.35f)
                        {
                            return false;
                        }
                        break;

                    // Passes only when the map controller has ScenarioBossFightData and its list
                    // is not empty. Needs a non-null mapController.
                    case ScenarioPreReq.PreviousBossFightsAvailable:
                        var availableBosses = mapController.GetComponent<ScenarioBossFightData>();
                        if (availableBosses == null || availableBosses.availableBossFights.Count == 0)
                        {
                            return false;
                        }
                        break;

                    // Needs a node that has a secret tunnel connection.
                    case ScenarioPreReq.SecretTunnelAvailable:
                        if (node == null || node.secretTunnelConnection == null)
                        {
                            return false;
                        }
                        break;

                    // Level checks ask the deck manager for orbs at one level, and an empty result
                    // fails.
                    case ScenarioPreReq.OneOrMoreLevelOneOrbs:
                        if (deckManager == null || deckManager.GetOrbsForParticularLevel(1).Count == 0)
                        {
                            return false;
                        }
                        break;

                    // The orb must be both removable and level one.
                    case ScenarioPreReq.OneOrMoreRemovableLevelOneOrbs:
                        if (deckManager == null || deckManager.GetRemovableOrbsForParticularLevel(1).Count == 0)
                        {
                            return false;
                        }
                        break;

                    case ScenarioPreReq.OneOrMoreLevelTwoOrbs:
                        if (deckManager == null || deckManager.GetOrbsForParticularLevel(2).Count == 0)
                        {
                            return false;
                        }
                        break;
                    
                    case ScenarioPreReq.OneOrMoreLevelThreeOrbs:
                        if (deckManager == null || deckManager.GetOrbsForParticularLevel(3).Count == 0)
                        {
                            return false;
                        }
                        break;

                    
                    // Relic-absence checks fail when the relic effect is active, and also when no
                    // relic manager is passed.
                    case ScenarioPreReq.NoRelicPokerChip:
                        if (relicManager == null || relicManager.RelicEffectActive(RelicEffect.SLOT_MULTIPLIERS))
                        {
                            return false;
                        }
                        break;
                    
                    case ScenarioPreReq.NoRelicInfernalIngot:
                        if (relicManager == null || relicManager.RelicEffectActive(RelicEffect.LIFESTEAL_PEG_HITS))
                        {
                            return false;
                        }
                        break;
                    
                    case ScenarioPreReq.NoRelicCake:
                        if (relicManager == null || relicManager.RelicEffectActive(RelicEffect.MAX_HEALTH_LARGE))
                        {
                            return false;
                        }
                        break;
                    
                    case ScenarioPreReq.NoRelicSmelter:
                        if (relicManager == null || relicManager.RelicEffectActive(RelicEffect.UPGRADE_ADDED_ORBS))
                        {
                            return false;
                        }
                        break;
                    
                    case ScenarioPreReq.NoRelicIOU:
                        if (relicManager == null || relicManager.RelicEffectActive(RelicEffect.GAMBLIN_IOU))
                        {
                            return false;
                        }
                        break;
                    
                    // Needs a positive remaining countdown on the IOU relic.
                    case ScenarioPreReq.RelicIOUHasValue:
                        if (relicManager == null || relicManager.GetRemainingCountdownForRelic(RelicEffect.GAMBLIN_IOU) <= 0)
                        {
                            return false;
                        }
                        break;
                    
                    // Gold checks read the currency singleton directly; this one passes with any
                    // positive amount.
                    case ScenarioPreReq.OneOrMoreGold:
                        if (CurrencyManager.Instance.GoldAmount <= 0)
                        {
                            return false;
                        }
                        break;
                    
                    // Passes at 1 gold or more.
                    case ScenarioPreReq.MoreThan1Gold:
                        if (CurrencyManager.Instance.GoldAmount < 1)
                        {
                            return false;
                        }
                        break;
                    
                    // Passes at exactly 30 gold or more.
                    case ScenarioPreReq.MoreThan30Gold:
                        if (CurrencyManager.Instance.GoldAmount < 30)
                        {
                            return false;
                        }
                        break;

                    // Fails at 300 gold or more.
                    case ScenarioPreReq.LessThan300Gold:
                        if (CurrencyManager.Instance.GoldAmount >= 300)
                        {
                            return false;
                        }
                        break;
                }
            }

            return true;
        }
    }
}
