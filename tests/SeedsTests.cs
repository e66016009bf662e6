/*
 * Covers copying a finished run's seed and starting runs on secret seeds, all through scripted
 * input after a won run has opened the seed editor. The copy tests hover the seed shown in the run
 * summary or in a history line, click the copy button this reveals, and compare the clipboard with
 * the shown seed. Shown seeds use digits 1 to 9 while the editor uses 0 to 8, and ZeroBased
 * converts between them. The secret seed tests raise one editor digit once, start the run and
 * check the seed's effect right away. They then boot again and continue, checking the effect a
 * second time.
 */
using System.Collections.Generic;
using System.Linq;
using Battle.Enemies;
using Host;
using PeglinUI.PostBattle;
using Relics;
using Scenarios.Shop;
using Seeding;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using Worldmap;
using Xunit;

namespace Tests
{
    /// <summary>
    /// A finished run's seed copied from its summary or the run history, and the secret seeds typed in the seed editor,
    /// played from the start. The seed editor opens once the class has won a run: each test first wins one.
    /// </summary>
    public class SeedsTests : World
    {
        [Fact]
        public void CopySeed_HoveredInTheRunSummary_CopiesTheShownSeed_WhichThePasteOfTheNextSeedEditorSets()
        {
            BootToTheMenu();
            WinARun();
            Input("click RunSummaryNextButton");
            // The copy button appears only on hover, so before the hover it is not active and
            // GameObject.Find returns null.
            Assert.Null(GameObject.Find("CopySeedButton"));

            string shown = HoverAndCopy();

            // Returns to the main menu and opens a fresh seed editor, whose paste must take the
            // seed just copied.
            Play(new[] { "click RunSummaryContinueButton", "frames 300" });
            Play(OpenSeedEditor());
            Play(new[] { "press PasteSeed", "frames 1", "release PasteSeed", "frames 1", "click SetSeedButton" });
            // Each shown digit is one higher than the editor's digit, so a shown 2 is set as 1.
            Assert.Equal(ZeroBased(shown), StaticGameData.currentSeed);
        }

        [Fact]
        public void CopySeed_HoveredOnALineOfTheRunHistory_CopiesThatRunsSeed()
        {
            BootToTheMenu();
            WinARun();
            Input("click RunSummaryNextButton");
            // The summary's seed is read before leaving it, so the seed copied from the history
            // line can be matched against it.
            string seed = GameObject.Find("SeedDisplay").GetComponent<SeedDisplay>().currentlyDisplayedSeed;
            Play(new[] { "click RunSummaryContinueButton", "frames 300" });
            Play(new[] { "click EncirclepediaButton", "frames 200", "click RunHistoryButton", "frames 60", "click RunSummaryLine(Clone)", "frames 60" });

            string shown = HoverAndCopy();

            Assert.Equal(seed, shown);
        }

        [Fact]
        public void RelicSecretSeed_StartsARunOwningItsRelic_KeptOnContinue()
        {
            StartSeededRun(2);
            Assert.Equal("Battle", SceneManager.GetActiveScene().name);
            // The spare bag gives a second discard.
            Assert.Equal("0/2", Text("DiscardCount"));
            WinTheBattleAndItsRewards();
            Navigate("Slot0");

            Continue();
            Assert.Equal("Battle", SceneManager.GetActiveScene().name);
            // On continue, the save restores the secret seed itself, not only the relic it gave.
            Assert.Equal("SpareBagSecretSeed", Content.SecretSeedManager.currentSecretSeed.name);
            Assert.True(Content.RelicManager.RelicEffectActive(RelicEffect.ADDITIONAL_DISCARD));
            Assert.Equal("0/2", Text("DiscardCount"));
        }

        [Fact]
        public void MapSecretSeed_MakesEveryRoomABattleAndTheLineOfChestsAShop_KeptOnContinue()
        {
            StartSeededRun(3, 200);
            Assert.Equal("ForestMap", SceneManager.GetActiveScene().name);
            // The chest node Node_2_Treasure becomes a store.
            Assert.Equal(RoomType.STORE, Node("Node_2_Treasure").RoomType);
            Input("frames 900");

            Continue(200);
            Assert.Equal("BattlesSecretSeed", Content.SecretSeedManager.currentSecretSeed.name);
            MapNode[] nodes = Object.FindObjectsOfType<MapNode>();
            Assert.Equal(RoomType.STORE, Node("Node_2_Treasure").RoomType);
            // Every node except the store and the boss must be a battle.
            Assert.All(nodes.Where(n => n.name != "Node_2_Treasure" && n.name != "Node_Boss"), n => Assert.Equal(RoomType.BATTLE, n.RoomType));
            // The store icon is found by its path, so the drawn map, and not only the node data,
            // shows the change.
            Assert.NotNull(GameObject.Find("MapController/Map/Node_2_Treasure/Icon_STORE"));
        }

