using System;
using System.Linq;
using Host;
using Peglin.ClassSystem;
using Relics;
using Saving;
using ToolBox.Serialization;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Tests
{
    public class RunStartTests : World
    {
        [Fact]
        public void NewRun_PickARelic_GoesToTheMapWithTheRelicTheClassDeckAndASavedRun()
        {
            OpenRunConfig();
            Input("click ClassRight");
            Input("click ClassLeft");
            Input("frames 5");
            Assert.Equal(0, Content.CruciballManager.currentCruciballLevel);
            Assert.Null(GameObject.Find("CruciballRaise"));
            Relic offered = StartRun();

            Input("click RelicChoice2");
            Input("frames 2");
            Input("click ConfirmRelicButton");
            Input("frames 300");

            Assert.Equal("ForestMap", SceneManager.GetActiveScene().name);
            Assert.True(Content.RelicManager.RelicEffectActive(offered.effect));
            Assert.Equal(Content.PeglinLoadout.StartingOrbs.Select(o => o.name), DeckManager.completeDeck.Select(o => o.name));
            Assert.Matches("^[0-8]{10}$", StaticGameData.currentSeed);
            Assert.True(DataSerializer.HasKey("RelicManager", DataSerializer.SaveType.RUN));
        }

        [Fact]
        public void SkipTheRelic_GoesToTheMapWithOnlyTheStartingRelic()
        {
            OpenRunConfig();
            StartRun();

            Input("click SkipRelicButton");
            Input("frames 300");

            Assert.Equal("ForestMap", SceneManager.GetActiveScene().name);
            Assert.Equal(Content.PeglinLoadout.StartingRelics, Content.RelicManager.GetOrderedListOfOwnedRelics());
        }

        [Fact]
        public void Seed_SetInTheEditor_IsTheRunsSeedAndTheSameSeedOffersTheSameRelics()
        {
            WithCompletedCruciballLevel(0, () =>
            {
                string[] first = StartSeededRun();
                Assert.Equal("2080000000", StaticGameData.currentSeed);

                // Quit and start again: a second run on the same seed.
                string[] second = StartSeededRun();
                Assert.Equal("2080000000", StaticGameData.currentSeed);
                Assert.Equal(first, second);
            });
        }

        [Fact]
        public void Seed_PasteOfAnInvalidSeedChangesNothing_AValidOneSetsThePickers()
        {
            WithCompletedCruciballLevel(0, () =>
            {
                OpenSeedEditor();
                Input("click SeedUp1");
                GUIUtility.systemCopyBuffer = "12345";
                Press("PasteSeed");
                Input("click SetSeedButton");
                Assert.Equal("1000000000", StaticGameData.currentSeed);

                Input("click SeedButton");
                GUIUtility.systemCopyBuffer = "9123456781";
                Press("PasteSeed");
                Input("click SetSeedButton");
                Assert.Equal("8012345670", StaticGameData.currentSeed);
            });
        }

        [Fact]
        public void Difficulty_RaisedForAClassWithALevelCompleted_IsCarriedByTheRun()
        {
            WithCompletedCruciballLevel(1, () =>
            {
                OpenRunConfig();
                Assert.Equal(1, Content.CruciballManager.currentCruciballLevel);
                Input("click CruciballRaise");
                Assert.Equal(2, Content.CruciballManager.currentCruciballLevel);
                Input("click CruciballRaise");
                Assert.Equal(1, Content.CruciballManager.currentCruciballLevel);
                Input("click CruciballRaise");
                StartRun();

                Assert.Equal(2, Content.CruciballManager.currentCruciballLevel);
                // From level 1 on, the deck starts with one more stone.
                Assert.Equal(Content.PeglinLoadout.StartingOrbs.Count + 1, DeckManager.completeDeck.Count);
            });
        }

        private int _completedLevel = -1;

        private void OpenRunConfig()
        {
            Start.Boot();
            Input("frames 120");
            if (_completedLevel >= 0)
            {
                PersistentPlayerData.Instance.CruciballLevels[Class.Peglin] = _completedLevel;
            }
            Input("click PlayButton");
            Input("frames 200");
        }

        private Relic StartRun()
        {
            Input("click StartRunButton");
            Input("frames 120");
            Assert.Equal("PostMainMenu", SceneManager.GetActiveScene().name);
            return Commands.Find("RelicChoiceIcon2").GetComponent<RelicIcon>().relic;
        }

        private void OpenSeedEditor()
        {
            OpenRunConfig();
            Input("click CruciballToggle");
            Input("click CustomLoadoutButton");
            Input("frames 60");
            Input("click SeedButton");
            Input("frames 2");
        }

        private string[] StartSeededRun()
        {
            OpenSeedEditor();
            Input("click SeedUp1");
            Input("click SeedUp1");
            Input("click SeedDown3");
            Input("click SetSeedButton");
            Input("click LoadoutConfirm");
            Input("frames 60");
            StartRun();
            return Enumerable.Range(1, 3).Select(i => Commands.Find("RelicChoiceIcon" + i).GetComponent<RelicIcon>().relic.name).ToArray();
        }

        private void Press(string action)
        {
            Input("press " + action);
            Input("frames 1");
            Input("release " + action);
            Input("frames 1");
        }

        /// <summary>
        /// Runs the test as a player who has won a run (at that cruciball level) with the class, which is what opens
        /// the difficulty wheel and the custom loadout. The player's permanent data outlives the test: it is put back.
        /// </summary>
        private void WithCompletedCruciballLevel(int level, Action test)
        {
            _completedLevel = level;
            try
            {
                test();
            }
            finally
            {
                PersistentPlayerData data = PersistentPlayerData.Instance;
                data.CruciballLevels[Class.Peglin] = -1;
                data.SetLastSelectedCruciball(Class.Peglin, 1);
                data.CruciballActive = false;
            }
        }
    }
}
