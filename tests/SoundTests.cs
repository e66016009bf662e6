/*
 * Plays the game through input lines and checks, by clip name, what chosen audio sources were last
 * asked to play. The private helpers chain those lines: NewRun reaches the first battle on a fixed
 * seed, Shoot plays one turn, Win plays five turns and skips the rewards, and Nav fires the
 * navigation orb into a map slot. Which scene each step lands in depends on that seed and on the
 * frame counts.
 */
using Host;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The game's sounds, played from the start: what each audio source was last asked to play is read back from the
    /// engine stand-in, as `show` prints it.
    /// </summary>
    public class SoundTests : World
    {
        /// <summary>
        /// Every peg as a row and a column digit, four rows of five; Shoot hits each of them with
        /// both orbs.
        /// </summary>
        private const string Pegs = "00 01 02 03 04 10 11 12 13 14 20 21 22 23 24 30 31 32 33 34";

        private static BGMController Music => BGMController.instance;

        private void Lines(params string[] lines)
        {
            foreach (string line in lines)
            {
                Input(line);
            }
        }

        /// <summary>A new run to its first battle, with a seed (as the seed editor sets it) that draws a stone first.</summary>
        private void NewRun()
        {
            Start.Boot();
            Lines("frames 120", "click PlayButton", "frames 200");
            // The seed is set after the run configuration has opened and before StartRunButton
            // confirms it.
            StaticGameData.currentSeed = "1111111111";
            Lines("click StartRunButton", "frames 120", "click SkipRelicButton", "frames 900", "click TutorialNext", "click TutorialFinish", "frames 30");
        }

        /// <summary>A turn as the README's `shoot` plays it: the orb hits the pegs, its shots reach the enemies.</summary>
        private void Shoot(string pegs)
        {
            // Confirm fires the drawn orb; each orb's hits are then sent peg by peg, and its entry
            // into Bottom ends its fall.
            Lines("press Confirm", "frames 2", "release Confirm", "frames 2");
            foreach (string orb in new[] { "StoneOrb", "SparkOrb" })
            {
                foreach (string peg in pegs.Split(' ', System.StringSplitOptions.RemoveEmptyEntries))
                {
                    Input("hit " + orb + "(Clone)(Clone) Peg" + peg);
                }
                Input("enter " + orb + "(Clone)(Clone) Bottom");
            }
            Input("frames 60");
            // Each shot type is sent into Slime and Bat instances #1 to #3, twelve enter lines in
            // all.
            foreach (string shot in new[] { "StoneShot", "StoneCritShot" })
            {
                foreach (string enemy in new[] { "Slime", "Bat" })
                {
                    for (int i = 1; i <= 3; i++)
                    {
                        Input("enter " + shot + "(Clone) " + enemy + "(Clone)#" + i);
                    }
                }
            }
            Lines("frames 300", "click TutorialNext", "click TutorialFinish", "frames 30");
        }

        private void Win()
        {
            // Five full-board turns, after which SkipButton leaves the win's rewards before the
            // next navigation.
            for (int i = 0; i < 5; i++)
            {
                Shoot(Pegs);
            }
            Lines("click SkipButton", "frames 300");
        }

        private void Nav(string slot)
        {
            // The fired NavigationOrb entering a slot picks that map node, and 900 frames let the
            // next scene load.
            Lines("press Confirm", "frames 2", "release Confirm", "frames 2", "enter NavigationOrb(Clone) " + slot, "frames 900");
        }

        [Fact]
        public void ButtonClick_PlaysTheUiClickSound()
        {
            Start.Boot();
            Input("frames 120");

            Input("click OptionsButton");

            Assert.Equal("ConfirmClick", LastPlayed("UIAudioManager"));
        }

        [Fact]
        public void Shop_TheSelectedItemPlaysTheHoverNote_ATooDearItemTheInvalidSound()
        {
            NewRun();
            Win();
            // On this seed, Slot4 and then Response1 pass the scenario after the first battle, and
            // Slot0 then reaches the shop.
            Nav("Slot4");
            Lines("click Response1", "frames 200");
            Nav("Slot0");
            Input("frames 200");
            Assert.Equal("ShopScenario", SceneManager.GetActiveScene().name);
            Assert.Equal("Hover", LastPlayed("PitchableAudioSource"));

            Lines("click ShopCanvas/OrbOffers/ShopItem(Clone)", "frames 10", "click OrbConfirm", "frames 120");
            Assert.Equal("ShopPurchase", LastPlayed("UIAudioManager"));
            // The orb purchase leaves under 50 gold, and the relic offer that follows is expected
            // to be refused.
            Assert.True(Currency.CurrencyManager.Instance.GoldAmount < 50);
            Lines("click ShopCanvas/RelicOffers/ShopItem(Clone)", "frames 10", "click RelicConfirm");

            Assert.Equal("InvalidSelection", LastPlayed("UIAudioManager"));
        }

        [Fact]
        public void Battle_APegHitPlaysThePegSound_HigherOnTheSecondHit_TheCoinsTheirSound()
        {
            NewRun();
            Lines("press Confirm", "frames 2", "release Confirm", "frames 2");

            Input("hit StoneOrb(Clone)(Clone) Peg00");
            // The peg source itself is kept so that its pitch can be compared across the two hits.
            AudioSource pegs = Commands.Find("PegAudioSource").GetComponent<AudioSource>();
            Assert.Equal("PegHit", LastPlayed(pegs));
            float pitch = pegs.pitch;
            // The coin sound plays on a separate source, PegSfxAudioSource, from the same hit.
            Assert.Equal("CoinCollected", LastPlayed("PegSfxAudioSource"));
            Input("hit StoneOrb(Clone)(Clone) Peg01");

            Assert.Equal("PegHit", LastPlayed(pegs));
            Assert.True(pegs.pitch > pitch);
        }

        [Fact]
        public void Music_TheMenuMapAndBattleThemes_TheDefeatJingle_TheMenuThemeAgainAfterTheRun()
        {
            Start.Boot();
            Input("frames 120");
            Assert.Equal("MainMenuTheme", LastPlayed(Music.mapAudioSource));

            Lines("click PlayButton", "frames 200", "click StartRunButton", "frames 120", "click SkipRelicButton", "frames 900", "click TutorialNext", "click TutorialFinish", "frames 30");
            Assert.Equal("ForestMapTheme", LastPlayed(Music.mapAudioSource));
            Assert.Equal("BattleTheme", LastPlayed(Music.battleAudioSource));
            // With no pegs given, both orbs fall straight to the bottom; turns repeat, at most 80,
            // until GameOver is active.
            for (int i = 0; i < 80 && !Commands.Find("GameOver").activeInHierarchy; i++)
            {
                Shoot("");
            }
            Assert.Equal("Defeat", LastPlayed(Music.oneTimeJingleAudioSource));

            Lines("click GameOverContinue", "frames 200", "click RunSummaryNextButton", "click RunSummaryContinueButton", "frames 200");
            Assert.Equal("MainMenu", SceneManager.GetActiveScene().name);
            Assert.Equal("MainMenuTheme", LastPlayed(Music.mapAudioSource));
        }

        [Fact]
        public void Treasure_OpeningTheChestPlaysItsSound()
        {
            NewRun();
            Win();
            // On this seed, Slot0 twice, with a battle won before each, reaches the Treasure
            // scene.
            Nav("Slot0");
            Win();
            Nav("Slot0");
            Assert.Equal("Treasure", SceneManager.GetActiveScene().name);

            Lines("press UISubmit", "frames 2", "release UISubmit", "frames 60");

            Assert.Equal("ChestOpen", LastPlayed("Chest"));
        }
    }
}
