// The maps' content: the map data of each room kind that a map hands to its rooms (battles, text scenarios,
// treasure, shop, peg minigames), the forest's background, the pegboard frames of the rooms and the player's
// animators on the map. The later acts' maps offer the same rooms.
using System.Collections.Generic;
using Data;
using Data.Scenarios;
using Peglin.PegMinigame;
using Relics;
using UnityEngine;
using UnityEngine.AddressableAssets;

namespace Host
{
    public static partial class Content
    {
        public static List<MapDataBattle> ForestEasyBattles { get; private set; }
        public static List<MapDataBattle> ForestBattles { get; private set; }
        public static List<MapDataBattle> ForestEliteBattles { get; private set; }
        public static MapDataBattle ForestBoss { get; private set; }
        public static List<MapDataScenario> ForestScenarios { get; private set; }
        public static MapDataTreasure ForestTreasure { get; private set; }
        public static MapDataShop ForestShop { get; private set; }
        public static List<MapDataPegMinigame> ForestPegMinigames { get; private set; }
        public static BackgroundData ForestBackground { get; private set; }

        /// <summary>The pegboard frames that the map hands to the rooms: battle, other rooms, peg minigame.</summary>
        public static GameObject BattlePegboardFrame { get; private set; }
        public static GameObject ScenarioPegboardFrame { get; private set; }
        public static GameObject PegMinigamePegboardFrame { get; private set; }

        /// <summary>The player's animator on the map, one per class in the order of the Class enum.</summary>
        public static RuntimeAnimatorController[] MapPlayerAnimators { get; private set; }

        static partial void FillMap()
        {
            ForestEasyBattles = new List<MapDataBattle>
            {
                MapBattle("ForestEasy1", RelicRarity.NONE), MapBattle("ForestEasy2", RelicRarity.NONE)
            };
            ForestBattles = new List<MapDataBattle>
            {
                MapBattle("ForestBattle1", RelicRarity.NONE), MapBattle("ForestBattle2", RelicRarity.NONE)
            };
            ForestEliteBattles = new List<MapDataBattle> { MapBattle("ForestElite1", RelicRarity.RARE) };
            ForestBoss = MapBattle("ForestBoss", RelicRarity.BOSS);

            ForestScenarios = new List<MapDataScenario>
            {
                Scenario("ForestShrine", "Shrine"), Scenario("ForestStranger", "Stranger")
            };
            ForestTreasure = Asset<MapDataTreasure>("ForestTreasure");
            ForestTreasure.scenarioDoodads = new GameObject[0];
            ForestShop = Asset<MapDataShop>("ForestShop");

            var orbGame = Asset<MapDataPegMinigameOrbs>("ForestPegMinigameOrbs");
            orbGame.deckManager = DeckManager;
            var relicGame = Asset<MapDataPegMinigameRelics>("ForestPegMinigameRelics");
            relicGame.relicManager = RelicManager;
            relicGame.rarity = RelicRarity.COMMON;
            ForestPegMinigames = new List<MapDataPegMinigame> { orbGame, relicGame };
            foreach (MapDataPegMinigame game in ForestPegMinigames)
            {
                game.pegLayoutData = new AssetReference("Pegboards/Forest1");
            }

            ForestBackground = Asset<BackgroundData>("ForestBackground");
            ForestBackground.Background = Prefab("ForestBackground", go => { });
            ForestBackground.BouncerPrefab = Prefab("ForestBouncer", go => go.AddComponent<SpriteRenderer>());
            BattlePegboardFrame = Prefab("ForestBattlePegboardFrame", go => { });
            ScenarioPegboardFrame = Prefab("ForestScenarioPegboardFrame", go => { });
            PegMinigamePegboardFrame = Prefab("ForestPegMinigamePegboardFrame", go => { });

            MapPlayerAnimators = new RuntimeAnimatorController[4];
            for (int i = 0; i < MapPlayerAnimators.Length; i++)
            {
                var animator = new RuntimeAnimatorController { name = (Peglin.ClassSystem.Class)i + "Map" };
                animator.parameters.Add(new AnimatorControllerParameter
                {
                    name = "moving", type = AnimatorControllerParameterType.Bool
                });
                MapPlayerAnimators[i] = animator;
            }
        }

        /// <summary>A battle of the map; the battle's own content (board and enemies) is the battle's part.</summary>
        private static MapDataBattle MapBattle(string name, RelicRarity grantedRelic)
        {
            var battle = Asset<MapDataBattle>(name);
            battle.grantedRelicRarity = grantedRelic;
            battle.starterSpawns = new List<StarterSpawn>();
            battle.waveGroups = new WaveGroup[0];
            battle.battleDoodads = new GameObject[0];
            return battle;
        }

        private static MapDataScenario Scenario(string name, string scenarioName)
        {
            var scenario = Asset<MapDataScenario>(name);
            scenario.scenarioName = scenarioName;
            scenario.scenarioDoodads = new GameObject[0];
            return scenario;
        }
    }
}
