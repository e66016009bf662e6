// The main menu's extras (the version text, the release demo switch, the debug buttons and menu, the full game
// unlock) and the scene that ends the forest, where the demo ends: its DemoEndingManager picks the canvas.
using System.Collections.Generic;
using Loading;
using PeglinUI;
using PeglinUI.LORVENEXDebug;
using PeglinUI.MainMenu;
using TMPro;
using UI;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Host
{
    public static partial class Scenes
    {
        static partial void RegisterExtras()
        {
            // The forest boss's win goes on to this scene (MapController.ProceedAfterBattle, nextScene FOREST_WIN):
            // the end of the demo's content.
            SceneBuilders.Register("ForestWinScene", BuildForestWin);
        }

        static partial void BuildExtras(Canvas canvas, PlayButton play)
        {
            var version = new GameObject("VersionText", typeof(RectTransform));
            version.SetActive(false);
            version.transform.SetParent(canvas.transform, false);
            version.AddComponent<TextMeshProUGUI>();
            version.AddComponent<VersionDisplay>();
            version.SetActive(true);

            var demo = Inactive<ReleaseDemoManager>("ReleaseDemoManager", canvas.transform);
            demo.hideInDemo = new List<GameObject>();
            demo.gameObject.SetActive(true);

            // The debug buttons: a hidden button that opens them, and the panel they stand on.
            var debug = Inactive<DebugButtonController>("DebugButtonController", canvas.transform);
            debug.regularButtons = play.buttonParent.gameObject;
            debug.debugButtons = Ui<RectTransform>("DebugButtons", canvas.transform).gameObject;
            debug.debugButtons.SetActive(false);
            debug.skipBattleButton = Button("SkipBattleButton", debug.debugButtons.transform, debug.SkipBattle).gameObject;
            Button("DebugButton", canvas.transform, debug.DebugButtonClicked);
            debug.gameObject.SetActive(true);
            Inactive<DebugMenu>("DebugMenu", canvas.transform).gameObject.SetActive(true);

            // The store's manager first: its Awake tells whether this platform needs the unlock.
            var iap = new GameObject("IAPManager");
            iap.SetActive(false);
            iap.AddComponent<IAPListener>().enabled = false;
            iap.AddComponent<IAPManager>();
            StoreListener(iap.GetComponent<IAPManager>());
            iap.SetActive(true);

            // The unlock buttons buy through the store, which never pays: its failure goes to PurchaseFailed (the
            // paid answer, PurchaseSuccessful, only a test gives).
            var unlock = Inactive<MainMenuIAPButtonController>("IAPButtons", canvas.transform);
            unlock.FullGameUnlockButton = Button("UnlockFullGameButton", unlock.transform, null);
            unlock.RestorePurchasesButton = Button("RestorePurchasesButton", unlock.transform, null);
            StoreButton(unlock.FullGameUnlockButton, unlock.PurchaseFailed);
            unlock.gameObject.SetActive(true);
        }

        /// <summary>
        /// The forest's win scene, where the demo ends: DemoEndingManager shows one of its canvases. The release
        /// canvas goes on to the castle; the demo's and the unlock's go back to the main menu (the unlock's buy
        /// button goes to the store, which never pays). A SaveManager for the demo's ending to delete the run.
        /// </summary>
        private static void BuildForestWin()
        {
            Camera();
            new GameObject("SaveManager").AddComponent<SaveManager>();
            Canvas canvas = Ui<Canvas>("WinCanvas", null);
            var ending = Inactive<DemoEndingManager>("DemoEndingManager", canvas.transform);
            ending.DemoCanvas = Ui<Canvas>("DemoCanvas", canvas.transform).gameObject;
            MainMenuButton("DemoMenuButton", ending.DemoCanvas.transform);
            ending.UnlockFullGameCanvas = Ui<Canvas>("UnlockFullGameCanvas", canvas.transform);
            StoreButton(Button("EndingUnlockButton", ending.UnlockFullGameCanvas.transform, null), ending.PurchaseFailed);
            MainMenuButton("UnlockMenuButton", ending.UnlockFullGameCanvas.transform);
            ending.ReleaseCanvas = Ui<Canvas>("ReleaseCanvas", canvas.transform).gameObject;
            NextMapButton(ending.ReleaseCanvas.transform, PeglinSceneLoader.Scene.CASTLE_MAP);
            ending.gameObject.SetActive(true);
        }

        private static void MainMenuButton(string name, Transform parent)
        {
            Button button = Button(name, parent, null);
            button.gameObject.SetActive(false);
            var restart = button.gameObject.AddComponent<RestartOnClick>();
            restart.LoadSceneDirect = true;
            restart.directScene = PeglinSceneLoader.Scene.MAIN_MENU;
            Wire(restart, "_modalPanelPrefab", Content.ModalPanel);
            button.onClick.AddListener(restart.LoadNextScene);
            button.gameObject.SetActive(true);
        }
    }
}
