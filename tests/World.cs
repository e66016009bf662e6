using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using Host;
using UnityEngine;
using Object = UnityEngine.Object;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>A fresh engine for each test, its data in a new temporary folder, driven by the start's input lines.</summary>
    public abstract class World : IDisposable
    {
        private readonly string _dataPath = Path.Combine(Path.GetTempPath(), "program-tests-" + Guid.NewGuid().ToString("N"));
        private readonly Commands _commands = new Commands(TextWriter.Null);

        /// <summary>The game's static fields as a new process has them, before any test ran.</summary>
        private static readonly List<(FieldInfo field, object value)> FreshStatics = typeof(MainMenuInit).Assembly.GetTypes()
            .Where(t => !t.ContainsGenericParameters)
            .SelectMany(t => t.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
            .Where(f => !f.IsLiteral && !f.IsInitOnly)
            .Select(f => (f, Copy(f.GetValue(null))))
            .ToList();

        protected World()
        {
            Environment.SetEnvironmentVariable("PROGRAM_DATA_PATH", _dataPath);
            PlayerPrefs.Reload();
            PlayerLoop.Reset();
            // The game keeps its run, its caches and its singletons in static fields: each test starts as a new
            // process would.
            foreach ((FieldInfo field, object value) in FreshStatics)
            {
                field.SetValue(null, Copy(value));
            }
        }

        /// <summary>A collection is copied, so that what a test adds to it is not kept for the next.</summary>
        private static object Copy(object value)
        {
            switch (value)
            {
                case Array array:
                    return array.Clone();
                case ICollection _ when !(value is Delegate):
                    return Activator.CreateInstance(value.GetType(), value);
                default:
                    return value;
            }
        }

        protected void Input(string line)
        {
            _commands.Execute(line);
        }

        /// <summary>The seed that the battles' tests play, as the seed editor would set it.</summary>
        protected const string Seed = "1111111111";

        /// <summary>The start, to its main menu.</summary>
        protected void BootToTheMenu()
        {
            Start.Boot();
            Input("frames 120");
        }

        /// <summary>From the main menu, the run configuration confirmed with the seed (as the seed editor sets it; none: a random one), to the first relic's choice.</summary>
        protected void ToRelicChoice(string seed = null)
        {
            Input("click PlayButton");
            Input("frames 200");
            if (seed != null)
            {
                StaticGameData.currentSeed = seed;
            }
            Input("click StartRunButton");
            Input("frames 120");
        }

        /// <summary>The relic chosen (or skipped), to the first battle, its tutorial read.</summary>
        protected void ChooseAndGoToBattle(string relic)
        {
            if (relic == null)
            {
                Input("click SkipRelicButton");
            }
            else
            {
                int choice = Enumerable.Range(1, 3).First(i => Commands.Find("RelicChoiceIcon" + i).GetComponent<RelicIcon>().relic.name == relic);
                Input("click RelicChoice" + choice);
                Input("click ConfirmRelicButton");
            }
            Input("frames 900");
            Assert.Equal("Battle", Scene);
            CloseTutorial();
        }

        /// <summary>A new run from the main menu to its first battle.</summary>
        protected void ToFirstBattle(string relic = null, string seed = Seed)
        {
            ToRelicChoice(seed);
            ChooseAndGoToBattle(relic);
        }

        /// <summary>The first stone drawn opens the aiming tutorial, which pauses the battle until it is read.</summary>
        protected void CloseTutorial()
        {
            Input("click TutorialNext");
            Input("click TutorialFinish");
            Input("frames 30");
        }

        /// <summary>Presses the action (or key) for the frames given, releases it, and runs two frames.</summary>
        protected void Press(string action, int frames = 2)
        {
            Input("press " + action);
            Input("frames " + frames);
            Input("release " + action);
            Input("frames 2");
        }

        /// <summary>A new run from the start (of the seed, as the seed editor sets it), its first relic skipped, on its first map (the run is saved).</summary>
        protected void StartRunToTheMap(string seed = null)
        {
            BootToTheMenu();
            ToRelicChoice(seed);
            Input("click SkipRelicButton");
            Input("frames 300");
            Assert.Equal("ForestMap", Scene);
        }

        /// <summary>
        /// Shots of the deck (stones and a spark) into the whole board, each shot at every enemy, until none is left;
        /// a tutorial that opens is read.
        /// </summary>
        protected void WinTheBattle()
        {
            for (int shot = 0; shot < 8 && Object.FindObjectsOfType<Battle.Enemies.Enemy>().Length > 0; shot++)
            {
                Input("click TutorialNext");
                Input("click TutorialFinish");
                Input("frames 30");
                Press("Confirm");
                foreach (string orb in new[] { "StoneOrb(Clone)(Clone)", "SparkOrb(Clone)(Clone)" })
                {
                    for (int peg = 0; peg < 20; peg++)
                    {
                        Input("hit " + orb + " Peg" + peg / 5 + peg % 5);
                    }
                    Input("enter " + orb + " Bottom");
                }
                Input("frames 60");
                foreach (Battle.Enemies.Enemy enemy in Object.FindObjectsOfType<Battle.Enemies.Enemy>())
                {
                    Input("enter StoneShot(Clone) " + enemy.name);
                    Input("enter StoneCritShot(Clone) " + enemy.name);
                }
                Input("frames 300");
            }
            Assert.Empty(Object.FindObjectsOfType<Battle.Enemies.Enemy>());
        }

        /// <summary>A seed whose map draws the stranger for its first scenario.</summary>
        protected const string StrangerSeed = "2222222222";

        /// <summary>A seed whose map draws the shrine for its first scenario.</summary>
        protected const string ShrineSeed = "1234567812";

        private static readonly FieldInfo LastPlayedField = typeof(AudioSource).GetField("_lastPlayed", BindingFlags.Instance | BindingFlags.NonPublic);

        /// <summary>The clip that the audio source (or the named object's) was last asked to play, as `show` prints it.</summary>
        protected static string LastPlayed(AudioSource source) => ((AudioClip)LastPlayedField.GetValue(source))?.name;

        protected static string LastPlayed(string name) => LastPlayed(Commands.Find(name).GetComponent<AudioSource>());

        protected static string Scene => UnityEngine.SceneManagement.SceneManager.GetActiveScene().name;

        /// <summary>A new run of the seed (as the seed editor sets it): its first battle won, the shot into the scenario's slot.</summary>
        protected void ToScenario(string seed)
        {
            BootToTheMenu();
            ToFirstBattle(seed: seed);
            WinTheBattle();
            Input("click SkipButton");
            Input("frames 300");
            Navigate("Slot4");
            Assert.Equal("TextScenario", Scene);
        }

        protected void Navigate(string slot)
        {
            Press("Confirm");
            Input("enter NavigationOrb(Clone) " + slot);
            Input("frames 900");
        }

        /// <summary>Turns where the drawn orb (a stone or the spark) falls into the bottom without a peg: the enemies win (or, with a health given, bring the player's down to it or below).</summary>
        protected void LoseTheBattle(float health = 0f)
        {
            for (int turn = 0; turn < 80 && Content.PlayerHealth.Value > health; turn++)
            {
                Input("press Confirm");
                Input("frames 2");
                Input("release Confirm");
                Input("frames 2");
                Input("enter StoneOrb(Clone)(Clone) Bottom");
                Input("enter SparkOrb(Clone)(Clone) Bottom");
                Input("frames 400");
                CloseTutorial();
            }
        }

        /// <summary>
        /// The README's whole run from the main menu (on the battles' seed), the three maps won to the final run summary (each map: two
        /// battles, the chest left shut, the elite and the boss), each battle shot at until it is won.
        /// </summary>
        protected void WinARun()
        {
            WinTheActs(3);
            Input("click WinContinueButton");
            Input("frames 1200");
            Assert.Equal("RunSummary", Scene);
        }

        /// <summary>A new run of the seed from the main menu, its relic skipped, its first maps won: on the last one's win scene.</summary>
        protected void WinTheActs(int acts)
        {
            ToRelicChoice(Seed);
            Input("click SkipRelicButton");
            Input("frames 900");
            CloseTutorial();
            for (int act = 0; act < acts; act++)
            {
                if (act > 0)
                {
                    Input("click WinContinueButton");
                    Input("frames 900");
                }
                WinTheAct();
            }
        }

        /// <summary>A won run, its summary closed, back on the main menu.</summary>
        protected void WinARunToTheMenu()
        {
            WinARun();
            Play(new[] { "click RunSummaryNextButton", "click RunSummaryContinueButton", "frames 300" });
            Assert.Equal("MainMenu", Scene);
        }

        /// <summary>A run won with the class, then its run configuration's custom loadout, which the win opens.</summary>
        protected void OpenTheLoadoutAfterAWonRun()
        {
            BootToTheMenu();
            WinARunToTheMenu();
            Play(new[] { "click PlayButton", "frames 200", "click CruciballToggle", "click CustomLoadoutButton", "frames 60" });
        }

        /// <summary>From the act's first battle, its map won to the act's win scene.</summary>
        private void WinTheAct()
        {
            WinTheBattleAndItsRewards();
            Navigate("Slot0");
            WinTheBattleAndItsRewards();
            Navigate("Slot0");
            Press("UICancel", 2);
            Input("frames 298");
            Navigate("Slot0");
            WinTheBattleAndItsRewards();
            Navigate("Slot2");
            WinTheBattleAndItsRewards();
            Input("frames 900");
        }

        /// <summary>Turns until no enemy is left; the reward a heal (the three maps are long without one), a relic reward taken.</summary>
        protected void WinTheBattleAndItsRewards()
        {
            ShootUntilWon();
            if (GameObject.Find("SkipButton") != null)
            {
                Play(new[] { "click HealButton", "frames 10", "click SkipButton", "frames 300" });
            }
            if (GameObject.Find("RewardRelic1") != null)
            {
                Play(new[] { "click RewardRelic1", "frames 10", "click RelicConfirm", "frames 300" });
            }
        }

        /// <summary>Turns that hit every peg and whose shots reach every enemy, until no enemy is left.</summary>
        protected void ShootUntilWon()
        {
            for (int turn = 0; turn < 20 && Object.FindObjectsOfType<Battle.Enemies.Enemy>().Length > 0; turn++)
            {
                Play(Turn());
            }
            Input("frames 60");
        }

        /// <summary>A turn: the drawn orb fired onto the pegs and into the bottom, its shots reaching every enemy.</summary>
        private static IEnumerable<string> Turn()
        {
            var lines = new List<string> { "press Confirm", "frames 2", "release Confirm", "frames 2" };
            foreach (string orb in new[] { "StoneOrb(Clone)(Clone)", "SparkOrb(Clone)(Clone)" })
            {
                lines.AddRange(Enumerable.Range(0, 20).Select(peg => "hit " + orb + " Peg" + peg / 5 + peg % 5));
                lines.Add("enter " + orb + " Bottom");
            }
            lines.Add("frames 60");
            foreach (string shot in new[] { "StoneShot(Clone)", "StoneCritShot(Clone)" })
            {
                foreach (string enemy in new[] { "Slime(Clone)", "Bat(Clone)" })
                {
                    lines.AddRange(Enumerable.Range(1, 3).Select(i => "enter " + shot + " " + enemy + "#" + i));
                }
            }
            lines.AddRange(new[] { "frames 300", "click TutorialNext", "click TutorialFinish", "frames 30" });
            return lines;
        }

        protected void Play(IEnumerable<string> lines)
        {
            foreach (string line in lines)
            {
                Input(line);
            }
        }

        protected void Pause()
        {
            Input("press Pause");
            Input("frames 2");
            Input("release Pause");
            Input("frames 1");
        }

        /// <summary>The program as the user starts it, on this test's data, with the platform setting or without.</summary>
        protected static string RunTheProgram(string platform, params string[] lines)
        {
            var start = new ProcessStartInfo("dotnet", "\"" + typeof(Start).Assembly.Location + "\"")
            {
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                UseShellExecute = false
            };
            start.Environment.Remove(Platform.Variable);
            if (platform != null)
            {
                start.Environment[Platform.Variable] = platform;
            }
            using (Process program = Process.Start(start))
            {
                foreach (string line in lines)
                {
                    program.StandardInput.WriteLine(line);
                }
                program.StandardInput.Close();
                string output = program.StandardOutput.ReadToEnd();
                program.WaitForExit();
                return output;
            }
        }

        public void Dispose()
        {
            PlayerLoop.Reset();
            if (Directory.Exists(_dataPath))
            {
                Directory.Delete(_dataPath, true);
            }
        }
    }
}
