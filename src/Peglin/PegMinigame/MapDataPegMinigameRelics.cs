/*
 * Minigame map data whose rewards are relics of one rarity. PopulateRewards rebuilds Rewards from
 * scratch on every call and wraps each chosen relic in a RelicReward carrying the manager and the
 * tooltip widget prefab.
 */
using Relics;
using System;
using System.Collections.Generic;
using UnityEngine;
using Random = UnityEngine.Random;

namespace Peglin.PegMinigame
{
    [CreateAssetMenu(fileName = "New PegMinigameRelics", menuName = "Scenarios/PegMinigameRelics")]
    public class MapDataPegMinigameRelics : MapDataPegMinigame
    {
        public int numberOfRewards = 3;
        public RelicManager relicManager;
        public RelicRarity rarity;
        public GameObject relicInfoWidget;

        public override void PopulateRewards(Map.SeededPegMinigameNodeData seededPegMinigameNodeData)
        {
            Rewards = new List<Reward>();

            Relic[] arr;

            // Seeded runs draw relics from the manager's queue and pass them through the seeded
            // offer check, along with a rarity array holding one entry per reward. Unseeded runs
            // pick relics of the rarity directly.
            if (seededPegMinigameNodeData != null)
            {
                Relic[] relics = relicManager.GetMultipleRelicsOffOfQueue(numberOfRewards, rarity);

                List<RelicRarity> rarities = new List<RelicRarity>();
                for (int i = 0; i < numberOfRewards; i++)
                {
                    rarities.Add(rarity);
                }

                arr = relicManager.CheckAndUpdateSeededRelicOffers(relics, rarities.ToArray(), true);
            }
            else
            {
                arr = relicManager.GetMultipleRelicsOfRarity(numberOfRewards, rarity, true);
            }

            // One reward per returned relic, in the order the manager returned them.
            foreach (var relic in arr)
            {
                RelicReward reward = new RelicReward(relic, relicManager, relicInfoWidget);
                Rewards.Add(reward);
            }
        }
    }
}
