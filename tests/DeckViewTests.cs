using System.Linq;
using Currency;
using Data.Scenarios;
using Host;
using Loading;
using Peglin.ClassSystem;
using PeglinUI;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Tests
{
    /// <summary>The deck view: opened by its button in a battle and on the map, by the shop's orb removal and by a scenario's answer.</summary>
    public class DeckViewTests : World
    {
        private static int Gold => CurrencyManager.Instance.GoldAmount;

        private static int Deck => DeckManager.completeDeck.Count;

        private static int OrbsShown => Object.FindObjectsOfType<PeglinUI.PostBattle.UpgradeOption>().Count(o => o.name == "DeckOrb(Clone)");

        private static string Text(string name) => Commands.Find(name).GetComponent<TextMeshProUGUI>().text;

        [Fact]
        public void Battle_TheDeckButtonShowsEveryOrb_OneIsInspected_BackAndTheButtonClose()
        {
            StartRun();
            Input("frames 900");
            Assert.Equal("Battle", SceneManager.GetActiveScene().name);
            Input("click TutorialNext");
            Input("click TutorialFinish");
            Input("frames 30");

            Input("click DeckButton");
            Input("frames 2");
            Assert.True(InventoryViewController.isOpen);
            Assert.Equal(Deck, OrbsShown);
            Assert.False(Commands.Find("DiscardButton").activeSelf);
            Input("click DeckOrb(Clone)#2");
            Input("frames 2");
            GameObject orb = Commands.Find("DeckOrb(Clone)#2").GetComponent<PeglinUI.PostBattle.UpgradeOption>().SpecifiedOrb;
            Assert.Equal(orb.GetComponent<Battle.Attacks.Attack>().GetNameWithLevel(), Text("OrbTitle"));
            Input("click OrbPanelClose");
            Input("click DeckBack");
            Assert.False(InventoryViewController.isOpen);
            Assert.True(Commands.Find("DiscardButton").activeSelf);

            Press("DeckButton");
            Assert.True(InventoryViewController.isOpen);
            Press("DeckButton");
            Assert.False(InventoryViewController.isOpen);
            Assert.False(GameBlockingWindow.windowOpen);
        }

        [Fact]
        public void Map_TheDeckButtonShowsEveryOrb()
        {
            StartRun();
            Assert.Equal("ForestMap", SceneManager.GetActiveScene().name);

            Press("DeckButton");
            Assert.Equal(Deck, OrbsShown);
            Input("click DeckOrb(Clone)");
            Input("frames 2");
            Assert.True(Commands.Find("OrbPanel").activeSelf);
            Input("click OrbPanelClose");
            Input("click DeckButton");
            Assert.False(InventoryViewController.isOpen);
        }

        [Fact]
        public void Shop_RemoveOrb_TheChosenOrbLeavesTheDeckForItsCost()
        {
            EnterRoom(PeglinSceneLoader.Scene.SHOP_SCENARIO, "ForestShop", 100);
            int deck = Deck;
            int cost = int.Parse(Text("RemoveOrbCost"));

            Input("click RemoveOrb");
            Input("frames 2");
            GameObject orb = Commands.Find("DeckOrb(Clone)").GetComponent<PeglinUI.PostBattle.UpgradeOption>().SpecifiedOrb;
            Input("click DeckOrb(Clone)");
            Input("frames 2");
            Input("click OrbConfirm");

            Assert.Equal(deck - 1, Deck);
            Assert.DoesNotContain(orb, DeckManager.completeDeck);
            Assert.Equal(100 - cost, Gold);
            Assert.False(InventoryViewController.isOpen);
        }

        [Fact]
        public void Shop_RemoveOrb_WithoutTheGoldNothingOpens()
        {
            EnterRoom(PeglinSceneLoader.Scene.SHOP_SCENARIO, "ForestShop", 40);

            Input("click RemoveOrb");
            Input("frames 2");

            Assert.False(InventoryViewController.isOpen);
            Assert.Equal(40, Gold);
        }

        [Fact]
        public void TextScenario_AnswerRemovesTheChosenOrb_TheConversationGoesOn()
        {
            EnterRoom(PeglinSceneLoader.Scene.TEXT_SCENARIO, "ForestShrine");
            int deck = Deck;

            Input("click Response5");
            Input("frames 2");
            Assert.True(InventoryViewController.isOpen);
            Input("click DeckOrb(Clone)");
            Input("frames 2");
            Input("click OrbConfirm");
            Input("frames 1");

            Assert.Equal(deck - 1, Deck);
            Assert.Equal("The shrine takes the orb, and your bag feels lighter.", Text("SubtitleText"));
            Input("frames 300");
            Assert.Equal("ForestMap", SceneManager.GetActiveScene().name);
        }

        [Fact]
        public void TextScenario_BackingOutOfTheRemovalKeepsTheDeck()
        {
            EnterRoom(PeglinSceneLoader.Scene.TEXT_SCENARIO, "ForestShrine");
            int deck = Deck;

            Input("click Response5");
            Input("frames 2");
            Input("click DeckBack");
            Input("frames 1");

            Assert.Equal(deck, Deck);
            Assert.Equal("You keep your orbs and walk on.", Text("SubtitleText"));
        }

        /// <summary>
        /// Boots to the main menu, sets up what the run's start would (health, gold, relic pools, deck) and what the
        /// map would (the room's data and art, no current node: the room leaves without a shot), then opens the
        /// room. The map is a bare scene.
        /// </summary>
        private void EnterRoom(PeglinSceneLoader.Scene scene, string room, int gold = 100)
        {
            Start.Boot();
            SceneBuilders.Register("ForestMap", () => Scenes.Camera());
            Input("frames 120");
            MapData data = Content.ForestScenarios.Cast<MapData>().Append(Content.ForestShop).First(d => d.name == room);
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
            PeglinSceneLoader.Instance.LoadScene(scene);
            Input("frames 120");
        }
    }
}
