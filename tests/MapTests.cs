using Battle.Enemies;
using Host;
using Map;
using ToolBox.Serialization;
using UnityEngine;
using UnityEngine.SceneManagement;
using Worldmap;
using Xunit;

namespace Tests
{
    public class MapTests : World
    {
        [Fact]
        public void NewRun_TheMapWalksToTheRootAndOpensItsBattle()
        {
            StartRunToTheMap();
            Assert.Equal("ForestMap", SceneManager.GetActiveScene().name);

            Input("frames 600");

            Assert.Equal("Battle", SceneManager.GetActiveScene().name);
            Assert.Equal("Node_Root", StaticGameData.currentNode.name);
            Assert.Contains(StaticGameData.dataToLoad, Content.ForestEasyBattles);
            Assert.Same(Content.BattlePegboardFrame, StaticGameData.dataToLoad.pegboardFrame);
            // The map stays, hidden, with the player standing on the root.
            Assert.False(MapController.instance.transform.GetChild(0).gameObject.activeSelf);
            Vector3 player = Commands.Find("Map").transform.Find("Player").position;
            Assert.Equal(StaticGameData.currentNode.transform.position, player);
            Assert.True(DataSerializer.HasKey("Node_Root", DataSerializer.SaveType.RUN));
        }

        [Fact]
        public void AfterTheBattle_TheMapGoesOnToTheChildThatTheNavigationShotChose_AndSavesIt()
        {
            // A seed, as the seed editor sets it, so that the battle draws its orbs in a known order.
            StartRunToTheMap("1234567812");
            Input("frames 600");
            WinTheBattle();
            Input("click SkipButton");
            Input("frames 300");
            Input("press Confirm");
            Input("frames 2");
            Input("release Confirm");
            Input("frames 2");
            // The right-hand slot: the root's last child.
            Input("enter NavigationOrb(Clone) Slot3");
            Input("frames 300");

            Assert.Equal("ForestMap", SceneManager.GetActiveScene().name);
            Assert.Single(Object.FindObjectsOfType<MapController>());
            // The map built again with the scene is thrown away and saves nothing over the run's map.
            var map = (MapControllerSaveData)DataSerializer.Load<SaveObjectData>(
                MapControllerSaveData.MAP_CONTROLLER_SAVE_KEY, DataSerializer.SaveType.RUN);
            Assert.Equal("Node_Root", map.PreviousNodeName);
            Assert.Equal(1, map.ChosenNextNodeIndex);
            var child = (MapNodeSaveData)DataSerializer.Load<SaveObjectData>(
                "Node_1_Scenario", DataSerializer.SaveType.RUN);
            Assert.Equal(RoomState.NEXT, child.RoomStatus);

            Input("frames 700");

            Assert.Equal("TextScenario", SceneManager.GetActiveScene().name);
            Assert.Equal("Node_1_Scenario", StaticGameData.currentNode.name);
            Assert.Contains(StaticGameData.dataToLoad, Content.ForestScenarios);
        }

        [Fact]
        public void NextAct_AfterTheForestsWin_TheCastleMapGoesOnWithTheRunsGoldToItsRootsBattle()
        {
            // The forest's map won to its boss: the win scene opens; the gold won on the way, which the next act keeps.
            BootToTheMenu();
            WinTheActs(1);
            int gold = Currency.CurrencyManager.Instance.GoldAmount;
            Input("click WinContinueButton");
            Input("frames 300");

            Assert.Equal("CastleMap", SceneManager.GetActiveScene().name);
            Assert.Equal(2, MapController.instance.Act);
            Assert.Equal(gold, Currency.CurrencyManager.Instance.GoldAmount);

            Input("frames 600");

            Assert.Equal("Battle", SceneManager.GetActiveScene().name);
            Assert.Equal("Node_Root", StaticGameData.currentNode.name);
            Assert.Equal(Loading.PeglinSceneLoader.Scene.CASTLE_MAP, StaticGameData.activeMapScene);
        }
    }
}
