/*
 * Plays two text scenarios reached from fixed seeds and answers them through scripted clicks. One
 * answer starts a battle, and winning it leads on to the next map node. The other upgrades an orb
 * picked from the deck. Orbs counts deck entries by name with their clone suffixes stripped, so
 * the stone count can be compared before and after the upgrade.
 */
using System.Linq;
using Battle.Attacks;
using Battle.Enemies;
using Data.Scenarios;
using Host;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Tests
{
    /// <summary>The text scenarios' answers that lead into a battle and that upgrade a chosen orb, played from the start.</summary>
    public class ScenarioAnswersTests : World
    {
        [Fact]
        public void Stranger_TheFightingAnswerLoadsABattle_WonItLeadsOnFromTheScenarioNode()
        {
            ToScenario(StrangerSeed);
            Assert.Equal("Stranger", ((MapDataScenario)StaticGameData.dataToLoad).scenarioName);

            Input("click Response4");
            Input("frames 300");

            Assert.Equal("Battle", Scene);
            Assert.NotEmpty(Object.FindObjectsOfType<Enemy>());
            WinTheBattle();
            Input("click SkipButton");
            Input("frames 300");
            Navigate("Slot0");
            Assert.Equal("ShopScenario", Scene);
            // The next room is the shop on node 2, so the map moved on past the scenario's node.
            Assert.Equal("Node_2_Shop", StaticGameData.currentNode.name);
        }

        [Fact]
        public void Shrine_TheUpgradingAnswerReplacesTheChosenOrbByItsNextLevel()
        {
            ToScenario(ShrineSeed);
            Assert.Equal("Shrine", ((MapDataScenario)StaticGameData.dataToLoad).scenarioName);
            int stones = Orbs("StoneOrb");

            Input("click Response6");
            Input("frames 2");
            // The upgrade screen offers one deck entry for each stone orb in the deck.
            Assert.Equal(stones, Object.FindObjectsOfType<PeglinUI.PostBattle.UpgradeOption>().Count(o => o.name == "DeckOrb(Clone)"));
            Input("click DeckOrb(Clone)");
            Input("frames 2");
            Input("click DeckUpgradeConfirm");
            Input("frames 1");

            Assert.Equal(stones - 1, Orbs("StoneOrb"));
            // Single fails unless there is exactly one level 2 stone, the one the picked stone
            // became.
            Assert.Equal(2, DeckManager.completeDeck.Single(o => o.name.StartsWith("StoneOrb-Lvl2")).GetComponent<Attack>().Level);
            Assert.Equal("The orb drinks in the light and grows stronger.", Commands.Find("SubtitleText").GetComponent<TMPro.TextMeshProUGUI>().text);
        }

        private static int Orbs(string name) => DeckManager.completeDeck.Count(o => o.name.Replace("(Clone)", "") == name);

    }
}
