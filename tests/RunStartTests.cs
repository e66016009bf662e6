/*
 * Drives the run configuration and the start of a run through scripted input, then checks the
 * scene, relics, deck, seed and difficulty level the game ends up with. OpenRunConfig boots the
 * game and clicks Play. StartRun must come after it, either directly or through OpenSeedEditor and
 * StartSeededRun. StartRun stops on the relic choice and returns the relic shown in the second
 * slot. The seed assertions assume the editor starts from all zeros and that its digits run from 0
 * to 8, each going up or down by one per click.
 */
using System.Linq;
using Host;
using Relics;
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
            // The first class shows as selected from the start.
            Assert.True(Commands.Find("PeglinHighlight").activeSelf);
            // Moving right and then left returns to the first class, so the checks below are on
            // that class after a round trip through the picker.
            Input("click ClassRight");
            Input("click ClassLeft");
            Input("frames 5");
            Assert.Equal(0, Content.CruciballManager.currentCruciballLevel);
            // GameObject.Find returns null for inactive objects as well as absent ones, so this
            // holds as long as the raise button is not active before any won run.
            Assert.Null(GameObject.Find("CruciballRaise"));
            // The offered relic is read before the choice is made, so the run can then be checked
            // for owning exactly what the second slot showed.
            Relic offered = StartRun();

            // Choice 2 is clicked to match RelicChoiceIcon2, which StartRun read.
            Input("click RelicChoice2");
            Input("frames 2");
            Input("click ConfirmRelicButton");
            Input("frames 300");

            Assert.Equal("ForestMap", SceneManager.GetActiveScene().name);
            Assert.True(Content.RelicManager.RelicEffectActive(offered.effect));
            Assert.Equal(Content.PeglinLoadout.StartingOrbs.Select(o => o.name), DeckManager.completeDeck.Select(o => o.name));
            // Ten digits, each from 0 to 8, the range the seed editor's digits take.
            Assert.Matches("^[0-8]{10}$", StaticGameData.currentSeed);
            // A RelicManager key in the run save file shows that the run was saved once the map
            // was reached.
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
            // After a skip, the owned relics equal the class's starting relics, in the same order.
            Assert.Equal(Content.PeglinLoadout.StartingRelics, Content.RelicManager.GetOrderedListOfOwnedRelics());
        }

        [Fact]
        public void Seed_SetInTheEditor_IsTheRunsSeedAndTheSameSeedOffersTheSameRelics()
        {
            WonRuns(1);
            string[] first = StartSeededRun();
            // The editor starts from zeros: digit 1 raised twice gives 2, and digit 3 lowered once
            // wraps from 0 to 8, so the seed is 2080000000.
            Assert.Equal("2080000000", StaticGameData.currentSeed);

            // Quit and start again: a second run on the same seed.
            string[] second = StartSeededRun();
            Assert.Equal("2080000000", StaticGameData.currentSeed);
            // The same seed offers the same three relics in the same slots, compared by name.
            Assert.Equal(first, second);
        }

        [Fact]
        public void Seed_PasteOfAnInvalidSeedChangesNothing_AValidOneSetsThePickers()
        {
            WonRuns(1);
            OpenSeedEditor();
            Input("click SeedUp1");
            // Five digits are not a full seed, so the paste leaves the digits as SeedUp1 left
            // them, which gives 1000000000.
            GUIUtility.systemCopyBuffer = "12345";
            Press("PasteSeed");
            Input("click SetSeedButton");
            Assert.Equal("1000000000", StaticGameData.currentSeed);

            Input("click SeedButton");
            // The paste takes the one-based form: each digit is lowered by one, so 9123456781
            // becomes 8012345670.
            GUIUtility.systemCopyBuffer = "9123456781";
            Press("PasteSeed");
            Input("click SetSeedButton");
            Assert.Equal("8012345670", StaticGameData.currentSeed);
        }

        [Fact]
        public void Difficulty_RaisedForAClassWithALevelCompleted_IsCarriedByTheRun()
        {
            // The first won run completes level 0, the second (on level 1, which the run configuration then opens on)
            // level 1: the configuration opens on level 2, the highest; raising it wraps to 1.
            WonRuns(2);
            OpenRunConfig();
            Assert.Equal(2, Content.CruciballManager.currentCruciballLevel);
            Input("click CruciballRaise");
            Assert.Equal(1, Content.CruciballManager.currentCruciballLevel);
            Input("click CruciballRaise");
            Assert.Equal(2, Content.CruciballManager.currentCruciballLevel);
            StartRun();

            // The run keeps the level chosen on the wheel before it started.
            Assert.Equal(2, Content.CruciballManager.currentCruciballLevel);
            // From level 1 on, the deck starts with one more stone.
            Assert.Equal(Content.PeglinLoadout.StartingOrbs.Count + 1, DeckManager.completeDeck.Count);
        }

        /// <summary>A player who has won runs with the class, which opens the difficulty wheel and the custom loadout; then the program quit.</summary>
        private void WonRuns(int runs)
        {
            BootToTheMenu();
            for (int run = 0; run < runs; run++)
            {
                WinARunToTheMenu();
            }
        }

        private void OpenRunConfig()
        {
            Start.Boot();
            Input("frames 120");
            Input("click PlayButton");
            Input("frames 200");
        }

        /// <summary>
        /// Starts the run from the open configuration, checks that the relic choice scene loaded
        /// and returns the relic offered in the second slot.
        /// </summary>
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
            // Names of the three offered relics in slot order, so two runs can be compared.
            return Enumerable.Range(1, 3).Select(i => Commands.Find("RelicChoiceIcon" + i).GetComponent<RelicIcon>().relic.name).ToArray();
        }

        /// <summary>
        /// Presses and releases an input action one frame apart, for actions bound to a key press
        /// rather than a click, such as the seed paste.
        /// </summary>
        private void Press(string action)
        {
            Input("press " + action);
            Input("frames 1");
            Input("release " + action);
            Input("frames 1");
        }
    }
}
