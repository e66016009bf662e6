/*
 * Fills a peg minigame's reward list with orb rewards, either from seeded node data through the
 * deck manager or by drawing numberOfRewards random orbs from the deck manager's pool.
 */
using Map;
using System.Collections.Generic;
using UnityEngine;

namespace Peglin.PegMinigame
{
    [CreateAssetMenu(fileName = "New PegMinigameOrbPrize", menuName = "Scenarios/PegMinigameOrbPrize")]
    public class MapDataPegMinigameOrbs : MapDataPegMinigame
    {
        public DeckManager deckManager;
        public int numberOfRewards = 3;

        public override void PopulateRewards(SeededPegMinigameNodeData seededPegMinigameNodeData)
        {
            // Rewards is replaced, not appended to, on every call.
            Rewards = new List<Reward>();

            if (seededPegMinigameNodeData != null)
            {
                // With seeded data the stored offers decide the orbs, and the random draw below is
                // skipped.
                var orbs = deckManager.CheckAndUpdateSeededOrbOffers(seededPegMinigameNodeData.orbRewards, false);
                foreach (var orb in orbs)
                {
                    Rewards.Add(new OrbReward(orb, deckManager));
                }
                return;
            }


            List<int> indices = new List<int>();

            for (int i = 0; i < numberOfRewards; i++)
            {
                List<GameObject> orbPool = deckManager.GetRandomOrbPool();
                int index = Random.Range(0, orbPool.Count);

                // Repeated indices are rerolled only when the pool is larger than the reward
                // count: with 3 rewards and a pool of 3, duplicates can occur, while a pool of 10
                // gives distinct indices.
                while (indices.Contains(index) && numberOfRewards < orbPool.Count)
                {
                    index = Random.Range(0, orbPool.Count);
                }

                indices.Add(index);
                Rewards.Add(new OrbReward(orbPool[index], deckManager));
            }
        }
    }
}
