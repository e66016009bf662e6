/*
 * Exercises features beside the main flow. A pegboard is written to bytes by PegboardParser and
 * read back by PegLayoutLoader. The F6 and F7 debug keys are pressed on the main menu. The
 * forest's win scene is checked for which canvas it shows, with and without demo mode, and the
 * mobile full-game unlock is checked before and after payment. Mobile tests set
 * Application.platform to Android before booting, and Dispose sets it back so that later tests
 * start on the desktop. Purchase results are given by calling the managers' success methods
 * directly.
 */
using System;
using System.IO;
using System.Linq;
using Host;
using Loading.Pegboards;
using PeglinUI;
using PeglinUI.MainMenu.Cruciball;
using TMPro;
using UnityEngine;
using UnityEngine.AddressableAssets;
using Xunit;
using Object = UnityEngine.Object;

namespace Tests
{
    public class ExtrasTests : World, IDisposable
    {
        [Fact]
        public void Pegboard_ParsedToBytesAndLoadedBack_GivesTheSamePegsAtTheSamePlaces()
        {
            Start.Boot();
            Input("frames 120");
            var board = new GameObject("ExtrasBoard");
            var group = new GameObject("Row");
            group.transform.SetParent(board.transform, false);
            group.transform.position = new Vector3(0f, 2f);
            // Three pegs of different types: the first two sit under the board root and the third
            // under the offset Row group, so the round trip must keep the type, the position and
            // the parent.
            Peg.PegType[] kinds = { Peg.PegType.REGULAR, Peg.PegType.CRIT, Peg.PegType.RESET };
            for (int i = 0; i < kinds.Length; i++)
            {
                Transform parent = i == 2 ? group.transform : board.transform;
                // World positions are (0,-1), (1.5,0) and (3,1); the third is given as a world
                // position, so under Row at y 2 it still sits at world y 1, and the comparison
                // below is made in world space.
                GameObject peg = Object.Instantiate(Content.RegularPegPrefab, new Vector3(i * 1.5f, -1f + i), Quaternion.identity, parent);
                peg.name = "Peg" + i;
                peg.GetComponent<RegularPeg>().pegType = kinds[i];
            }

            // ParsePegboard writes the file under Application.dataPath. The bytes are registered
            // in AssetCatalogue under the key the AssetReference uses, and the file is then
            // deleted so no test board stays in the data folder.
            new PegboardParser().ParsePegboard(board);
            string file = Path.Combine(Application.dataPath, "Data/Pegboards/ExtrasBoard.bytes");
            AssetCatalogue.Add("Pegboards/ExtrasBoard", new TextAsset(File.ReadAllBytes(file)));
            File.Delete(file);
            var loader = new GameObject("Loader").AddComponent<PegLayoutLoader>();
            GameObject loaded = loader.TryLoadPegLayout(new AssetReference("Pegboards/ExtrasBoard"), loader.transform);

            RegularPeg[] pegs = loaded.GetComponentsInChildren<RegularPeg>();
            Assert.Equal(3, pegs.Length);
            foreach (RegularPeg original in board.GetComponentsInChildren<RegularPeg>())
            {
                // Single matches by name, so the names must survive the round trip and be unique;
                // it throws on zero matches or on several.
                RegularPeg copy = pegs.Single(p => p.name == original.name);
                Assert.Equal(original.transform.position, copy.transform.position);
                Assert.Equal(original.pegType, copy.pegType);
            }
            Assert.Equal("Row", pegs.Single(p => p.pegType == Peg.PegType.RESET).transform.parent.name);
        }

        [Fact]
        public void DebugKeys_F6HidesTheVersion_F7TogglesDemoMode_DebugButtonsStayOff()
        {
            Start.Boot();
            Input("frames 120");
            var version = Commands.Find("VersionText").GetComponent<TMP_Text>();

            // Each key goes down for one frame and then back up.
            Input("press F6");
            Input("frames 1");
            Input("release F6");
            Input("press F7");
            Input("frames 1");
            Input("release F7");
            // Three clicks on DebugButton must still leave the debug buttons and the debug menu
            // closed, with the main buttons shown.
            Input("click DebugButton");
            Input("click DebugButton");
            Input("click DebugButton");

            Assert.False(version.enabled);
            Assert.True(ReleaseDemoManager.ReleaseDemoActive);
            // In demo mode the version label holds the demo string, even while F6 keeps it hidden.
            Assert.Equal("v1.0G Demo", version.text);
            Assert.False(Commands.Find("DebugButtons").activeSelf);
            Assert.True(Commands.Find("MainButtons").activeSelf);
            Assert.False(Commands.Find("DebugMenu").activeSelf);
        }

