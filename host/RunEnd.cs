// The run's end: the run summary (the unlocks, the run's statistics, the way back to the main menu), the win
// scenes that lead to it, and the persistent UI's achievement popup.
using Loading;
using PeglinUI;
using PeglinUI.LoadoutManager;
using PeglinUI.MainMenu.Cruciball;
using PeglinUI.RunSummary;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace Host
{
    public static partial class Scenes
    {
        // The run summary's prefabs: made once per start, as the assets that the scene file references.
        private static GameObject _capsulePrefab;
        /// <summary>
        /// Filled by MakeRunSummaryPrefabs together with the capsule; RunStatistics hands it to the
        /// statistics page as the prefab for each stat line.
        /// </summary>
        private static GameObject _statLinePrefab;
        /// <summary>
        /// The prefab for each step of the run's route on the statistics page, also set in
        /// MakeRunSummaryPrefabs.
        /// </summary>
        private static GameObject _routeItemPrefab;

        /// <summary>
        /// Ties the run's end scenes to their builders by scene name.
        /// </summary>
        static partial void RegisterRunEnd()
        {
            SceneBuilders.Register("RunSummary", BuildRunSummary);
            // The lambda defers the call, so the act ending is built only when the scene is, with
            // the mines map as the next map.
            SceneBuilders.Register("CastleWinScene", () => BuildActWinScene(PeglinSceneLoader.Scene.MINES_MAP));
            SceneBuilders.Register("FinalWinScene", BuildFinalWinScene);
        }

        /// <summary>The popup under the persistent UI that shows each achievement as it unlocks.</summary>
        static partial void AddAchievementPopup(Transform persistentUI)
        {
            // Made inactive and wired before it is shown again, so the handler's fields are set
            // before Unity wakes its Awake and OnEnable.
            var popup = new GameObject("AchievementPopup", typeof(RectTransform));
            popup.SetActive(false);
            popup.transform.SetParent(persistentUI, false);
            popup.AddComponent<AudioSource>();
            var handler = popup.AddComponent<AchievementPopupHandler>();
            handler.endBufferTime = 0.5f;
            handler.achievementDb = Content.AchievementDatabase;
            handler.achievementTitle = Ui<TextMeshProUGUI>("AchievementTitle", popup.transform);
            handler.achievementDesc = Ui<TextMeshProUGUI>("AchievementDesc", popup.transform);
            handler.image = Ui<Image>("AchievementImage", popup.transform);
            // Switched on only after every field of the handler has been set.
            popup.SetActive(true);
        }

        /// <summary>
        /// The run summary: its first page shows the orbs, relics and class that the run unlocked, the second
        /// the run's statistics; its last button goes back to the main menu.
        /// </summary>
        private static void BuildRunSummary()
        {
            Camera();
            // Must run before the wiring below, which reads the static prefab fields; called
            // later, those fields would still be null on the first build.
            MakeRunSummaryPrefabs();
            var summary = Inactive<RunSummary>("RunSummary", null);
            summary.gameObject.AddComponent<Canvas>();
            Transform book = Ui<RectTransform>("MenuBook", summary.transform);
            // Ui hands back the RectTransform typed as a Transform, so it is cast back for the
            // menu book field.
            summary.menuBook = (RectTransform)book;
            summary.deckManager = Content.DeckManager;
            summary.relicManager = Content.RelicManager;
            // The orb and relic unlocks share the same capsule prefab.
            summary.orbCapsulePrefab = _capsulePrefab;
            summary.relicCapsulePrefab = _capsulePrefab;

            Transform unlocks = Ui<RectTransform>("UnlocksPage", book);
            // The out parameter writes the list straight into the summary's orbList field, and the
            // relic carousel below does the same for relicList.
            summary.orbsCarousel = Carousel("UnlockedOrbs", unlocks, out summary.orbList);
            summary.relicsCarousel = Carousel("UnlockedRelics", unlocks, out summary.relicList);
            var classAlert = Ui<ClassUnlockAlert>("ClassUnlockAlert", unlocks);
            // The class unlock alert starts hidden.
            classAlert.gameObject.SetActive(false);
            classAlert.cruciballManager = Content.CruciballManager;
            classAlert.silhouettes = ClassImages("Silhouette", classAlert.transform);
            var picture = Ui<WinLoseImage>("WinLoseImage", unlocks);
            picture.cruciballManager = Content.CruciballManager;
            // The win screen and the three lose screens are built hidden, and the class pictures
            // sit under the win screen.
            picture.winScreen = Hidden("WinScreen", picture.transform);
            picture.classImages = ClassImages("WinClassImage", picture.winScreen.transform);
            picture.loseScreenForest = Hidden("LoseScreenForest", picture.transform);
            picture.loseScreenCastle = Hidden("LoseScreenCastle", picture.transform);
            picture.loseScreenMines = Hidden("LoseScreenMines", picture.transform);
            // The unlocks page's button moves on to the details page, whose own button loads the
            // main menu.
            summary.continueFirst = Button("RunSummaryNextButton", unlocks, summary.MoveToRunSummaryDetails).gameObject;

            Transform details = Ui<RectTransform>("DetailsPage", book);
            summary.runStatisticDetails = RunStatistics(details);
            summary.continueButton = Button("RunSummaryContinueButton", details, summary.LoadMainMenu).gameObject;

            // The curtain is the FadeCurtain component added to the image's object.
            summary.fadeCurtain = Ui<Image>("FadeCurtain", summary.transform).gameObject.AddComponent<FadeCurtain>();
            // Activated last, once the whole book is wired.
            summary.gameObject.SetActive(true);
        }

        /// <summary>The run's statistics page: header, stat lines, route, final orbs and relics, difficulty and seed.</summary>
        private static RunStatisticsDetails RunStatistics(Transform parent)
        {
            var details = Ui<RunStatisticsDetails>("RunStatistics", parent);
            details.statLinesPrefab = _statLinePrefab;
            details.routeItemPrefab = _routeItemPrefab;
            // The final orbs and final relics both use the loadout icon prefab.
            details.loadoutOrbPrefab = Content.LoadoutIconPrefab;
            details.loadoutRelicsPrefab = Content.LoadoutIconPrefab;
            details.relicManager = Content.RelicManager;
            details.effectData = Content.StatusEffectData;
            details.classInfos = Content.ClassInfos;
            details.headerParent = Ui<RectTransform>("Header", details.transform);
            details.classSprite = Ui<Image>("ClassSprite", details.headerParent);
            details.headerText = Ui<TextMeshProUGUI>("HeaderText", details.headerParent);
            details.endTimeText = Ui<TextMeshProUGUI>("EndTimeText", details.headerParent);
            details.customGameText = Ui<TextMeshProUGUI>("CustomGameText", details.headerParent);
            details.statLinesParent = Ui<RectTransform>("StatLines", details.transform);
            details.routeParent = Ui<RectTransform>("Route", details.transform);
            details.orbsCarousel = Carousel("FinalOrbs", details.transform, out details.orbsParent);
            details.relicsCarousel = Carousel("FinalRelics", details.transform, out details.relicsParent);

            details.cruciballDisplay = Ui<CruciballDisplay>("CruciballDisplay", details.transform);
            // The array's length sets how many slice images are made, named CruciballSlice0 to
            // CruciballSlice19.
            details.cruciballDisplay.cruciballSlices = new Image[20];
            for (int i = 0; i < details.cruciballDisplay.cruciballSlices.Length; i++)
            {
                details.cruciballDisplay.cruciballSlices[i] = Ui<Image>("CruciballSlice" + i, details.cruciballDisplay.transform);
            }
            // The number display is built inactive, like the achievement popup, so its manager
            // wakes only after the digits are linked.
            var number = new GameObject("CruciballNumber", typeof(RectTransform));
            number.SetActive(false);
            number.transform.SetParent(details.cruciballDisplay.transform, false);
            // The text component is added before the manager, on the same object.
            number.AddComponent<TextMeshProUGUI>();
            var numberDisplay = number.AddComponent<CruciballNumberDisplayManager>();
            // With SpriteDigits false, the two digit objects are made hidden, each with its own
            // Image.
            numberDisplay.SpriteDigits = false;
            numberDisplay.DigitOne = Hidden("DigitOne", number.transform);
            numberDisplay.DigitOne.AddComponent<Image>();
            numberDisplay.DigitTwo = Hidden("DigitTwo", number.transform);
            numberDisplay.DigitTwo.AddComponent<Image>();
            details.cruciballDisplay.numberDisplay = numberDisplay;
            // Switched on only once the display holds its number manager.
            number.SetActive(true);

            details.seedDisplay = Ui<SeedDisplay>("SeedDisplay", details.transform);
            details.seedDisplay.seedSymbolsImageData = Content.SeedSymbols;
            // Ten symbol images are made, named SeedSymbol0 to SeedSymbol9.
            details.seedDisplay.seedSymbolImages = new Image[10];
            for (int i = 0; i < details.seedDisplay.seedSymbolImages.Length; i++)
            {
                details.seedDisplay.seedSymbolImages[i] = Ui<Image>("SeedSymbol" + i, details.seedDisplay.transform);
            }
            CopySeedButton(details.seedDisplay);
            return details;
        }

        /// <summary>A page of icons with its arrows; the icons go under the returned list.</summary>
        private static ImageCarousel Carousel(string name, Transform parent, out Transform list)
        {
            // Child names come from the given name: for "UnlockedOrbs" they are UnlockedOrbsUp,
            // UnlockedOrbsDown, UnlockedOrbsCategory and UnlockedOrbsList.
            var carousel = Ui<ImageCarousel>(name, parent);
            // The arrows get no click listener here.
            carousel.upArrow = Button(name + "Up", carousel.transform, null);
            carousel.downArrow = Button(name + "Down", carousel.transform, null);
            carousel.categoryText = Ui<TextMeshProUGUI>(name + "Category", carousel.transform);
            list = Ui<RectTransform>(name + "List", carousel.transform);
            return carousel;
        }

        /// <summary>One hidden picture per class, in the order of the class enum.</summary>
        private static GameObject[] ClassImages(string name, Transform parent)
        {
            // Index i of the result matches the i-th name that Enum.GetNames returns. With the
            // name "Silhouette", each object is named Silhouette followed by the class name.
            string[] classes = System.Enum.GetNames(typeof(Peglin.ClassSystem.Class));
            var images = new GameObject[classes.Length];
            for (int i = 0; i < classes.Length; i++)
            {
                images[i] = Hidden(name + classes[i], parent);
            }
            return images;
        }

        /// <summary>
        /// Unlike RoomObject, this parents the object first and then deactivates it; either way the
        /// result is inactive.
        /// </summary>
        private static GameObject Hidden(string name, Transform parent)
        {
            var go = new GameObject(name, typeof(RectTransform));
            go.transform.SetParent(parent, false);
            go.SetActive(false);
            return go;
        }

        private static void MakeRunSummaryPrefabs()
        {
            // All three prefabs are set together, so this one check keeps them from being made
            // twice.
            if (_capsulePrefab != null)
            {
                return;
            }
            // Content.Prefab is given a name and a callback that fills in the object.
            _capsulePrefab = Content.Prefab("UnlockCapsule", go =>
            {
                go.AddComponent<RectTransform>();
                go.AddComponent<Image>();
                // The capsule holds a copy of the loadout icon prefab, renamed UnlockIcon.
                Object.Instantiate(Content.LoadoutIconPrefab, go.transform).name = "UnlockIcon";
            });
            _statLinePrefab = Content.Prefab("StatsLine", go =>
            {
                go.AddComponent<RectTransform>();
                var line = go.AddComponent<StatsLine>();
                Ui<Image>("Tint", go.transform);
                line.statsNameText = Ui<TextMeshProUGUI>("StatName", go.transform);
                line.statsValueText = Ui<TextMeshProUGUI>("StatValue", go.transform);
            });
            _routeItemPrefab = Content.Prefab("RouteItem", go =>
            {
                go.AddComponent<RectTransform>();
                var item = go.AddComponent<RouteItem>();
                // Each route item starts with an empty array of boss sprites.
                item.bossSprites = new Sprite[0];
                item.icon = Ui<Image>("RouteIcon", go.transform);
                item.arrow = Ui<Image>("RouteArrow", go.transform);
            });
        }

        /// <summary>
        /// The end of a map that is not the last (CastleWinScene; ForestWinScene is the demo ending's scene): the
        /// act's ending, whose continue goes on to the next map.
        /// </summary>
        private static void BuildActWinScene(PeglinSceneLoader.Scene nextMap)
        {
            // The act ending holds only the camera, a canvas and the continue button.
            Camera();
            Canvas canvas = Ui<Canvas>("WinCanvas", null);
            NextMapButton(canvas.transform, nextMap);
        }

        /// <summary>
        /// An act's ending's continue: the next map is loaded as it stands (RestartOnClick.LoadNextScene leaves the
        /// run's load flags alone), so its MapController starts the next act of the same run.
        /// </summary>
        public static Button NextMapButton(Transform parent, PeglinSceneLoader.Scene nextMap)
        {
            // Restarter leaves onClick empty, so the next map's loading is added here.
            RestartOnClick next = Restarter("WinContinueButton", parent, nextMap);
            next.GetComponent<Button>().onClick.AddListener(next.LoadNextScene);
            // The caller receives the same Button that the listener was added to.
            return next.GetComponent<Button>();
        }

        /// <summary>The end of the last map: the run is won; its continue fades to the run summary.</summary>
        private static void BuildFinalWinScene()
        {
            Camera();
            Canvas canvas = Ui<Canvas>("WinCanvas", null);
            // The win text stays inactive under the canvas until its restart button is set.
            var winText = Inactive<CruciballWinText>("CruciballWinText", canvas.transform);
            winText.gameObject.AddComponent<I2.Loc.LocalizationParamsManager>();
            winText.cruciballManager = Content.CruciballManager;
            // The restart button loads the post main menu scene directly and starts a new game
            // from the win screen.
            RestartOnClick restart = Restarter("WinRestartButton", canvas.transform, PeglinSceneLoader.Scene.POST_MAIN_MENU);
            restart.GetComponent<Button>().onClick.AddListener(restart.StartNewGameFromWinScreen);
            winText.restartButton = restart.GetComponent<Button>();
            var curtain = Ui<Image>("WinCurtain", canvas.transform).gameObject.AddComponent<FadeCurtain>();
            // The continue button starts the curtain's fade, which loads the run summary.
            Button("WinContinueButton", canvas.transform, curtain.FadeInAndLoadRunSummary);
            // Activated last, once its restart button is set.
            winText.gameObject.SetActive(true);
        }

        /// <summary>A button that loads a scene directly (RestartOnClick), its onClick left to the caller.</summary>
        private static RestartOnClick Restarter(string name, Transform parent, PeglinSceneLoader.Scene scene)
        {
            Button button = Button(name, parent, null);
            // Deactivated before RestartOnClick is added, so the component's fields are set before
            // it wakes.
            button.gameObject.SetActive(false);
            var restart = button.gameObject.AddComponent<RestartOnClick>();
            // With LoadSceneDirect set, the component is given directScene as the scene to load.
            restart.LoadSceneDirect = true;
            restart.directScene = scene;
            restart.LoadMap = Content.LoadMapData;
            // The modal panel prefab goes into a private field by name.
            Wire(restart, "_modalPanelPrefab", Content.ModalPanel);
            // Switched back on once every field is set.
            button.gameObject.SetActive(true);
            return restart;
        }
    }
}
