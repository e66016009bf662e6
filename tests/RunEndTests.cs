using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using Battle.Enemies;
using Host;
using I2.Loc;
using Peglin.Achievements;
using PeglinUI.LoadoutManager;
using PeglinUI.RunSummary;
using Relics;
using Saving;
using Stats;
using TMPro;
using ToolBox.Serialization;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Tests
{
    /// <summary>The run's end, played from the start: a run lost, its summary, unlocks and achievements, a run saved and continued.</summary>
    public class RunEndTests : World
    {
        private static BattleController Battle => Object.FindObjectOfType<BattleController>();

        /// <summary>
        /// Turns until the spark (1 damage a peg, on every enemy) is drawn: it hits one regular peg, so each enemy
        /// takes exactly 1 damage; a stone drops into the bottom without a peg and its shot reaches the slime.
        /// </summary>
        private void ShootTheSparkOnOnePeg()
        {
            for (int turn = 0; turn < 8; turn++)
            {
                WaitForTheShot();
                Input("press Confirm");
                Input("frames 2");
                Input("release Confirm");
                Input("frames 2");
                string ball = Battle.activePachinkoBall.name;
                bool spark = ball.StartsWith("SparkOrb");
                if (spark)
                {
                    Peg peg = Object.FindObjectsOfType<Peg>().First(p => p.gameObject.scene.name == "Battle" && p.pegType == Peg.PegType.REGULAR);
                    Input("hit " + ball + " " + peg.name);
                }
                Input("enter " + ball + " Bottom");
                Input("frames 60");
                Input("enter StoneShot(Clone) Slime(Clone)");
                Input("frames 300");
                if (spark)
                {
                    return;
                }
            }
        }

        /// <summary>Frames until the next orb is armed (the enemies' turn and the deck's shuffle over, the tutorial read).</summary>
        private void WaitForTheShot()
        {
            for (int i = 0; i < 100 && BattleController.CurrentBattleState != BattleController.BattleState.AWAITING_SHOT; i++)
            {
                Input("frames 10");
            }
            CloseTutorial();
            Input("frames 30");
        }

        private static string Text(string name) => GameObject.Find(name).GetComponent<TextMeshProUGUI>().text;

        [Fact]
        public void RunLost_TheSummaryShowsTheRun_ItIsCountedAndItsSaveIsGone_ContinueLeadsToTheMainMenu()
        {
            BootToTheMenu();
            ToFirstBattle(seed: null);
            LoseTheBattle();
            Assert.Equal("0/100", Text("PlayerHealthText"));
            Input("click GameOverContinue");
            Input("frames 200");

            Assert.Equal("RunSummary", SceneManager.GetActiveScene().name);
            Assert.EndsWith(LocalizationManager.GetTranslation("Menu/RunSummary/loss_label"), Text("HeaderText"));
            Assert.Equal(4, Icons("FinalOrbs").Count);
            Assert.Single(Icons("FinalRelics"));
            Assert.Equal("0 / 100", GameObject.Find("StatLines").transform.GetChild(1).GetComponent<StatsLine>().statsValueText.text);
            // The run history and the permanent stats count it, in their files; the run's save is gone.
            DataSerializer.LoadFile(DataSerializer.SaveType.STATS);
            var history = (RunStats.RunStatsHistory)(object)DataSerializer.Load<SaveObjectData>(RunStats.RunStatsHistory.KEY, DataSerializer.SaveType.STATS);
            Assert.Single(history.runsHistory);
            DataSerializer.LoadFile(DataSerializer.SaveType.BASE);
            var permanent = (PermanentStats.PermanentStatsSaveData)DataSerializer.Load<SaveObjectData>(PermanentStats.PermanentStatsSaveData.KEY, DataSerializer.SaveType.BASE);
            Assert.Equal(1, permanent.totalRuns);
            DataSerializer.LoadFile(DataSerializer.SaveType.RUN);
            Assert.False(DataSerializer.HasKey("MapController", DataSerializer.SaveType.RUN));
            Input("click RunSummaryNextButton");
            Input("click RunSummaryContinueButton");
            Input("frames 200");
            Assert.Equal("MainMenu", SceneManager.GetActiveScene().name);
            Assert.False(Commands.Find("ContinueButton").activeSelf);
        }

        [Fact]
        public void Unlocks_OfTheLostRun_AreShownInItsSummaryAndKeptInThePersistentSave()
        {
            BootToTheMenu();
            ToFirstBattle(seed: null);
            LoseTheBattle();
            Input("click GameOverContinue");
            Input("frames 200");

            // The first run's orbs and its relic (the class's) are all new.
            Assert.Equal(new[] { "StoneOrb", "SparkOrb" }, Icons("UnlockedOrbs").Select(i => i.GetComponent<LoadoutIcon>().image.sprite.name));
            Assert.Single(Icons("UnlockedRelics"));
            DataSerializer.LoadFile(DataSerializer.SaveType.BASE);
            var saved = (PersistentSaveData)DataSerializer.Load<SaveObjectData>(PersistentPlayerData.SAVE_KEY, DataSerializer.SaveType.BASE);
            Assert.Contains("spark", saved.UnlockedOrbs);
            Assert.Contains("stone", saved.UnlockedOrbs);
            Assert.Contains((int)Content.PeglinLoadout.StartingRelics[0].effect, saved.UnlockedRelics);
            Assert.Empty(saved.QueuedOrbUnlocks);
            Assert.Empty(saved.QueuedRelicUnlocks);
        }

        private static List<GameObject> Icons(string carousel) => GameObject.Find(carousel).GetComponent<ImageCarousel>().Elements;

        [Fact]
        public void Achievement_UnlockedInPlay_ReachesThePlatformShowsItsPopupAndIsSaved()
        {
            BootToTheMenu();
            ToFirstBattle(seed: null);
            ShootTheSparkOnOnePeg();

            Achievement achievement = AchievementData.Achievements[AchievementData.AchievementId.DEAL_EXACTLY_ONE_DAMAGE];
            Assert.True(achievement.Unlocked);
            bool onPlatform = false;
            uint time = 0;
            Galaxy.Api.GalaxyInstance.Stats().GetAchievement("DEAL_EXACTLY_ONE_DAMAGE", ref onPlatform, ref time);
            Assert.True(onPlatform);
            Assert.Equal(achievement.Name, Text("AchievementTitle"));
            DataSerializer.LoadFile(DataSerializer.SaveType.BASE);
            var saved = (PersistentSaveData)DataSerializer.Load<SaveObjectData>(PersistentPlayerData.SAVE_KEY, DataSerializer.SaveType.BASE);
            Assert.True(saved.AchievementData[(int)AchievementData.AchievementId.DEAL_EXACTLY_ONE_DAMAGE]);
        }

        [Fact]
        public void Achievement_InARunWithACustomSeed_IsNotUnlocked()
        {
            // A player who has won a run with the class: the loadout screen with its seed editor is open to him.
            OpenTheLoadoutAfterAWonRun();
            Input("click SeedButton");
            Input("frames 2");
            Input("click SeedUp1");
            Input("click SetSeedButton");
            Input("click LoadoutConfirm");
            Input("frames 60");
            Input("click StartRunButton");
            Input("frames 120");
            Input("click SkipRelicButton");
            Input("frames 900");
            ShootTheSparkOnOnePeg();

            Assert.False(AchievementManager.AchievementsOn);
            Assert.Equal(19, Object.FindObjectsOfType<Enemy>().First(e => e.name == "Slime(Clone)").CurrentHealth);
            Assert.False(AchievementData.Achievements[AchievementData.AchievementId.DEAL_EXACTLY_ONE_DAMAGE].Unlocked);
            // No popup for it (the popup may show an enemy's card, unlocked by the kills of the won run and this one).
            Assert.NotEqual(AchievementData.Achievements[AchievementData.AchievementId.DEAL_EXACTLY_ONE_DAMAGE].Name, Text("AchievementTitle"));
        }

        [Fact]
        public void Run_SavedAndTheProgramQuit_IsContinuedOnTheNextStart()
        {
            // The program as the user starts it, on this test's data: a run whose first battle is won after the bat's
            // shot, its navigation shot back to the map (which saves the run), then quit.
            var lines = new List<string> { "frames 120", "click PlayButton", "frames 200", "click StartRunButton", "frames 120",
                "click SkipRelicButton", "frames 900", "click TutorialNext", "click TutorialFinish", "frames 30" };
            lines.AddRange(Turn(new string[0]));
            string[] board = Enumerable.Range(0, 4).SelectMany(row => Enumerable.Range(0, 5).Select(column => "Peg" + row + column)).ToArray();
            lines.AddRange(Turn(board));
            lines.AddRange(Turn(board));
            lines.AddRange(Turn(board));
            lines.AddRange(new[] { "show GoldText", "show PlayerHealthText", "click SkipButton", "frames 300", "press Confirm", "frames 2",
                "release Confirm", "frames 2", "enter NavigationOrb(Clone) Slot4", "frames 300", "quit" });
            string first = RunTheProgram(null, lines.ToArray());
            Assert.NotEqual("100/100", Field(first, "m_text", 1));

            Start.Boot();
            Input("frames 120");
            Assert.True(Commands.Find("ContinueButton").activeSelf);
            Input("click ContinueButton");
            Input("frames 300");

            Assert.Equal("ForestMap", SceneManager.GetActiveScene().name);
            Assert.Equal(Content.PeglinLoadout.StartingRelics, Content.RelicManager.GetOrderedListOfOwnedRelics());
            Assert.Equal(Content.StartingDeck.Balls.Select(o => o.name), DeckManager.completeDeck.Select(o => o.name));
            for (int i = 0; i < 20 && SceneManager.GetActiveScene().name == "ForestMap"; i++)
            {
                Input("frames 100");
            }
            Assert.Equal("TextScenario", SceneManager.GetActiveScene().name);
            Assert.Equal("Node_1_Scenario", StaticGameData.currentNode.name);
            Assert.Equal(Field(first, "m_text", 0), Text("GoldText"));
            Assert.Equal(Field(first, "m_text", 1), Text("HealthText"));
        }

        /// <summary>
        /// A turn as fixed lines, whichever orb is drawn: it is fired, hits the pegs and falls into the bottom, and a
        /// stone's shot reaches each enemy still there. A turn without a peg waits out the attack that hits nothing.
        /// </summary>
        private static IEnumerable<string> Turn(string[] pegs)
        {
            yield return "press Confirm";
            yield return "frames 2";
            yield return "release Confirm";
            yield return "frames 2";
            foreach (string ball in new[] { "StoneOrb(Clone)(Clone)", "SparkOrb(Clone)(Clone)" })
            {
                foreach (string peg in pegs)
                {
                    yield return "hit " + ball + " " + peg;
                }
                yield return "enter " + ball + " Bottom";
            }
            yield return "frames 60";
            foreach (string shot in new[] { "StoneShot(Clone)", "StoneCritShot(Clone)" })
            {
                foreach (string enemy in new[] { "Slime(Clone)#1", "Slime(Clone)#2", "Bat(Clone)#1", "Bat(Clone)#2" })
                {
                    yield return "enter " + shot + " " + enemy;
                }
            }
            yield return pegs.Length > 0 ? "frames 600" : "frames 900";
            yield return "click TutorialNext";
            yield return "click TutorialFinish";
            yield return "frames 30";
        }

        [Fact]
        public void Enemies_OfAnEndedRun_AreCountedInThePermanentStats_AndKeptForTheNextStart()
        {
            // The program as the user starts it: a run abandoned in its first battle (a loss), a new run to its map
            // (which saves the permanent stats), then quit.
            string[] toTheMap = { "frames 120", "click PlayButton", "frames 200", "click StartRunButton", "frames 120", "click SkipRelicButton" };
            RunTheProgram(null, toTheMap.Concat(new[] { "frames 900", "click TutorialNext", "click TutorialFinish", "frames 30",
                "press Pause", "frames 2", "release Pause", "frames 1", "click AbandonRunButton", "frames 200" })
                .Concat(toTheMap).Concat(new[] { "frames 200", "quit" }).ToArray());

            BootToTheMenu();
            var history = (RunStats.RunStatsHistory)(object)DataSerializer.Load<SaveObjectData>(RunStats.RunStatsHistory.KEY, DataSerializer.SaveType.STATS);
            RunStats.RunStatsSaveData run = history.runsHistory.Single();
            var enemies = PersistentPlayerData.Instance.PermanentStats.historicEnemyPlayData;
            Assert.NotEmpty(enemies);
            Assert.Equal(run.enemyNames.OrderBy(n => n), enemies.Keys.OrderBy(n => n));
            for (int i = 0; i < run.enemyNames.Length; i++)
            {
                Assert.Equal(run.enemyStats[i].amountFought, enemies[run.enemyNames[i]].amountFought);
            }
        }

        [Fact]
        public void Win_OfTheLastMapsBoss_GoesThroughTheWinSceneToTheSummaryOfAWonRun()
        {
            // The forest and the castle won, then the mines' map to its boss, won.
            BootToTheMenu();
            WinTheActs(3);

            Assert.Equal("FinalWinScene", SceneManager.GetActiveScene().name);
            Assert.False(DataSerializer.HasKey("MapController", DataSerializer.SaveType.RUN));
            Assert.Contains(RelicEffect.CRIT_PIT, PersistentPlayerData.Instance.UnlockedRelics);
            Input("click WinContinueButton");
            Input("frames 200");
            Assert.Equal("RunSummary", SceneManager.GetActiveScene().name);
            Assert.EndsWith(LocalizationManager.GetTranslation("Menu/RunSummary/win_label"), Text("HeaderText"));
            Assert.True(GameObject.Find("WinScreen").activeSelf);
            Assert.Equal(1, PersistentPlayerData.Instance.PermanentStats.totalWins);
        }

        /// <summary>The value of the field in a show line of the output (the nth such line), without quotes.</summary>
        private static string Field(string output, string field, int nth = 0)
        {
            string line = output.Split('\n').Where(l => l.TrimStart().StartsWith(field + " = ")).ElementAt(nth);
            return line.Substring(line.IndexOf(" = ") + 3).Trim().Trim('"');
        }
    }
}
