using System;
using System.IO;
using System.Linq;
using Host;
using Loading;
using Loading.Pegboards;
using PeglinUI;
using PeglinUI.MainMenu.Cruciball;
using Saving;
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
            Peg.PegType[] kinds = { Peg.PegType.REGULAR, Peg.PegType.CRIT, Peg.PegType.RESET };
            for (int i = 0; i < kinds.Length; i++)
            {
                Transform parent = i == 2 ? group.transform : board.transform;
                GameObject peg = Object.Instantiate(Content.RegularPegPrefab, new Vector3(i * 1.5f, -1f + i), Quaternion.identity, parent);
                peg.name = "Peg" + i;
                peg.GetComponent<RegularPeg>().pegType = kinds[i];
            }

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

            Input("press F6");
            Input("frames 1");
            Input("release F6");
            Input("press F7");
            Input("frames 1");
            Input("release F7");
            Input("click DebugButton");
            Input("click DebugButton");
            Input("click DebugButton");

            Assert.False(version.enabled);
            Assert.True(ReleaseDemoManager.ReleaseDemoActive);
            Assert.Equal("v1.0G Demo", version.text);
            Assert.False(Commands.Find("DebugButtons").activeSelf);
            Assert.True(Commands.Find("MainButtons").activeSelf);
            Assert.False(Commands.Find("DebugMenu").activeSelf);
        }

        [Fact]
        public void DemoEnding_ShowsTheReleaseCanvas_OrInDemoModeTheDemoCanvas()
        {
            Start.Boot();
            Input("frames 120");
            PeglinSceneLoader.Instance.LoadScene(PeglinSceneLoader.Scene.FOREST_WIN);
            Input("frames 60");
            Assert.True(Commands.Find("ReleaseCanvas").activeSelf);
            Assert.False(Commands.Find("UnlockFullGameCanvas").activeSelf);
            Assert.False(Commands.Find("DemoCanvas").activeSelf);

            PeglinSceneLoader.Instance.LoadScene(PeglinSceneLoader.Scene.MAIN_MENU);
            Input("frames 60");
            Input("press F7");
            Input("frames 1");
            PeglinSceneLoader.Instance.LoadScene(PeglinSceneLoader.Scene.FOREST_WIN);
            Input("frames 60");
            Assert.True(Commands.Find("DemoCanvas").activeSelf);
            Assert.False(Commands.Find("ReleaseCanvas").activeSelf);
        }

        [Fact]
        public void MobileUnlock_UnpaidShowsTheUnlock_UntilTheProductIsPaid()
        {
            Application.platform = RuntimePlatform.Android;
            Start.Boot();
            Input("frames 120");
            Assert.True(Commands.Find("UnlockFullGameButton").activeSelf);

            PeglinSceneLoader.Instance.LoadScene(PeglinSceneLoader.Scene.FOREST_WIN);
            Input("frames 60");
            Assert.True(Commands.Find("UnlockFullGameCanvas").activeSelf);
            Assert.False(Commands.Find("ReleaseCanvas").activeSelf);

            // The store's answer for a paid product, which only the test gives.
            Object.FindObjectOfType<DemoEndingManager>().FullGamePurchaseSuccessful();
            Assert.True(Commands.Find("ReleaseCanvas").activeSelf);
            Assert.False(Commands.Find("UnlockFullGameCanvas").activeSelf);
            PeglinSceneLoader.Instance.LoadScene(PeglinSceneLoader.Scene.MAIN_MENU);
            Input("frames 60");
            Assert.False(Commands.Find("UnlockFullGameButton").activeSelf);
        }

        [Fact]
        public void MobileUnlock_UnpaidHidesTheCruciballLevels_PaidShowsThem()
        {
            Application.platform = RuntimePlatform.Android;
            Start.Boot();
            Input("frames 120");
            foreach (var c in PersistentPlayerData.Instance.CruciballLevels.Keys.ToList())
            {
                PersistentPlayerData.Instance.CruciballLevels[c] = 0;
            }
            Input("click PlayButton");
            Input("frames 300");
            Assert.False(Object.FindObjectOfType<CruciballLevelSelector>().cruciballToggleButton.enabled);

            Object.FindObjectOfType<MainMenuIAPButtonController>().PurchaseSuccessful();
            PeglinSceneLoader.Instance.LoadScene(PeglinSceneLoader.Scene.MAIN_MENU);
            Input("frames 60");
            Input("click PlayButton");
            Input("frames 300");
            Assert.True(Object.FindObjectOfType<CruciballLevelSelector>().cruciballToggleButton.enabled);
        }

        // The engine's platform outlives the test; the next test starts on the desktop.
        void IDisposable.Dispose()
        {
            Application.platform = RuntimePlatform.LinuxPlayer;
            Dispose();
        }
    }
}
