/*
 * Drives the game's menus end to end through text commands (frames, click, press, release, enter),
 * then checks the results in Unity's settings, PlayerPrefs, the active scene, the save files and
 * the text on screen. Each test starts the program or a run through a helper and waits a fixed
 * number of frames for scenes to load. It then clicks objects that Commands.Find looks up by name.
 * The options, pause menu, Encirclepedia, loadout editor, stone tutorial and how-to-play panel are
 * covered. Text reads a named label's TMP_Text, and OpenOptions is the shared way into the options
 * panel.
 */
using System.Linq;
using Battle;
using Battle.Enemies;
using Host;
using I2.Loc;
using Loading;
using Peglin.Achievements;
using PeglinUI.Encirclepedia;
using Saving;
using Stats;
using TMPro;
using ToolBox.Serialization;
using Tutorial;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Tests
{
    public class MenusTests : World
    {
        private static string Text(string name)
        {
            // Reads the text the label's TMP_Text holds at that moment, so a value is compared
            // after any localisation or formatting the game has applied.
            return Commands.Find(name).GetComponent<TMP_Text>().text;
        }

        private void OpenOptions()
        {
            Start.Boot();
            Input("frames 120");
            Input("click OptionsButton");
            Input("frames 2");
        }

        [Fact]
        public void Options_AcceptAppliesAndSavesTheSettings_CancelRevertsThem()
        {
            OpenOptions();
            // Three changes whose results are asserted below: vsync one step left ends at 0,
            // screen mode one step right ends at Windowed, and speedup one step right ends at a
            // level of 2.
            Input("click VsyncLeft");
            Input("click ScreenModeRight");
            Input("click SpeedupAmountRight");
            // The volume slider is selected when the options open; the axis moves it.
            Input("press -UIHorizontal");
            // Holding the axis for two frames lowers the BGM volume to 0.95, which is asserted
            // both on the controller and in PlayerPrefs.
            Input("frames 2");
            Input("release -UIHorizontal");
            Input("click OptionsAccept");

            // Accept closes the panel and does two things, each checked by its own group of
            // asserts: it applies the values to Unity (QualitySettings, Screen, BGM volume) and it
            // writes them to PlayerPrefs.
            Assert.False(Commands.Find("Options").activeSelf);
            Assert.Equal(0, QualitySettings.vSyncCount);
            Assert.Equal(FullScreenMode.Windowed, Screen.fullScreenMode);
            Assert.Equal(0.95f, BGMController.instance.bgmVol, 3);
            Assert.Equal(0, PlayerPrefs.GetInt("VSync"));
            Assert.Equal((int)FullScreenMode.Windowed, PlayerPrefs.GetInt("ScreenMode"));
            Assert.Equal(2f, PlayerPrefs.GetFloat("SpeedupLevel"));
            Assert.Equal(0.95f, PlayerPrefs.GetFloat("BGMVol"), 3);

            Input("click OptionsButton");
            Input("frames 2");
            Input("click VsyncRight");
            // The arrow changes SettingsManager at once, before any Accept.
            Assert.True(SettingsManager.Instance.Vsync);
            Input("click OptionsCancel");
            // Cancel puts back the last accepted value in all three places: SettingsManager,
            // Unity's vSyncCount and PlayerPrefs.
            Assert.False(SettingsManager.Instance.Vsync);
            Assert.Equal(0, QualitySettings.vSyncCount);
            Assert.Equal(0, PlayerPrefs.GetInt("VSync"));
        }

        [Fact]
        public void Options_LanguageSelectChangesTheLanguageAtOnce()
        {
            OpenOptions();
            // One step right from the starting language reaches French, and the Vsync label
            // already reads in French, so the switch takes effect before Accept.
            Input("click LanguageRight");

            Assert.Equal("Français", LocalizationManager.CurrentLanguage);
            Assert.Equal("Activé", Text("VsyncText"));
            Input("click OptionsAccept");
            // After Accept, PlayerPrefs holds the language under I2 Localization's "I2 Language"
            // key.
            Assert.Equal("Français", PlayerPrefs.GetString("I2 Language", ""));
        }

        [Fact]
        public void Pause_StopsTimeUntilResumed_AndItsOptionsApplyOnResume()
        {
            StartRunToTheMap();
            // One press of Speedup sets the time scale to 1.5, and this level must survive the
            // pause below.
            Input("press Speedup");
            Input("frames 2");
            Input("release Speedup");
            Input("frames 1");
            Assert.Equal(1.5f, Time.timeScale);

            // Pausing sets the time scale to 0. Resuming must restore the sped-up 1.5, not 1.
            Pause();
            Assert.True(PauseMenu.Paused);
            Assert.Equal(0f, Time.timeScale);
            Assert.True(Commands.Find("PausePanel").activeInHierarchy);
            Input("click ResumeButton");
            Assert.False(PauseMenu.Paused);
            Assert.Equal(1.5f, Time.timeScale);

            Pause();
            // Options changed from the pause menu take effect when accepted: Accept also ends the
            // pause, and the new speedup of 2 applies at once.
            Input("click SpeedupAmountRight");
            Input("click OptionsAccept");
            Assert.False(PauseMenu.Paused);
            Assert.Equal(2f, Time.timeScale);
        }

        [Fact]
        public void Pause_QuitToMenuKeepsTheRun_AbandonDeletesIt()
        {
            StartRunToTheMap();
            Pause();
            Input("click QuitToMenuButton");
            // The run's map, kept across the run's scenes, ends with it: it does not go on to its next room.
            Input("frames 900");
            Assert.Equal("MainMenu", SceneManager.GetActiveScene().name);
            Assert.False(PauseMenu.Paused);
            // Quitting to the menu leaves the MapController key in the RUN save, so the run can be
            // continued.
            Assert.True(DataSerializer.HasKey("MapController", DataSerializer.SaveType.RUN));

            StartRunToTheMap();
            Pause();
            Input("click AbandonRunButton");
            Input("frames 120");
            Assert.Equal("MainMenu", SceneManager.GetActiveScene().name);
            // Abandoning removes that key instead, so no run is left to continue.
            Assert.False(DataSerializer.HasKey("MapController", DataSerializer.SaveType.RUN));
        }

        [Fact]
        public void Encirclepedia_ShowsRunsAndWinsByClass_TheAchievements_TheEnemiesMet_AndTheRunHistory()
        {
            Start.Boot();
            Input("frames 120");
            // The counts are taken before the run, so the asserts compare against them instead of
            // fixed numbers. Index 0 is the class whose name is read from ClassInfos[0] below.
            PermanentStats stats = PersistentPlayerData.Instance.PermanentStats;
            int runs = stats.totalRuns;
            int wins = stats.winsPerClass[0];
            // The enemies are met and killed in a run's first battle; the map saves them; the run, abandoned in the
            // next battle, is counted (a loss) and kept in the history.
            WinFirstBattle();
            Pause();
            Input("click AbandonRunButton");
            Input("frames 200");

            Input("click EncirclepediaButton");
            Input("frames 200");
            // Total runs goes up by one for the abandoned run. Class 0's wins are unchanged,
            // because the run was a loss.
            Assert.Equal((runs + 1).ToString(), Text("TotalRuns"));
            Input("click ClassTab(Clone)");
            string peglin = LocalizationManager.GetTranslation(Content.ClassInfos[0].classNameLocKey);
            Assert.Equal(peglin, Text("RunsHeader"));
            Assert.Equal(wins.ToString(), Text("Wins"));

            Input("click AchievementsButton");
            // Passing true also finds inactive icons, so there must be exactly one icon per
            // achievement in the database. Each icon is greyed out exactly when its achievement is
            // locked.
            AchievementIcon[] icons = Object.FindObjectsOfType<AchievementIcon>(true);
            Assert.Equal(Content.AchievementDatabase.achievementList.Count, icons.Length);
            Assert.All(icons, icon => Assert.Equal(!AchievementData.Achievements[AchievementId(icon)].Unlocked, icon.achievementGrayscale.enabled));

            Input("click EncirclepediaClose");
            Input("click BestiaryButton");
            EnemyData[] enemies = AssetLoading.Instance.Bestiary.enemyDataList;
            // The shown names must match the bestiary's enemies. Both sides are sorted first, so
            // the order of the icons does not matter.
            Assert.Equal(enemies.Select(e => e.NameLocalized).OrderBy(n => n), Object.FindObjectsOfType<BestiaryIcon>().Select(i => i.nameText.text).OrderBy(n => n));
            Input("click EnemyButton#1");
            // The asserts tie EnemyButton#1 to enemies[0]. Its missing-trophy image is disabled,
            // in line with the kills checked in the base save below.
            Assert.Equal(enemies[0].NameLocalized, Text("BestiaryDetailEnemyName"));
            Assert.False(Commands.Find("BestiaryDetailKillTrophyMissing").GetComponent<UnityEngine.UI.Image>().enabled);
            Input("click BestiaryDetailClose");

            Input("click EncirclepediaClose");
            Input("click RunHistoryButton");
            // A line per saved run, the newest (this one) first.
            Assert.Equal(AssetLoading.Instance.RunStats.Count, Object.FindObjectsOfType<RunSummaryLine>().Length);
            // The newest summary's header is the class name and the localised loss label, joined
            // by " - ".
            Assert.Equal(peglin + " - " + LocalizationManager.GetTranslation("Menu/RunSummary/loss_label"), Text("RunHeader"));
            // The base save holds the enemies met, with their kills.
            DataSerializer.LoadFile(DataSerializer.SaveType.BASE);
            // LoadFile must come before Load. The explicit cast throws, and so fails the test, if
            // the stored object is of another type.
            var bestiary = (EnemyData.BestiarySaveData)DataSerializer.Load<SaveObjectData>(EnemyData.BestiarySaveData.KEY, DataSerializer.SaveType.BASE);
            // Every stored enemy must be seen and killed at least once. The LocKey becomes the
            // assert message for an enemy that is not.
            Assert.All(bestiary.EnemyData, e => Assert.True(e.Seen && e.Killed > 0, e.LocKey));
        }

        /// <summary>
        /// A new run's first battle, won (turns whose orb hits every peg and whose shots reach every enemy), its rewards
        /// skipped, then the navigation shot on through the map to the next battle.
        /// </summary>
        private void WinFirstBattle()
        {
            // On a fixed seed, so that the battle's enemies and drops are the same each time.
            ToFirstBattle();
            WinTheBattle();
            Input("click SkipButton");
            // The 300 frames let the map load before the shot is aimed at its slot.
            Input("frames 300");
            Navigate("Slot0");
        }

        private static AchievementData.AchievementId AchievementId(AchievementIcon icon)
        {
            // Matches an icon to its achievement by the name it shows. First throws if no entry's
            // Name equals the icon's text.
            return Content.AchievementDatabase.achievementList.First(a => a.Name == icon.nameText.text).Id;
        }

        [Fact]
        public void LoadoutEditor_ChangesTheStartingOrbsAndRelics_TheRunStartsWithThemAndWithoutAchievements()
        {
            // The custom loadout opens for a class once a run with it is won.
            OpenTheLoadoutAfterAWonRun();
            Input("click EditOrbsButton");
            // The class starts with three stones. One Add makes four, which together with the
            // spark orb gives the five-orb deck checked below.
            Assert.Equal("x3", Text("OrbItemAmount"));
            Input("click OrbItemAdd");
            Assert.Equal("x4", Text("OrbItemAmount"));
            Input("click OrbEditorAccept");
            Input("click EditRelicsButton");
            Input("click RelicItemDelete");
            // The frame lets the relic list update after the delete, before Accept. The run then
            // starts with no owned relics.
            Input("frames 1");
            Input("click RelicEditorAccept");
            Input("click LoadoutConfirm");
            Input("frames 60");
            // Confirming a custom loadout brings up a warning. The run it starts has achievements
            // switched off.
            Assert.True(Commands.Find("CustomLoadoutWarning").activeSelf);
            Input("click StartRunButton");
            Input("frames 120");

            Assert.Equal("PostMainMenu", SceneManager.GetActiveScene().name);
            // Sorted names: one SparkOrb and four StoneOrbs, the fourth coming from the Add above.
            Assert.Equal(new[] { "SparkOrb", "StoneOrb", "StoneOrb", "StoneOrb", "StoneOrb" }, DeckManager.completeDeck.Select(o => o.name).OrderBy(n => n));
            Assert.Empty(Content.RelicManager.GetOrderedListOfOwnedRelics());
            Assert.False(AchievementManager.AchievementsOn);
        }

        [Fact]
        public void Tutorial_TheFirstDrawOfTheStonePausesAndShowsItsPagesOnce()
        {
            BootToTheMenu();
            // A seed whose deck draws a stone first and second.
            ToRelicChoice(Seed);
            // Picks the stone as the orb prefab that carries a TutorialElement. If none does, Find
            // returns null and the name check below fails.
            GameObject stone = Content.Orbs.Find(o => o.GetComponent<TutorialElement>() != null);
            Input("click SkipRelicButton");
            Input("frames 900");
            Assert.Equal("Battle", SceneManager.GetActiveScene().name);
            BattleController battle = Object.FindObjectOfType<BattleController>();

            // The drawn ball is an instantiated clone, so its name only starts with the prefab's
            // name; hence StartsWith rather than Equal.
            Assert.StartsWith(stone.name, battle.activePachinkoBall.name);
            Assert.True(TutorialWindow.isOpen);
            // While the tutorial window is open the time scale is 0. Finishing it brings the scale
            // back to 1.
            Assert.Equal(0f, Time.timeScale);
            Assert.Equal("1/2", Text("TutorialPages"));
            // The finish button is hidden on page 1 of 2 and becomes clickable on page 2.
            Assert.False(Commands.Find("TutorialFinish").activeSelf);
            Input("click TutorialNext");
            Assert.Equal("2/2", Text("TutorialPages"));
            Input("click TutorialFinish");
            Assert.False(TutorialWindow.isOpen);
            Assert.Equal(1f, Time.timeScale);

            Input("frames 30");
            // A short Confirm press fires the stone, and entering Bottom ends its fall.
            Input("press Confirm");
            Input("frames 2");
            Input("release Confirm");
            Input("frames 2");
            GameObject first = battle.activePachinkoBall;
            Input("enter " + first.name + " Bottom");
            Input("frames 60");
            // The stone's shot reaches an enemy; the enemies' turn follows, then the next draw.
            string shot = Object.FindObjectsOfType<Battle.Attacks.ShotBehavior>().First(s => s.isActiveAndEnabled).name;
            Input("enter " + shot + " " + Object.FindObjectOfType<Enemy>().name);
            Input("frames 600");
            // A new ball object, again a stone, yet the window stays shut and time runs: the pages
            // show only on the first draw.
            Assert.NotSame(first, battle.activePachinkoBall);
            Assert.StartsWith(stone.name, battle.activePachinkoBall.name);
            Assert.False(TutorialWindow.isOpen);
            Assert.Equal(1f, Time.timeScale);
        }

        [Fact]
        public void HowToPlay_PagesForwardAndBackWithTheCounter_AndCloses()
        {
            Start.Boot();
            Input("frames 120");
            Input("click HowToPlayButton");
            // Three pages in all. Previous is hidden on page 1 and Next on page 3, so two Next
            // clicks reach the end.
            Assert.Equal("1/3", Text("HowToPlayPageCount"));
            Assert.False(Commands.Find("HowToPlayPrevious").activeSelf);
            Input("click HowToPlayNext");
            Input("click HowToPlayNext");
            Assert.Equal("3/3", Text("HowToPlayPageCount"));
            Assert.True(Commands.Find("HowToPlayPage3").activeSelf);
            Assert.False(Commands.Find("HowToPlayNext").activeSelf);
            Input("click HowToPlayPrevious");
            Assert.Equal("2/3", Text("HowToPlayPageCount"));
            Input("click HowToPlayClose");
            // Close hides the whole modal, not just the current page.
            Assert.False(Commands.Find("HowToPlayModal").activeSelf);
        }
    }
}
