/*
 * Covers stepping the screen resolution in the options and the class panel in the run setup, each
 * from a fresh boot. OpenOptions does not boot by itself, unlike the helper of the same name in
 * MenusTests. This lets the resolution test boot again after PlayerPrefs.Reload and reopen the
 * options.
 */
using Host;
using TMPro;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class ResolutionAndClassInfoTests : World
    {
        private static string Text(string name)
        {
            return Commands.Find(name).GetComponent<TMP_Text>().text;
        }

        private void OpenOptions()
        {
            Input("frames 120");
            Input("click OptionsButton");
            Input("frames 2");
        }

        [Fact]
        public void Options_Resolution_StepsByArrowsAndAxis_AcceptAppliesAndKeepsIt_CancelReverts()
        {
            Start.Boot();
            OpenOptions();
            // Starts at the screen's 1920x1080. Left, left, right leaves the setting one step
            // down, at 1600x900.
            Assert.Equal("1920x1080", Text("ResolutionText"));
            Input("click ResolutionLeft");
            Input("click ResolutionLeft");
            Input("click ResolutionRight");
            Assert.Equal("1600x900", Text("ResolutionText"));
            // Up from the volume slider selects the row; the horizontal axis then steps it.
            Input("press UIVertical");
            Input("frames 2");
            Input("release UIVertical");
            Input("press -UIHorizontal");
            Input("frames 2");
            Input("release -UIHorizontal");
            Input("frames 1");
            // The axis steps the same way as the arrows: one step down reaches 1366x768, one step
            // up returns to 1600x900.
            Assert.Equal("1366x768", Text("ResolutionText"));
            Input("press UIHorizontal");
            Input("frames 2");
            Input("release UIHorizontal");
            Input("frames 1");
            Assert.Equal("1600x900", Text("ResolutionText"));
            // Nothing reaches the screen before Accept: the width is still 1920, and only then
            // becomes 1600x900.
            Assert.Equal(1920, Screen.width);
            Input("click OptionsAccept");
            Assert.Equal(1600, Screen.width);
            Assert.Equal(900, Screen.height);

            // The next start sets the kept resolution; a change cancelled is not kept.
            PlayerPrefs.Reload();
            Start.Boot();
            OpenOptions();
            Assert.Equal(1600, Screen.width);
            Assert.Equal("1600x900", Text("ResolutionText"));
            // One step left and then Cancel: on reopening the row still shows 1600x900 and
            // SettingsManager still holds a width of 1600.
            Input("click ResolutionLeft");
            Input("click OptionsCancel");
            Input("click OptionsButton");
            Input("frames 2");
            Assert.Equal("1600x900", Text("ResolutionText"));
            Assert.Equal(1600, SettingsManager.Instance.Resolution.width);
        }

        [Fact]
        public void RunConfig_ShowsTheClassInfo_OrForALockedClassItsUnlockConditionAndSilhouette()
        {
            Start.Boot();
            Input("frames 120");
            Input("click PlayButton");
            Input("frames 200");
            // The texts are compared with the localisation keys as they stand. The relic name is
            // the key of the class's first starting relic.
            Assert.Equal("Classes/peglin_class_title", Text("ClassName"));
            Assert.Equal("Classes/peglin_class_description", Text("ClassDescription"));
            Assert.Equal(Content.PeglinLoadout.StartingRelics[0].nameKey, Text("ClassRelicName"));
            Assert.False(Commands.Find("ClassLockedDetails").activeSelf);

            // The next class is locked: its unlock method shows, the silhouette is black, and the
            // unlocked details and relic panel are hidden.
            Input("click ClassRight");
            Assert.Equal("Classes/warrior_unlock_method", Text("ClassUnlockMethod"));
            Assert.Equal(Color.black, Commands.Find("ClassSilhouette").GetComponent<UnityEngine.UI.Image>().color);
            Assert.False(Commands.Find("ClassUnlockedDetails").activeSelf);
            Assert.False(Commands.Find("ClassRelicPanel").activeSelf);

            // Going back to the first class restores the unlocked details and hides the locked
            // ones.
            Input("click ClassLeft");
            Assert.Equal("Classes/peglin_class_title", Text("ClassName"));
            Assert.True(Commands.Find("ClassUnlockedDetails").activeSelf);
            Assert.False(Commands.Find("ClassLockedDetails").activeSelf);
        }
    }
}
