// The menus: on the main menu the options, the encyclopedia (class tabs, achievements, bestiary, run history), the
// loadout editor and how to play; in every run scene the pause menu with its options; in the battle the tutorial.
using System;
using System.Reflection;
using Coffee.UIEffects;
using PeglinUI;
using PeglinUI.ControllerSupport;
using PeglinUI.Encirclepedia;
using PeglinUI.LoadoutManager;
using PeglinUI.MainMenu;
using PeglinUI.SettingsMenu;
using PeglinUI.SettingsMenu.Options;
using TMPro;
using Tutorial;
using UI;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace Host
{
    public static partial class Scenes
    {
        /// <summary>
        /// Called from BuildMainMenu after the run configuration, with the main menu's canvas and
        /// its PlayButton. Every button added here goes under play.buttonParent, the main button
        /// group, so it sits beside Play and Continue and is hidden or shown with them.
        /// </summary>
        static partial void BuildMenus(Canvas canvas, PlayButton play)
        {
            // Back from a run (the pause menu's quit or abandon), the main menu ends the run's map.
            new GameObject("DestroyMapController").AddComponent<DestroyMapController>();
            // With no pause menu, Options sets unpauseOnExit false and routes the sliders to the
            // options menu's own UpdateBGMVol and UpdateSfxVol. The menu is returned inactive, so
            // it stays hidden until the options button's lambda activates it.
            OptionsMenu options = Options(canvas.transform, null);
            Button("OptionsButton", play.buttonParent, () => options.gameObject.SetActive(true));
            HowToPlay(canvas.transform, play.buttonParent);
            Encyclopedia(canvas.transform, play);
            // The tooltip manager and the loadout editor are added together and only when
            // LoadoutManager is set. When it is null, both are skipped and the main menu is built
            // without them.
            if (LoadoutManager != null)
            {
                // The loadout editor's catalogue shows the tooltip of the orb or relic selected.
                AddTooltipManager();
                LoadoutEditor(LoadoutManager);
            }
        }

        /// <summary>
        /// The pause menu: the pause action (or the pause button) opens its panel, which holds the options
        /// (accepting or cancelling them resumes), resume, quit to the menu and abandon the run.
        /// </summary>
        static partial void AddPauseMenu(Canvas canvas)
        {
            // The pause component is activated only after its panel, sliders and sound test are
            // wired.
            var pause = Inactive<PauseMenu>("PauseMenu", canvas.transform);
            GameObject panel = MenuPanel("PausePanel", pause.transform);
            // The panel starts hidden; while the pause menu is closed, nothing in it shows.
            panel.SetActive(false);
            // Passing the pause menu makes the options unpause on exit and sends both sliders'
            // changes to PauseMenu.UpdateBGMVol and UpdateSFXVol rather than to the options menu.
            OptionsMenu options = Options(panel.transform, pause);
            // Unlike the main menu's options, this copy is activated at once: its visibility then
            // follows the pause panel it sits in.
            options.gameObject.SetActive(true);
            Wire(pause, "_pausePanel", panel);
            // The pause menu is wired with the same slider instances that the options menu built,
            // so both components read and set one pair of sliders.
            Wire(pause, "_bgmSlider", options.BgmSlider);
            Wire(pause, "_sfxSlider", options.SfxSlider);
            Wire(pause, "SfxTest", Content.MenuSfxTest);
            Button("ResumeButton", panel.transform, pause.Resume);
            Button("QuitToMenuButton", panel.transform, pause.QuitToMenu);
            Button("AbandonRunButton", panel.transform, pause.AbandonRun);
            // Runs after the three buttons are added, so anything it places under the panel comes
            // after resume, quit and abandon.
            PauseQuitAndToggles(pause, panel.transform);
            pause.gameObject.SetActive(true);
            Button("PauseButton", canvas.transform, null).gameObject.AddComponent<PauseButton>();
        }

        /// <summary>The tutorial: its manager, the canvas its window opens on, and the fade behind it.</summary>
        static partial void AddTutorial(Canvas canvas)
        {
            // The tutorial manager stays inactive until its canvas, window prefab and fade are
            // wired, at the end of this method.
            var manager = Inactive<TutorialManager>("TutorialManager", canvas.transform);
            Canvas windowCanvas = Ui<Canvas>("TutorialCanvas", canvas.transform);
            // The window canvas and the fade both start inactive, so neither covers the battle
            // until they are turned on.
            windowCanvas.gameObject.SetActive(false);
            GameObject fade = Ui<Image>("TutorialFade", canvas.transform).gameObject;
            fade.SetActive(false);
            Wire(manager, "_tutorialCanvas", windowCanvas);
            Wire(manager, "_tutorialWindowPrefab", Content.TutorialWindowPrefab);
            Wire(manager, "_fadePanel", fade);
            manager.gameObject.SetActive(true);
        }

        /// <summary>
        /// The options menu, inactive: its carousels (each with its arrows and text), the volume sliders, the
        /// language select, accept and cancel. In the pause menu it resumes on exit and its sliders save at once.
        /// </summary>
        private static OptionsMenu Options(Transform parent, PauseMenu pause)
        {
            GameObject root = MenuPanel("Options", parent);
            root.SetActive(false);
            var options = root.AddComponent<OptionsMenu>();
            Transform t = root.transform;
            // The options unpause on exit exactly when a pause menu is given: true in the pause
            // panel, false on the main menu.
            options.unpauseOnExit = pause != null;
            options.SfxTest = Content.MenuSfxTest;
            // Each carousel's items are plain strings. Per MenuCarousel<T>, any item that contains
            // "/" is marked translatable, so "Menu/Options/off" is a localisation term. "1.5x" and
            // "Auto" are shown as written.
            options.ControlModeOption = MenuCarousel<CarouselOptionsBoolean>("ControlMode", t, "Menu/Options/off", "Menu/Options/on");
            options.SpeedupControlsOption = MenuCarousel<CarouselOptionsBoolean>("SpeedupControls", t, "Menu/Options/hold", "Menu/Options/toggle");
            options.VsyncOption = MenuCarousel<CarouselOptionsBoolean>("Vsync", t, "Menu/Options/off", "Menu/Options/on");
            options.SpeedupAmountOption = MenuCarousel<CarouselOptionsFloat>("SpeedupAmount", t, "1.5x", "2x", "3x");
            // The values line up with the items by index: index 0 shows "1.5x" and stands for
            // 1.5f, index 2 shows "3x" and stands for 3f. Both arrays must keep the same length
            // and order.
            options.SpeedupAmountOption.FloatValues = new[] { 1.5f, 2f, 3f };
            options.ScreenModeOption = MenuCarousel<CarouselOptionsInt>("ScreenMode", t, "Menu/Options/fullscreen", "Menu/Options/borderless", "Menu/Options/windowed");
            options.VignetteIntensity = MenuCarousel<CarouselOptionsInt>("Vignette", t, "Menu/Options/off", "Menu/Options/low", "Menu/Options/high");
            options.ControlTypeOption = MenuCarousel<CarouselOptionsInt>("ControllerType", t, "Auto", "Xbox", "PlayStation", "Switch");
            options.BatterySavingMode = MenuCarousel<CarouselOptionsBoolean>("BatterySaving", t, "Menu/Options/off", "Menu/Options/on");
            options.AnimateButtonPrompts = MenuCarousel<CarouselOptionsInt>("ButtonPrompts", t, "Menu/Options/off", "Menu/Options/static", "Menu/Options/animated");
            options.UseHardwareCursor = MenuCarousel<CarouselOptionsBoolean>("HardwareCursor", t, "Menu/Options/off", "Menu/Options/on");
            // The ternary picks the callback at build time. With pause given, slider changes go to
            // the pause menu; with null, they go to the options menu's own handler.
            options.BgmSlider = VolumeSlider("BgmSlider", t, pause != null ? pause.UpdateBGMVol : options.UpdateBGMVol);
            options.SfxSlider = VolumeSlider("SfxSlider", t, pause != null ? pause.UpdateSFXVol : options.UpdateSfxVol);
            // The BGM slider is the first selectable, so it takes the initial selection when the
            // menu opens.
            options.firstSelectable = options.BgmSlider.gameObject;
            options.ResolutionOptions = ResolutionRow(t, options.BgmSlider);

            // The language select gets its arrows, its text and a warning object as children. The
            // arrows are built with no listener here.
            LanguageSelect language = Ui<LanguageSelect>("Language", t);
            language.leftArrow = Button("LanguageLeft", language.transform, null);
            language.rightArrow = Button("LanguageRight", language.transform, null);
            language.languageText = Ui<TextMeshProUGUI>("LanguageText", language.transform);
            language.warningText = Ui<TextMeshProUGUI>("LanguageWarning", language.transform).gameObject;

            // Accept and cancel come last, after every option the menu can save or revert.
            Button("OptionsAccept", t, options.AcceptOptions);
            Button("OptionsCancel", t, options.CancelOptions);
            return options;
        }

        private static T MenuCarousel<T>(string name, Transform parent, params string[] items) where T : CarouselOptions
        {
            // Each carousel's parts are named from its name: "Vsync" yields the children
            // "VsyncLeft", "VsyncRight" and "VsyncText", wired into the private fields _leftArrow,
            // _rightArrow and _optionText.
            T carousel = Ui<T>(name, parent);
            Wire(carousel, "_leftArrow", Button(name + "Left", carousel.transform, null));
            Wire(carousel, "_rightArrow", Button(name + "Right", carousel.transform, null));
            Wire(carousel, "_optionText", Ui<TextMeshProUGUI>(name + "Text", carousel.transform));
            // The translatable flag is derived from the text alone: "Menu/Options/on" contains "/"
            // and gives true, while "PlayStation" and "2x" give false.
            carousel.textItems = Array.ConvertAll(items, item => new CarouselTextItem { item = item, isTranslatable = item.Contains("/") });
            return carousel;
        }

        /// <summary>A volume slider: moved by the axis while selected, it shows its percentage.</summary>
        private static Slider VolumeSlider(string name, Transform parent, UnityAction<float> onChanged)
        {
            // Both volume sliders are built here, one for BGM and one for SFX.
            Slider slider = Ui<Slider>(name, parent);
            var axis = slider.gameObject.AddComponent<SliderOption>();
            axis.slider = slider;
            axis.minValue = 0.001f;
            var percent = Ui<TextMeshProUGUI>(name + "Percent", slider.transform).gameObject.AddComponent<SetAudioPercentage>();
            percent.multiplier = 1;
            // The caller's handler is added before the percentage text's handler. Both receive the
            // same float on each change.
            slider.onValueChanged.AddListener(onChanged);
            slider.onValueChanged.AddListener(percent.SetPercentageText);
            return slider;
        }

        /// <summary>How to play: a modal of pages with the page counter, previous, next and close.</summary>
        private static void HowToPlay(Transform parent, Transform menuButtons)
        {
            var controller = Inactive<HowToPlayController>("HowToPlay", parent);
            GameObject modal = MenuPanel("HowToPlayModal", controller.transform);
            modal.SetActive(false);
            controller.howToPlayContainer = modal;
            // There is one page per entry of Content.HowToPlayPages. Each page is a text whose
            // Localize term is that entry, and an empty array gives a modal with no pages.
            controller.pages = new GameObject[Content.HowToPlayPages.Length];
            for (int i = 0; i < controller.pages.Length; i++)
            {
                // Page names are one-based: index 0 becomes "HowToPlayPage1".
                var page = Ui<TextMeshProUGUI>("HowToPlayPage" + (i + 1), modal.transform);
                page.gameObject.AddComponent<I2.Loc.Localize>().Term = Content.HowToPlayPages[i];
                controller.pages[i] = page.gameObject;
            }
            controller.pageText = Ui<TextMeshProUGUI>("HowToPlayPageCount", modal.transform);
            controller.prevButton = Button("HowToPlayPrevious", modal.transform, controller.PrevButtonClicked).gameObject;
            controller.nextButton = Button("HowToPlayNext", modal.transform, controller.NextButtonClicked).gameObject;
            Button("HowToPlayClose", modal.transform, controller.CloseModal);
            controller.gameObject.SetActive(true);
            // The opening button goes into the main menu's buttons, not into the modal, so it
            // stays reachable while the modal is hidden.
            Button("HowToPlayButton", menuButtons, controller.ShowModal);
        }

        /// <summary>
        /// The encyclopedia: a book beside the main menu that the camera pans to. Its menu opens the achievements,
        /// the bestiary and the run history; the close button goes back to the menu; the class tabs above show the
        /// runs and wins of all classes or of the chosen class.
        /// </summary>
        private static void Encyclopedia(Transform parent, PlayButton play)
        {
            var manager = Inactive<EncirclepediaManager>("Encirclepedia", parent);
            manager.cam = UnityEngine.Camera.main;
            // The book's anchor is an empty child placed at world x = 30, off to the side of the
            // menu, and it is handed to the manager as encirclepediaPosition.
            manager.encirclepediaPosition = MenuPanel("EncirclepediaPosition", manager.transform).transform;
            manager.encirclepediaPosition.position = new Vector3(30f, 0f);
            manager.mainCanvasGroup = play._mainCanvasGroup;
            manager.buttonParent = play.buttonParent.gameObject;
            manager.encirclepediaBgm = Content.EncirclepediaMusic;
            GameObject book = MenuPanel("EncirclepediaBook", manager.transform);
            // The book's local position is (0, 12) under the manager object, not under the anchor.
            book.transform.localPosition = new Vector3(0f, 12f);
            manager.encirclepedia = book;

            Button close = Button("EncirclepediaClose", book.transform, manager.ShowMenu);
            // The close button's input mapper is fetched again at the Achievements call. The
            // button starts hidden and goes to the manager as closeButton.
            close.gameObject.AddComponent<MapButtonToInput>();
            close.gameObject.SetActive(false);
            manager.closeButton = close.gameObject;

            manager.menu = MenuPanel("EncirclepediaMenu", book.transform);
            manager.firstButton = Button("AchievementsButton", manager.menu.transform, manager.ShowAchievements);
            Button("BestiaryButton", manager.menu.transform, manager.ShowBestiary);
            // Only the run history button is kept by the manager (runSummaryList); the bestiary
            // and back buttons are not stored.
            manager.runSummaryList = Button("RunHistoryButton", manager.menu.transform, manager.ShowRunSummaryList);
            Button("EncirclepediaBack", manager.menu.transform, manager.HideEncirclopedia);
            var completion = Ui<TextMeshProUGUI>("AchievementsCompletion", manager.menu.transform).gameObject.AddComponent<AchievementsCompletionTracker>();
            completion.database = Content.AchievementDatabase;
            // The grayscale effect sits on the completion tracker's own object and is stored as
            // its backgroundGrayscale.
            completion.backgroundGrayscale = completion.gameObject.AddComponent<UIEffect>();

            var progress = Ui<OverallProgressManager>("OverallProgress", book.transform);
            progress.classInfoList = Content.ClassInfos;
            progress.classTabPrefab = Content.ClassTabPrefab;
            progress.classTabParent = MenuPanel("ClassTabs", progress.transform).transform;
            progress.runsHeaderText = Ui<TextMeshProUGUI>("RunsHeader", progress.transform);
            progress.totalRunsText = Ui<TextMeshProUGUI>("TotalRuns", progress.transform);
            progress.winsText = Ui<TextMeshProUGUI>("Wins", progress.transform);
            manager.overallProgressManager = progress;
            manager.overallProgressContainer = progress.gameObject;

            // The three sections are built under the book and handed to the manager before it is
            // activated. Each section method leaves its object inactive.
            manager.achievementsParent = Achievements(book.transform, close.GetComponent<MapButtonToInput>());
            manager.bestiary = Bestiary(book.transform, close.gameObject);
            manager.runSummaryListParent = RunHistory(book.transform);
            manager.gameObject.SetActive(true);
            Button("EncirclepediaButton", play.buttonParent, manager.ShowEncirclopedia);
        }

        /// <summary>The achievements' pages (icons greyed while locked) and the detail of one.</summary>
        private static GameObject Achievements(Transform book, MapButtonToInput closeButton)
        {
            var achievements = Ui<EncirclepediaAchievementsManager>("Achievements", book);
            // The carousel goes onto the achievements object itself, 12 icons a page, and its
            // return value is not kept here (the bestiary stores its carousel).
            MenuCarousel(achievements.gameObject, "Achievements", 12);
            achievements.leftPageContainer = MenuPanel("AchievementsLeftPage", achievements.transform);
            achievements.rightPageContainer = MenuPanel("AchievementsRightPage", achievements.transform);
            achievements.achievementIconPrefab = Content.AchievementIconPrefab;
            achievements.achDb = Content.AchievementDatabase;

            var detail = Ui<AchievementIconBig>("AchievementDetail", achievements.transform);
            detail.nameText = Ui<TextMeshProUGUI>("AchievementDetailName", detail.transform);
            detail.titleGrayscale = detail.nameText.gameObject.AddComponent<UIEffect>();
            detail.descriptionText = Ui<TextMeshProUGUI>("AchievementDetailDescription", detail.transform);
            detail.image = Ui<Image>("AchievementDetailImage", detail.transform);
            detail.achievementGrayscale = detail.image.gameObject.AddComponent<UIEffect>();
            detail.frameGrayscale = Ui<UIEffect>("AchievementDetailFrame", detail.transform);
            detail.checkMark = Ui<Image>("AchievementDetailCheck", detail.transform);
            detail.mainCloseButton = closeButton;
            // Closing the detail only deactivates its object; nothing else is called.
            Button("AchievementDetailClose", detail.transform, () => detail.gameObject.SetActive(false));
            detail.gameObject.SetActive(false);
            achievements.viewAchievementOverlay = detail;
            achievements.gameObject.SetActive(false);
            return achievements.gameObject;
        }

        /// <summary>The bestiary's pages of enemies (named once met) and the detail of one.</summary>
        private static GameObject Bestiary(Transform book, GameObject closeButton)
        {
            var bestiary = Ui<BestiaryManager>("Bestiary", book);
            bestiary.bestiaryCarousel = MenuCarousel(bestiary.gameObject, "Bestiary", 12);
            bestiary.leftPageContainer = MenuPanel("BestiaryLeftPage", bestiary.transform);
            bestiary.rightPageContainer = MenuPanel("BestiaryRightPage", bestiary.transform);
            bestiary.closeButton = closeButton;
            bestiary.bestiaryIconPrefab = Content.BestiaryIconPrefab;

            var detail = Ui<BestiaryEnemyDetail>("BestiaryDetail", bestiary.transform);
            // SceneParts fills every still-unset public object or component field of the detail
            // with a named child. A TextMeshProUGUI field named nameText would get the child
            // "BestiaryDetailNameText". The close button is added only after this step.
            SceneParts(detail, "BestiaryDetail");
            Button("BestiaryDetailClose", detail.transform, bestiary.CloseOverlay);
            detail.gameObject.SetActive(false);
            bestiary.viewBestiaryEntryOverlay = detail;
            bestiary.gameObject.SetActive(false);
            return bestiary.gameObject;
        }

        /// <summary>
        /// The run history: a line per saved run, newest first (a line shows its run's details), and the button that
        /// turns the book to the details.
        /// </summary>
        private static GameObject RunHistory(Transform book)
        {
            var history = Ui<RunSummaryList>("RunHistory", book);
            history.runSummaryLinePrefab = Content.RunSummaryLinePrefab;
            history.runSummaryLineContainer = MenuPanel("RunHistoryLines", history.transform).transform;
            // The cast holds because MenuPanel always creates its object with a RectTransform.
            history.menuBook = (RectTransform)MenuPanel("RunHistoryBook", history.transform).transform;
            // A line's details are the run summary's statistics page.
            MakeRunSummaryPrefabs();
            // MakeRunSummaryPrefabs runs first, then RunStatistics builds the details under the
            // menu book.
            history.runStatsDetails = RunStatistics(history.menuBook);
            history.classInfos = Content.ClassInfos;
            history.moveCameraButton = Button("RunHistoryTurnPage", history.transform, null);
            // The turn-page button's input mapper is bound to the "MenuTabRight" action through
            // its private field.
            Wire(history.moveCameraButton.gameObject.AddComponent<MapButtonToInput>(), "_rewiredAction", "MenuTabRight");
            history.moveCameraText = Ui<TextMeshProUGUI>("RunHistoryTurnPageText", history.moveCameraButton.transform);
            history.moveCameraText.text = ">";
            history.rightPageMapping = Content.Asset<ControllerIconMapping>("MenuTabRightIcon");
            history.leftPageMapping = Content.Asset<ControllerIconMapping>("MenuTabLeftIcon");
            history.buttonGraphicMapper = Ui<Image>("RunHistoryTurnPageIcon", history.moveCameraButton.transform).gameObject.AddComponent<ButtonGraphicMapper>();
            // The icon starts with the right-page mapping, matching the ">" label set above. Both
            // mappings are new, empty ControllerIconMapping assets.
            history.buttonGraphicMapper._controllerIconMapping = history.rightPageMapping;
            history.gameObject.SetActive(false);
            return history.gameObject;
        }

        /// <summary>
        /// The loadout editor in the run helper's loadout screen: the buttons of its base panel, and the orb and
        /// relic editors (starting items with their counts, the catalogue by rarity, accept and cancel).
        /// </summary>
        private static void LoadoutEditor(PeglinUI.LoadoutManager.LoadoutManager loadout)
        {
            // The base panel and the two editor panels are read from the loadout manager, not
            // created here, so they must already be set: a null one throws NullReferenceException
            // on this first access.
            Transform basePanel = loadout.loadoutBasePanel.transform;
            loadout.editOrbsButton = Button("EditOrbsButton", basePanel, loadout.MoveToOrbEditor).gameObject;
            Button("EditRelicsButton", basePanel, loadout.MoveToRelicEditor);
            Button("DefaultLoadoutButton", basePanel, loadout.DefaultLoadout);
            Button("LoadoutCancel", basePanel, loadout.Cancel);

            LoadoutEditorOrbs orbs = loadout.orbLoadoutEditorPanel;
            orbs.orbDeckContainer = MenuPanel("StartingOrbItems", orbs.transform);
            // The starting-item containers get their own SelectableObjectContainer. The catalogue
            // carousels below get one from MenuCarousel because they are navigable.
            orbs.orbDeckContainer.AddComponent<SelectableObjectContainer>();
            // The starting items show 5 per page and are not navigable; the catalogue shows 10 per
            // page and is.
            orbs.startingOrbsCarousel = MenuCarousel(MenuPanel("StartingOrbItemCarousel", orbs.transform), "StartingOrbItems", 5);
            orbs.orbCatalogContainer = MenuPanel("OrbCatalog", orbs.transform);
            orbs.orbCatalogCarousel = MenuCarousel(MenuPanel("OrbCatalogCarousel", orbs.transform), "OrbCatalog", 10, true);
            orbs.orbDeckItemPrefab = Content.OrbItemPrefab;
            orbs.orbCatalogIconPrefab = Content.LoadoutIconPrefab;
            Button("OrbEditorAccept", orbs.transform, orbs.SaveOrbLoadout);
            Button("OrbEditorCancel", orbs.transform, orbs.Cancel);

            LoadoutEditorRelics relics = loadout.relicLoadoutEditorPanel;
            relics.startingRelicsContainer = MenuPanel("StartingRelicItems", relics.transform);
            relics.startingRelicsContainer.AddComponent<SelectableObjectContainer>();
            relics.startingRelicsCarousel = MenuCarousel(MenuPanel("StartingRelicItemCarousel", relics.transform), "StartingRelicItems", 5);
            relics.relicPoolContainer = MenuPanel("RelicCatalog", relics.transform);
            relics.relicLibraryCarousel = MenuCarousel(MenuPanel("RelicCatalogCarousel", relics.transform), "RelicCatalog", 10, true);
            // The orb and relic catalogues share one icon prefab (Content.LoadoutIconPrefab).
            relics.relicIcon = Content.LoadoutIconPrefab;
            relics.relicLoadoutItem = Content.RelicItemPrefab;
            Button("RelicEditorAccept", relics.transform, relics.SaveRelicLoadout);
            Button("RelicEditorCancel", relics.transform, relics.Cancel);
        }

        /// <summary>An image carousel on the object: its page arrows and category title; navigable ones hold their selection.</summary>
        private static ImageCarousel MenuCarousel(GameObject go, string name, int perPage, bool navigable = false)
        {
            // This overload adds the carousel to the given object rather than to a new child. Its
            // arrows and category text become children named from name, such as "BestiaryUp".
            var carousel = go.AddComponent<ImageCarousel>();
            carousel.objectsPerPage = perPage;
            carousel.navigableIcons = navigable;
            carousel.upArrow = Button(name + "Up", go.transform, null);
            carousel.downArrow = Button(name + "Down", go.transform, null);
            carousel.categoryText = Ui<TextMeshProUGUI>(name + "Category", go.transform);
            // Only navigable carousels get a SelectableObjectContainer on their object.
            if (navigable)
            {
                go.AddComponent<SelectableObjectContainer>();
            }
            return carousel;
        }

        /// <summary>An empty UI object.</summary>
        private static GameObject MenuPanel(string name, Transform parent)
        {
            // The RectTransform is added at creation, and SetParent with false keeps its local
            // values rather than its world position.
            var go = new GameObject(name, typeof(RectTransform));
            go.transform.SetParent(parent, false);
            return go;
        }

        /// <summary>
        /// The scene's parts of a component that shows a record: each of its unset UI fields (an object or a
        /// component) gets a child of that kind, named after the field.
        /// </summary>
        private static void SceneParts(Component owner, string prefix)
        {
            // GetFields with Public | Instance also returns public fields the component inherits,
            // so they are filled too.
            foreach (FieldInfo field in owner.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public))
            {
                bool part = field.FieldType == typeof(GameObject) || typeof(Component).IsAssignableFrom(field.FieldType);
                // A field is skipped unless it is a GameObject or Component type. A field already
                // holding an object is kept: the cast to UnityEngine.Object makes the != use
                // Unity's null check.
                if (!part || field.GetValue(owner) as Object != null)
                {
                    continue;
                }
                // The child is named with the prefix and the field name capitalised: prefix
                // "BestiaryDetail" and field "image" give "BestiaryDetailImage".
                GameObject child = MenuPanel(prefix + char.ToUpperInvariant(field.Name[0]) + field.Name.Substring(1), owner.transform);
                // A GameObject field takes the child itself; a component field takes a new
                // component of the field's exact type, added to the child.
                field.SetValue(owner, field.FieldType == typeof(GameObject) ? child : (object)child.AddComponent(field.FieldType));
            }
        }
    }
}
