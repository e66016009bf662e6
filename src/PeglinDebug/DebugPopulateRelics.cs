/*
 * Fills a RelicManager's rarity pools from a relic set. The first Awake to run resets the manager,
 * sorts each relic into a pool by its global rarity, and then calls SetupInternalRelicPools. After
 * that a static flag makes every later instance skip the whole step.
 */
using System.Collections.Generic;
using Relics;
using UnityEngine;

namespace PeglinDebug
{
    public class DebugPopulateRelics : MonoBehaviour
    {
        public RelicManager rm;
        public RelicSet globalRelics;
        /// <summary>
        /// Static, so it is shared by all instances and survives scene loads; once set, no later
        /// Awake repopulates.
        /// </summary>
        private static bool hasPopulated = false;
        
        void Awake()
        {
            if (!hasPopulated)
            {
                // Reset is called before the pools are filled, and SetupInternalRelicPools only
                // after they are filled.
                rm.Reset();

                PopulateRelicPoolsWithDefaultRarity(globalRelics.relics, rm);
                rm.SetupInternalRelicPools();
                hasPopulated = true;
            }
        }

        /// <summary>
        /// Each relic is sorted by its globalRarity into the pool for that case; a rarity matching
        /// none of the five cases is skipped.
        /// </summary>
        public static void PopulateRelicPoolsWithDefaultRarity(List<Relic> relics, RelicManager rm)
        {
            foreach (var t in relics)
            {
                switch (t.globalRarity)
                {
                    // Add them to the respective pools
                    case RelicRarity.COMMON:
                        rm.CommonRelicPool.Add(t);
                        break;
                    case RelicRarity.RARE:
                        rm.RareRelicPool.Add(t);
                        break;
                    case RelicRarity.BOSS:
                        rm.BossRelicPool.Add(t);
                        break;
                    // Special options for events and shops
                    case RelicRarity.NONE:
                        rm.RareScenarioRelicPool.Add(t);
                        break;
                    // Relics that shouldn't be obtainable outside of specific debug scenes or code
                    case RelicRarity.UNAVAILABLE:
                        rm.UnavailableRelicPool.Add(t);
                        break;
                }
            }
        }
    }
}
