/*
 * Each test starts a run and acts in the pause panel, then calls PlayerPrefs.Reload to read back
 * what was stored. It then boots the program again with Start.Boot to see what the next start
 * makes of that value. IsOn reads a named toggle's state.
 */
using Host;
using PeglinUI.ControllerSupport;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

namespace Tests
{
    /// <summary>The pause panel's quit to desktop and its click-to-aim and focus-pause toggles, in a run from the start.</summary>
    public class PauseQuitTests : World
    {
        private static bool IsOn(string toggle) => Commands.Find(toggle).GetComponent<Toggle>().isOn;

        [Fact]
        public void QuitToDesktop_EndsTheProgram_TheNextStartContinuesTheRun()
        {
            StartRunToTheMap();
            Pause();
            Input("click QuitToDesktopButton");
            // Quitting only requests the exit. After Reload, the boss streak pref reads 0, not the
            // -1 fallback, so it was written to storage.
            Assert.True(Application.quitRequested);
            PlayerPrefs.Reload();
            Assert.Equal(0, PlayerPrefs.GetInt(GameInit.BOSS_STREAK_PREF_STRING, -1));

            Start.Boot();
            Input("frames 120");
            // The run save that was kept makes Continue available, and continuing lands on the
            // forest map.
            Assert.True(Commands.Find("ContinueButton").activeInHierarchy);
            Input("click ContinueButton");
            Input("frames 300");
            Assert.Equal("ForestMap", SceneManager.GetActiveScene().name);
        }

        [Fact]
        public void ClickToAimToggle_SetsConfirmToFire_AndIsOnAgainAfterTheNextStart()
        {
            StartRunToTheMap();
            Pause();
            Assert.False(IsOn("ClickToAimToggle"));
            // The toggle starts off. Clicking it makes ControllerInputManager require confirmation
            // to fire and stores 1 under ConfirmToFireSetting.
            Input("click ClickToAimToggle");
            Assert.True(IsOn("ClickToAimToggle"));
            Assert.True(ControllerInputManager.RequireConfirmationToFire);
            PlayerPrefs.Reload();
            Assert.Equal(1, PlayerPrefs.GetInt("ConfirmToFireSetting"));

            Start.Boot();
            Input("frames 120");
            Input("click ContinueButton");
            Input("frames 300");
            Pause();
            // After a restart and Continue, the stored 1 turns the toggle on again.
            Assert.True(IsOn("ClickToAimToggle"));
        }

        [Fact]
        public void FocusPauseToggle_IsKeptInPlayerPrefs_AndLeavesClickToAimAlone()
        {
            StartRunToTheMap();
            Pause();
            Input("click FocusPauseToggle");
            PlayerPrefs.Reload();
            Assert.Equal(1, PlayerPrefs.GetInt("PauseOnFocusLost"));

            // The options' click-to-aim setting has a key of its own: the next start does not read the focus toggle as it.
            Start.Boot();
            Input("frames 120");
            // ClickToAim stays false even though PauseOnFocusLost is stored as 1.
            Assert.False(SettingsManager.Instance.ClickToAim);
            Assert.Equal(1, PlayerPrefs.GetInt("PauseOnFocusLost"));
        }
    }
}
