// The secret seeds: seeds that, typed in the seed editor, change the run they start (SecretSeedManager checks the
// run's seed against them in GameInit). One of each kind, each with its own ten symbols (stored zero-based: the
// editor's first picker raised once is "1000000000").
using System.Collections.Generic;
using Relics;
using Seeding;
using UnityEngine;
using UnityEngine.AddressableAssets;
using Worldmap;

namespace Host
{
    public static partial class Content
    {
        private static List<SecretSeed> SecretSeeds()
        {
            return new List<SecretSeed>
            {
                // The run starts owning the spare bag (one more discard a battle), unlocked for good.
                AssetCatalogue.LoadAsset<SecretSeed>("SpareBagSecretSeed", s =>
                {
                    s.seed = "0100000000";
                    s.unlockAndAddRelics = new List<Relic> { GlobalRelic("SpareBag") };
                }),
                // Every room is a battle, and the line of chests a shop.
                AssetCatalogue.LoadAsset<ChangeMapSecretSeed>("BattlesSecretSeed", s =>
                {
                    s.seed = "0010000000";
                    s.unknownChance = 0f;
                    s.scenrioChance = 0f;
                    s.minibossChance = 0f;
                    s.battleChance = 1f;
                    s.treasureChance = 0f;
                    s.storeChance = 0f;
                    s.pegMinigameChance = 0f;
                    s.setFixedChestMidLineTo = RoomType.STORE;
                }),
                // Orbs and rare relics offered only from its pools (its relic is a rare one: the start's common offer is
                // drawn from the global queue and looked up in the seed's common pool, RelicManager.CheckAndUpdateSeededRelic).
                // A battle's reward draws five different orbs: where the pool holds fewer of a rarity, the game tops them
                // up from outside it.
                AssetCatalogue.LoadAsset<CustomPoolsSecretSeed>("PebblesSecretSeed", s =>
                {
                    s.seed = "0001000000";
                    s.customOrbPool = new List<GameObject> { Orb("PebbleOrb"), Orb("FlintOrb"), Orb("GravelOrb"), Orb("FlareOrb"), Orb("EmberOrb"), Orb("VenomOrb") };
                    s.customRelicPool = new List<Relic> { GlobalRelic("ThickSkin") };
                })
            };
        }

        private static Relic GlobalRelic(string name)
        {
            return GlobalRelics.relics.Find(r => r.name == name);
        }

        private static GameObject Orb(string name)
        {
            return Orbs.Find(o => o.name == name);
        }
    }
}
