/*
 * Drives the deck view through scripted Input commands from four entry points: a battle, the map,
 * the shop's orb removal and a scenario's answer. It compares what the view shows or removes
 * against DeckManager.completeDeck, the gold amount and on-screen text. Each test first reaches
 * its starting scene through World's helpers, then clicks named objects and lets frames pass
 * before asserting. Values are read into locals before an action, so the asserts can compare the
 * differences: one orb fewer, and the removal cost taken from gold.
 */
using System.Linq;
using Currency;
using Host;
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

        /// <summary>
        /// Counts only the entries named DeckOrb(Clone), so UpgradeOption objects with other names
        /// are left out; the count must equal Deck when the view lists every orb.
        /// </summary>
        private static int OrbsShown => Object.FindObjectsOfType<PeglinUI.PostBattle.UpgradeOption>().Count(o => o.name == "DeckOrb(Clone)");

        /// <summary>
        /// Reads the text as displayed, so the asserts compare what the player sees rather than
        /// model values.
        /// </summary>
        private static string Text(string name) => Commands.Find(name).GetComponent<TextMeshProUGUI>().text;

        [Fact]
        public void Battle_TheDeckButtonShowsEveryOrb_OneIsInspected_BackAndTheButtonClose()
        {
            StartRunToTheMap();
            Input("frames 900");
            Assert.Equal("Battle", SceneManager.GetActiveScene().name);
            // The tutorial is clicked through before the deck button is used, and 30 frames
            // follow.
            Input("click TutorialNext");
            Input("click TutorialFinish");
            Input("frames 30");

            Input("click DeckButton");
            Input("frames 2");
            Assert.True(InventoryViewController.isOpen);
            Assert.Equal(Deck, OrbsShown);
            // While the view is open, the battle's discard button is hidden; the test checks again
            // after DeckBack that it has returned.
            Assert.False(Commands.Find("DiscardButton").activeSelf);
            Input("click DeckOrb(Clone)#2");
            Input("frames 2");
            // The orb behind the second entry is read after that entry is clicked, so the title is
            // compared with the same orb's name and level.
            GameObject orb = Commands.Find("DeckOrb(Clone)#2").GetComponent<PeglinUI.PostBattle.UpgradeOption>().SpecifiedOrb;
            Assert.Equal(orb.GetComponent<Battle.Attacks.Attack>().GetNameWithLevel(), Text("OrbTitle"));
            Input("click OrbPanelClose");
            Input("click DeckBack");
            Assert.False(InventoryViewController.isOpen);
            Assert.True(Commands.Find("DiscardButton").activeSelf);

            // The same DeckButton both opens and closes the view, and closing it must also clear
            // GameBlockingWindow.windowOpen.
            Press("DeckButton");
            Assert.True(InventoryViewController.isOpen);
            Press("DeckButton");
            Assert.False(InventoryViewController.isOpen);
            Assert.False(GameBlockingWindow.windowOpen);
        }

        [Fact]
        public void Map_TheDeckButtonShowsEveryOrb()
        {
            StartRunToTheMap();
            Assert.Equal("ForestMap", SceneManager.GetActiveScene().name);

            Press("DeckButton");
            Assert.Equal(Deck, OrbsShown);
            Input("click DeckOrb(Clone)");
            Input("frames 2");
            Assert.True(Commands.Find("OrbPanel").activeSelf);
            Input("click OrbPanelClose");
            // On the map, a second click on DeckButton closes the view, where the battle test used
            // DeckBack.
            Input("click DeckButton");
            Assert.False(InventoryViewController.isOpen);
        }

        [Fact]
        public void Shop_RemoveOrb_TheChosenOrbLeavesTheDeckForItsCost()
        {
            ToShop();
            int gold = Gold;
            int deck = Deck;
            // The cost is parsed from the shop's label; the next assert is the precondition that
            // the run can afford the removal.
            int cost = int.Parse(Text("RemoveOrbCost"));
            Assert.True(gold >= cost);

            Input("click RemoveOrb");
            Input("frames 2");
            // The orb is captured before the confirm because its entry goes away afterwards;
            // DoesNotContain then proves that this exact object left completeDeck, not just that
            // the count dropped.
            GameObject orb = Commands.Find("DeckOrb(Clone)").GetComponent<PeglinUI.PostBattle.UpgradeOption>().SpecifiedOrb;
            Input("click DeckOrb(Clone)");
            Input("frames 2");
            Input("click OrbConfirm");

            Assert.Equal(deck - 1, Deck);
            Assert.DoesNotContain(orb, DeckManager.completeDeck);
            // For example, 150 gold and a cost of 100 must leave 50.
            Assert.Equal(gold - cost, Gold);
            Assert.False(InventoryViewController.isOpen);
        }

        [Fact]
        public void Shop_RemoveOrb_WithoutTheGoldNothingOpens()
        {
            ToShop();
            // Orbs bought first leave less gold than the removal costs.
            for (int i = 1; i <= 3 && Gold >= int.Parse(Text("RemoveOrbCost")); i++)
            {
                // The loop condition rereads Gold after each purchase, so at most three items are
                // bought and buying stops once gold falls below the cost.
                Input("click ShopItem(Clone)#" + i);
                Input("frames 10");
                Input("click OrbConfirm");
                Input("frames 120");
            }
            int gold = Gold;
            // If three purchases still leave enough gold, this precondition fails rather than
            // testing the wrong path.
            Assert.True(gold < int.Parse(Text("RemoveOrbCost")));

            Input("click RemoveOrb");
            Input("frames 2");

            Assert.False(InventoryViewController.isOpen);
            // Unchanged gold shows that nothing was charged for the refused removal.
            Assert.Equal(gold, Gold);
        }

        [Fact]
        public void TextScenario_AnswerRemovesTheChosenOrb_TheConversationGoesOn()
        {
            ToScenario(ShrineSeed);
            int deck = Deck;

            // In the ShrineSeed scenario, Response5 is the answer that opens the deck view for
            // removal.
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
            // After the conversation, the navigation shot into Slot4 must move the run on to the
            // next node.
            Navigate("Slot4");
            Assert.Equal("Node_2_PegMinigame", StaticGameData.currentNode.name);
        }

        [Fact]
        public void TextScenario_BackingOutOfTheRemovalKeepsTheDeck()
        {
            ToScenario(ShrineSeed);
            int deck = Deck;

            Input("click Response5");
            Input("frames 2");
            // DeckBack cancels the removal: the deck keeps its count, and the scenario answers
            // with its refusal line.
            Input("click DeckBack");
            Input("frames 1");

            Assert.Equal(deck, Deck);
            Assert.Equal("You keep your orbs and walk on.", Text("SubtitleText"));
        }

        /// <summary>The stranger's gold taken, the shot into the shop's slot.</summary>
        private void ToShop()
        {
            ToScenario(StrangerSeed);
            Input("click Response1");
            Input("frames 200");
            Navigate("Slot0");
            Input("frames 200");
            Assert.Equal("ShopScenario", Scene);
        }
    }
}