        [Fact]
        public void DemoEnding_ShowsTheReleaseCanvas_OrInDemoModeTheDemoCanvas()
        {
            // The forest's map won to its boss: its win scene.
            BootToTheMenu();
            WinTheActs(1);
            Assert.Equal("ForestWinScene", Scene);
            Assert.True(Commands.Find("ReleaseCanvas").activeSelf);
            Assert.False(Commands.Find("UnlockFullGameCanvas").activeSelf);
            Assert.False(Commands.Find("DemoCanvas").activeSelf);

            // On to the castle, the run abandoned there; in demo mode a new run's forest won again.
            Input("click WinContinueButton");
            Input("frames 300");
            Pause();
            Input("click AbandonRunButton");
            Input("frames 120");
            // F7 turns demo mode on before the second forest win, and that switches the ending
            // from ReleaseCanvas to DemoCanvas.
            Input("press F7");
            Input("frames 1");
            Input("release F7");
            WinTheActs(1);
            Assert.True(Commands.Find("DemoCanvas").activeSelf);
            Assert.False(Commands.Find("ReleaseCanvas").activeSelf);
        }

        [Fact]
        public void MobileUnlock_UnpaidShowsTheUnlock_UntilTheProductIsPaid()
        {
            // The platform is set before BootToTheMenu, so the whole boot runs as on Android.
            Application.platform = RuntimePlatform.Android;
            BootToTheMenu();
            Assert.True(Commands.Find("UnlockFullGameButton").activeSelf);

            // The forest's map won to its boss: its win scene.
            WinTheActs(1);
            Assert.True(Commands.Find("UnlockFullGameCanvas").activeSelf);
            Assert.False(Commands.Find("ReleaseCanvas").activeSelf);

            // The store's answer for a paid product, which only the test gives.
            Object.FindObjectOfType<DemoEndingManager>().FullGamePurchaseSuccessful();
            Assert.True(Commands.Find("ReleaseCanvas").activeSelf);
            Assert.False(Commands.Find("UnlockFullGameCanvas").activeSelf);
            // On to the castle, and from its map back to the main menu.
            Input("click WinContinueButton");
            Input("frames 300");
            Pause();
            Input("click QuitToMenuButton");
            Input("frames 900");
            Assert.Equal("MainMenu", Scene);
            // Once the product is paid, the main menu no longer offers the unlock button.
            Assert.False(Commands.Find("UnlockFullGameButton").activeSelf);
        }

        [Fact]
        public void MobileUnlock_UnpaidHidesTheCruciballLevels_PaidShowsThem()
        {
            // A run won on the desktop completes the class's level 0; then the phone's start on the same data.
            BootToTheMenu();
            WinARunToTheMenu();
            Application.platform = RuntimePlatform.Android;
            Start.Boot();
            Input("frames 120");
            Input("click PlayButton");
            Input("frames 300");
            // Unpaid on Android, the cruciball toggle stays disabled even with level 0 completed.
            Assert.False(Object.FindObjectOfType<CruciballLevelSelector>().cruciballToggleButton.enabled);

            // The store's answer for a paid product, which only the test gives; then the program quit and started again.
            Object.FindObjectOfType<MainMenuIAPButtonController>().PurchaseSuccessful();
            // The second Start.Boot stands for the restart, and the toggle is checked on the menu
            // it builds.
            Start.Boot();
            Input("frames 120");
            Input("click PlayButton");
            Input("frames 300");
            Assert.True(Object.FindObjectOfType<CruciballLevelSelector>().cruciballToggleButton.enabled);
        }

        // The engine's platform outlives the test; the next test starts on the desktop.
        void IDisposable.Dispose()
        {
            Application.platform = RuntimePlatform.LinuxPlayer;
            // Calls the class's own Dispose after the reset, so the usual cleanup still runs.
            Dispose();
        }
    }
}
