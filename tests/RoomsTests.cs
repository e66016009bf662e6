using Currency;
using Data.Scenarios;
using Host;
using Loading;
using Peglin.ClassSystem;
using Scenarios.Shop;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Tests
{
    public class RoomsTests : World
    {
        private static int Gold => CurrencyManager.Instance.GoldAmount;

        private static int Relics => Content.RelicManager.GetOrderedListOfOwnedRelics().Length;

        private static int Deck => DeckManager.completeDeck.Count;

        [Fact]
        public void TextScenario_AnswerGivesGold_TheEndLeadsBackToTheMap()
        {
            EnterRoom(PeglinSceneLoader.Scene.TEXT_SCENARIO, () => Scenario("Stranger"));

            Input("click Response1");
            Assert.Equal(125, Gold);
            Input("frames 300");

            Assert.Equal("ForestMap", Scene);
        }

        [Fact]
        public void TextScenario_AnswerDamagesAndGivesAnOrb()
        {
            EnterRoom(PeglinSceneLoader.Scene.TEXT_SCENARIO, () => Scenario("Shrine"));
            int deck = Deck;

            Input("click Response1");

            Assert.Equal(52f, Content.PlayerHealth.Value);
            Assert.Equal(deck + 1, Deck);
            Assert.Equal("SparkOrb", DeckManager.completeDeck[Deck - 1].name.Replace("(Clone)", ""));
        }

        [Fact]
        public void TextScenario_OfferedRelicIsTakenBeforeTheConversationGoesOn()
        {
            EnterRoom(PeglinSceneLoader.Scene.TEXT_SCENARIO, () => Scenario("Stranger"));
            int relics = Relics;

            Input("click Response3");
            Input("frames 10");
            Input("click ScenarioRelic1");
            Input("frames 10");
            Input("click RelicConfirm");
            Input("frames 10");
            Input("click Response1");
            Input("frames 300");

            Assert.Equal(relics + 1, Relics);
            Assert.Equal("ForestMap", Scene);
        }

        [Fact]
        public void Treasure_OpenTheChestTakeTheRelicMoveOn()
        {
            EnterRoom(PeglinSceneLoader.Scene.TREASURE, () => Content.ForestTreasure);
            int relics = Relics;

            Press("UISubmit");
            Input("frames 60");
            Input("click TreasureRelic1");
            Input("frames 10");
            Input("click RelicConfirm");
            Input("frames 300");

            Assert.Equal(relics + 1, Relics);
            Assert.Equal("ForestMap", Scene);
        }

        [Fact]
        public void Treasure_SkipLeavesWithoutARelic()
        {
            EnterRoom(PeglinSceneLoader.Scene.TREASURE, () => Content.ForestTreasure);
            int relics = Relics;

            Press("UICancel");
            Input("frames 300");

            Assert.Equal(relics, Relics);
            Assert.Equal("ForestMap", Scene);
        }

        [Fact]
        public void Shop_BuyAnOrbAndARelic_GoldFalls()
        {
            EnterRoom(PeglinSceneLoader.Scene.SHOP_SCENARIO, () => Content.ForestShop, 100);
            int deck = Deck;
            int relics = Relics;
            int orbCost = int.Parse(Offer("OrbOffers").GetComponent<ShopItem>().goldText.text);
            StaticGameData.CurrentRunStats = new Stats.RunStats();

            Input("click ShopCanvas/OrbOffers/ShopItem(Clone)");
            Input("frames 10");
            Input("click OrbConfirm");
            Input("frames 10");
            Input("click ShopCanvas/RelicOffers/ShopItem(Clone)");
            Input("frames 10");
            Input("click RelicConfirm");

            Assert.Equal(100 - orbCost - 50, Gold);
            Assert.Equal(orbCost + 50, StaticGameData.CurrentRunStats.coinsSpent);
            Assert.Equal(deck + 1, Deck);
            Assert.Equal(relics + 1, Relics);
            Input("click ExitShop");
            Input("frames 400");
            Assert.Equal("ForestMap", Scene);
        }

        [Fact]
        public void Shop_AnItemDearerThanTheGoldIsRefused()
        {
            EnterRoom(PeglinSceneLoader.Scene.SHOP_SCENARIO, () => Content.ForestShop, 40);
            int relics = Relics;

            Input("click ShopCanvas/RelicOffers/ShopItem(Clone)");
            Input("frames 10");
            Input("click RelicConfirm");

            Assert.Equal(40, Gold);
            Assert.Equal(relics, Relics);
            Assert.True(Commands.Find("RelicPanel").activeSelf);
            Input("click RelicPanelClose");
            Assert.False(Commands.Find("RelicPanel").activeSelf);
        }

        [Fact]
        public void PegMinigame_OrbRewardGoesToTheDeck()
        {
            EnterRoom(PeglinSceneLoader.Scene.PEG_MINIGAME, () => Content.ForestPegMinigames.Find(m => m is Peglin.PegMinigame.MapDataPegMinigameOrbs));
            int deck = Deck;

            Press("Confirm");
            Input("enter NavigationOrb(Clone) DynamicSlot(Clone)");
            Input("frames 10");
            Input("click OrbConfirm");
            Input("frames 300");

            Assert.Equal(deck + 1, Deck);
            Assert.Equal("ForestMap", Scene);
        }

        [Fact]
        public void PegMinigame_RelicRewardIsOwned()
        {
            EnterRoom(PeglinSceneLoader.Scene.PEG_MINIGAME, () => Content.ForestPegMinigames.Find(m => m is Peglin.PegMinigame.MapDataPegMinigameRelics));
            int relics = Relics;

            Press("Confirm");
            Input("enter NavigationOrb(Clone) DynamicSlot(Clone)");
            Input("frames 10");
            Input("click RelicConfirm");

            Assert.Equal(relics + 1, Relics);
        }

        [Fact]
        public void PegMinigame_AtANodeOfTwoChildren_ASecondShotPicksTheNode()
        {
            // The minigame is opened at the text scenario's node, which has two children, as the map opens a room.
            StartRunAndLeaveBattle(1);
            MapDataPegMinigame minigame = Content.ForestPegMinigames.Find(m => m is Peglin.PegMinigame.MapDataPegMinigameOrbs);
            minigame.bouncerPrefab = Content.ForestBackground.BouncerPrefab;
            minigame.background = Content.ForestBackground.Background;
            minigame.pegboardFrame = Content.PegMinigamePegboardFrame;
            StaticGameData.dataToLoad = minigame;
            StaticGameData.chosenNextNodeIndex = 1;
            PeglinSceneLoader.Instance.LoadScene(PeglinSceneLoader.Scene.PEG_MINIGAME);
            Input("frames 120");
            Press("Confirm");
            Input("enter NavigationOrb(Clone) DynamicSlot(Clone)");
            Input("frames 10");
            Input("click OrbConfirm");
            Input("frames 60");

            Assert.Equal(2, Object.FindObjectsOfType<Peglin.PegMinigame.DynamicSlotTrigger>().Length);
            Press("Confirm");
            Input("enter NavigationOrb(Clone) DynamicSlot(Clone)");
            Input("frames 300");
            Assert.Equal(0, StaticGameData.chosenNextNodeIndex);
            Assert.Equal("ForestMap", Scene);
        }

        [Fact]
        public void Rooms_NavigationShotsLeadThroughTheMap()
        {
            // Root battle -> text scenario (child 1) -> shop (Slot0: child 0) -> battle (Slot4: the last child).
            StartRunAndLeaveBattle(1);
            Assert.Equal("TextScenario", Scene);
            Input("click Response1");
            Input("frames 200");
            Press("Confirm");
            Input("enter NavigationOrb(Clone) Slot0");
            Input("frames 900");

            Assert.Equal("ShopScenario", Scene);
            Assert.Equal("Node_2_Shop", StaticGameData.currentNode.name);
            Input("frames 200");
            Input("click ExitShop");
            Input("frames 400");
            Press("Confirm");
            Input("enter NavigationOrb(Clone) Slot4");
            Input("frames 900");

            Assert.Equal("Battle", Scene);
            Assert.Equal("Node_3_Battle", StaticGameData.currentNode.name);
        }

        [Fact]
        public void Treasure_NavigationShotLeadsToItsOneChild()
        {
            // Root battle -> battle (child 0) -> treasure (child 0) -> elite battle.
            StartRunAndLeaveBattle(0);
            LeaveBattle(0);
            Assert.Equal("Treasure", Scene);
            Press("UICancel");
            Input("frames 120");
            Press("Confirm");
            Input("enter NavigationOrb(Clone) Slot4");
            Input("frames 900");

            Assert.Equal("Battle", Scene);
            Assert.Equal("Node_3_Elite", StaticGameData.currentNode.name);
        }

        private static MapDataScenario Scenario(string name)
        {
            return Content.ForestScenarios.Find(s => s.scenarioName == name);
        }

        private static GameObject Offer(string offers)
        {
            return Commands.Find("ShopCanvas/" + offers + "/ShopItem(Clone)");
        }

        private void Press(string action)
        {
            Input("press " + action);
            Input("frames 2");
            Input("release " + action);
        }

        /// <summary>
        /// Boots to the main menu, sets up what the run's start would (health, gold, relic pools, deck) and what the
        /// map would (the room's data and art, no current node: the room leaves without a shot), then opens the
        /// room. The map is a bare scene.
        /// </summary>
        private void EnterRoom(PeglinSceneLoader.Scene scene, System.Func<MapData> room, int gold = 100)
        {
            Boot();
            SceneBuilders.Register("ForestMap", () => Scenes.Camera());
            Input("frames 120");
            MapData data = room();
            Content.PlayerMaxHealth.Set(100f);
            Content.PlayerHealth.Set(60f);
            Content.RelicManager.Reset();
            Content.RelicManager.PopulateRelicPools(Class.Peglin);
            Content.RelicManager.SetupInternalRelicPools();
            Content.DeckManager.InstantiateDeck(Content.StartingDeck.Balls);
            Content.DeckManager.SetupClassOrbPools(Class.Peglin);
            CurrencyManager.Instance.AddGold(gold, true);
            StaticGameData.currentNode = null;
            StaticGameData.dataToLoad = data;
            StaticGameData.activeMapScene = PeglinSceneLoader.Scene.FOREST_MAP;
            data.background = Content.ForestBackground.Background;
            data.pegboardFrame = Content.ScenarioPegboardFrame;
            if (data is MapDataPegMinigame minigame)
            {
                minigame.bouncerPrefab = Content.ForestBackground.BouncerPrefab;
                data.pegboardFrame = Content.PegMinigamePegboardFrame;
            }
            PeglinSceneLoader.Instance.LoadScene(scene);
            Input("frames 120");
        }

        /// <summary>A new run from the main menu to the map, whose root is a battle; the battle is left for the child.</summary>
        private void StartRunAndLeaveBattle(int chosenChild)
        {
            Boot();
            Input("frames 120");
            Input("click PlayButton");
            Input("frames 200");
            Input("click StartRunButton");
            Input("frames 120");
            Input("click SkipRelicButton");
            Input("frames 900");
            LeaveBattle(chosenChild);
        }

        /// <summary>The battle ends as its navigation would end it: tutorial closed, the child chosen, the map loaded.</summary>
        private void LeaveBattle(int chosenChild)
        {
            Assert.Equal("Battle", Scene);
            Tutorial.TutorialWindow.isOpen = false;
            Tutorial.TutorialWindow.wasOpenThisFrame = false;
            BattleController.preBattlePause = false;
            PauseMenu.PauseBlock = false;
            Time.timeScale = 1f;
            StaticGameData.chosenNextNodeIndex = chosenChild;
            PeglinSceneLoader.Instance.LoadScene(StaticGameData.activeMapScene);
            Input("frames 900");
        }

        private static void Boot()
        {
            // The windows that block the game's input are static flags, which a test that ends with one open leaves
            // set: a new start has them all closed.
            Tutorial.TutorialWindow.isOpen = false;
            Tutorial.TutorialWindow.wasOpenThisFrame = false;
            PeglinUI.PostBattle.UpgradeConfirmationBase.isOpen = false;
            Scenarios.TextScenarioInteractions.isOpen = false;
            PeglinUI.InventoryViewController.isOpen = false;
            Start.Boot();
        }
    }
}