        [Fact]
        public void CustomPoolsSecretSeed_OffersOrbsOnlyFromItsPool_AfterABattleAndInTheShop_KeptOnContinue()
        {
            StartSeededRun(4);
            var pool = (CustomPoolsSecretSeed)Content.SecretSeedManager.currentSecretSeed;
            Assert.Equal("PebblesSecretSeed", pool.name);
            List<string> poolNames = pool.customOrbPool.Select(o => o.name).ToList();
            ShootUntilWon();
            // All three orbs offered after the win come from the seed's custom pool.
            List<string> rewards = Enumerable.Range(1, 3).Select(i => Commands.Find("NewOrb" + i).GetComponent<UpgradeOption>().SpecifiedOrb.name).ToList();
            Assert.All(rewards, orb => Assert.Contains(orb, poolNames));
            Play(new[] { "click SkipButton", "frames 300" });
            Navigate("Slot4");

            Continue();
            Assert.Equal(pool.name, Content.SecretSeedManager.currentSecretSeed.name);
            Play(new[] { "click Response1", "frames 200" });
            Navigate("Slot0");
            Input("frames 200");
            // Only shop items under OrbOffers count as orb offers; each is identified by its
            // sprite's name.
            List<string> offered = Object.FindObjectsOfType<ShopItem>().Where(i => i.transform.parent.name == "OrbOffers").Select(i => i.itemImage.sprite.name).ToList();
            Assert.Equal(5, offered.Count);
            Assert.All(offered, orb => Assert.Contains(orb, poolNames));
        }

        /// <summary>Hovers the shown seed, then the copy button it shows, and clicks it: the shown seed, which the clipboard holds.</summary>
        private string HoverAndCopy()
        {
            Input("hover SeedDisplay");
            Input("frames 1");
            Input("hover CopySeedButton");
            Input("click CopySeedButton");
            // A hover with no target ends the hover before the shown seed is read.
            Input("hover");
            string shown = GameObject.Find("SeedDisplay").GetComponent<SeedDisplay>().currentlyDisplayedSeed;
            // A shown seed has ten digits, each from 1 to 9.
            Assert.Matches("^[1-9]{10}$", shown);
            Assert.Equal(shown, GUIUtility.systemCopyBuffer);
            return shown;
        }

        private static string ZeroBased(string shown)
        {
            // Lowers each digit character by one, so 3 becomes 2, turning the shown one-based seed
            // into the editor's zero-based form.
            return string.Concat(shown.Select(c => (char)(c - 1)));
        }

        /// <summary>
        /// Boots again on the same saved data and continues the run; frames is how long to wait
        /// after Continue, and the map seed test passes a shorter wait.
        /// </summary>
        private void Continue(int frames = 900)
        {
            // The program quit and started again on the same data.
            Start.Boot();
            Play(new[] { "frames 120", "click ContinueButton", "frames " + frames });
        }

        /// <summary>A won run, then from the main menu the seed editor's Nth symbol raised once, the run started and its relic skipped.</summary>
        private void StartSeededRun(int symbol, int frames = 900)
        {
            BootToTheMenu();
            WinARunToTheMenu();
            Play(OpenSeedEditor());
            Play(new[] { "click SeedUp" + symbol, "click SetSeedButton", "click LoadoutConfirm", "frames 60", "click StartRunButton", "frames 120",
                "click SkipRelicButton", "frames " + frames, "click TutorialNext", "click TutorialFinish", "frames 30" });
            // Raising digit N of a zero seed puts a 1 in position N: symbol 2 gives 0100000000,
            // symbol 3 gives 0010000000, and any other symbol, 4 in these tests, gives 0001000000.
            Assert.Equal(symbol == 2 ? "0100000000" : symbol == 3 ? "0010000000" : "0001000000", StaticGameData.currentSeed);
        }

        private static string Text(string name) => Commands.Find(name).GetComponent<TMP_Text>().text;

        /// <summary>
        /// Single also asserts that the node name is unique on the map.
        /// </summary>
        private static MapNode Node(string name) => Object.FindObjectsOfType<MapNode>().Single(n => n.name == name);

        /// <summary>
        /// Input lines that open the seed editor from the main menu: Play, then the difficulty
        /// toggle and the custom loadout, which reveal the Seed button.
        /// </summary>
        private static IEnumerable<string> OpenSeedEditor()
        {
            return new[] { "click PlayButton", "frames 200", "click CruciballToggle", "click CustomLoadoutButton", "frames 60", "click SeedButton", "frames 2" };
        }
    }
}
