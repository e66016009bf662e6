/*
 * Boots the program, sends the command "frames 120" to Input, and then checks four things: the
 * main menu is the active scene, the content has loaded, the base save file exists on disk, and
 * the continue button is hidden.
 */
using System.IO;
using Host;
using Loading;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Tests
{
    public class BootTests : World
    {
        [Fact]
        public void Boot_LoadsTheContentAndOpensTheMainMenuWithFreshSaves()
        {
            Start.Boot();
            Input("frames 120");

            Assert.Equal("MainMenu", SceneManager.GetActiveScene().name);
            Assert.True(AssetLoading.Instance.OrbPrefabs.Count > 1);
            Assert.True(AssetLoading.Instance.PegLayouts["Forest1"].transforms.Count > 0);
            Assert.True(File.Exists(Path.Combine(Application.persistentDataPath, "SaveBase.data")));
            // A fresh boot has no run to continue, so ContinueButton must be inactive.
            Assert.False(Commands.Find("ContinueButton").activeSelf);
        }
    }
}
