// The start of a run: the main menu's run configuration (character select, difficulty, the loadout manager with
// its seed editor, the start button) and the "PostMainMenu" scene, where GameInit sets the run up and offers
// the first relic before the run goes on to the map.
using Currency;
using I2.Loc;
using PeglinUI;
using PeglinUI.ControllerSupport;
using PeglinUI.LoadoutManager;
using PeglinUI.MainMenu;
using PeglinUI.MainMenu.Cruciball;
using PeglinUI.OrbDisplay;
using PeglinUI.PostBattle;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Host
{
    public static partial class Scenes
    {
        /// <summary>
        /// The main menu's loadout manager. The menus add the loadout editor to it: its edit buttons under
        /// loadoutBasePanel (editOrbsButton), and the fields of the two editor panels (orbLoadoutEditorPanel,
        /// relicLoadoutEditorPanel), which are here from the start because its Awake subscribes to them.
        /// </summary>
        internal static PeglinUI.LoadoutManager.LoadoutManager LoadoutManager;

        static partial void RegisterRunStart()
        {
            SceneBuilders.Register("PostMainMenu", BuildPostMainMenu);
        }

        static partial void BuildRunConfig(Canvas canvas, PlayButton play, CanvasGroup runConfig)
        {
            // The characters stand on the main menu from the start; the controller spawns them once the
            // achievements are loaded. What chooses and starts a run waits, inactive, in the run config.
            var select = Inactive<CharacterSelectController>("CharacterSelect", null);
            select.characterSelectPrefabs = new[] { Content.PeglinCharacter, Content.BalladinCharacter };
            CanvasGroup selectPanel = Ui<CanvasGroup>("CharacterSelectPanel", runConfig.transform);
            select.leftArrow = Button("ClassLeft", selectPanel.transform, select.ScrollClassLeft);
            select.rightArrow = Button("ClassRight", selectPanel.transform, select.ScrollClassRight);
            select.gameObject.SetActive(true);
            Button("RunConfigBack", selectPanel.transform, play.ReturnFromCharacterSelect);
            ClassInfoPanel(selectPanel.transform, select);

            // The loadout manager sits in the run config, so that its Awake and OnEnable run when it opens.
            var loadout = Inactive<PeglinUI.LoadoutManager.LoadoutManager>("LoadoutManager", runConfig.transform);
            LoadoutManager = loadout;
            loadout.cam = UnityEngine.Camera.main;
            loadout.loadoutImagePrefab = Content.LoadoutIconPrefab;
            loadout.characterSelectController = select;
            loadout.characterSelectCanvasGroup = selectPanel;
            loadout.ClassLoadouts = Content.ClassLoadouts;
            Wire(loadout, "_availableOrbs", Content.OrbPool);
            Wire(loadout, "_globalRelics", Content.GlobalRelics);
            Wire(loadout, "_relicManager", Content.RelicManager);
            Wire(loadout, "_deckManager", Content.DeckManager);
            Wire(loadout, "_cruciballManager", Content.CruciballManager);
            loadout.customLoadoutWarning = Panel("CustomLoadoutWarning", selectPanel.transform);
            loadout.customLoadoutWarning.SetActive(false);

            CruciballParticleToggle particles = play.CruciballParticleSystem;
            particles.gameObject.AddComponent<ParticleSystem>();
            loadout.CruciballParticleSystem = particles;
            CruciballLevelSelector selector = BuildCruciballSelector(selectPanel.transform, select, particles);
            particles.CruciballLevelSelector = selector;
            selector.customLoadoutButton = Button("CustomLoadoutButton", selectPanel.transform, loadout.MoveToLoadoutSelection);
            // The start is split in two: the loadout manager hands the starting orbs and relics to the run, then
            // the play button confirms the run's configuration and loads the next scene.
            selector.playButton = Button("StartRunButton", selectPanel.transform, loadout.SetupDataForNewGame);
            selector.playButton.onClick.AddListener(play.ConfirmRunConfigAndStartGame);
            selector.gameObject.SetActive(true);

            BuildLoadoutScreen(loadout, runConfig.transform);
            loadout.gameObject.SetActive(true);
        }

        /// <summary>The difficulty wheel: its own canvas group (which it fades), the toggle, the arrows and the level.</summary>
        private static CruciballLevelSelector BuildCruciballSelector(Transform parent, CharacterSelectController select, CruciballParticleToggle particles)
        {
            CanvasGroup wheel = Ui<CanvasGroup>("CruciballWheel", parent);
            wheel.alpha = 0f;
            var selector = Inactive<CruciballLevelSelector>("CruciballSelector", wheel.transform);
            selector.cruciballManager = Content.CruciballManager;
            selector.characterSelectController = select;
            selector.cruciballParticleToggle = particles;
            selector.cruciballToggleButton = Button("CruciballToggle", parent, selector.ToggleCruciballActive);
            Ui<TextMeshProUGUI>("CruciballToggleText", selector.cruciballToggleButton.transform).text = "Cruciball";
            // The arrows show only once the wheel opens on a class with a completed level.
            selector.lowerLevelButton = Button("CruciballLower", wheel.transform, selector.LowerCruciballLevel);
            selector.raiseLevelButton = Button("CruciballRaise", wheel.transform, selector.RaiseCruciballLevel);
            selector.lowerLevelButton.gameObject.SetActive(false);
            selector.raiseLevelButton.gameObject.SetActive(false);
            selector.currentLevelDescText = Ui<TextMeshProUGUI>("CruciballLevelText", wheel.transform);
            selector.cruciballCompleteOverlay = Ui<Image>("CruciballCompleteOverlay", wheel.transform);
            selector.cruciballSliceContainer = Panel("CruciballSlices", selector.transform);
            selector.cruciballCompletedSlices = new Image[global::Cruciball.CruciballManager.NUM_CRUCIBALL_LEVELS];
            selector.cruciballDescriptionKeys = new string[global::Cruciball.CruciballManager.NUM_CRUCIBALL_LEVELS];
            for (int i = 0; i < selector.cruciballCompletedSlices.Length; i++)
            {
                selector.cruciballCompletedSlices[i] = Ui<Image>("CruciballSlice" + (i + 1), selector.cruciballSliceContainer.transform);
                selector.cruciballDescriptionKeys[i] = "cruciball_level_" + (i + 1);
            }
            var number = Inactive<CruciballNumberDisplayManager>("CruciballNumber", wheel.transform);
            number.DigitOne = Ui<Image>("CruciballDigitOne", number.transform).gameObject;
            number.DigitTwo = Ui<Image>("CruciballDigitTwo", number.transform).gameObject;
            number.NumberSprites = new Sprite[10];
            for (int i = 0; i < 10; i++)
            {
                number.NumberSprites[i] = Content.BlankSprite("digit_" + i);
            }
            number.gameObject.SetActive(true);
            selector.CruciballNumberDisplay = number;
            return selector;
        }

        /// <summary>
        /// The loadout screen: the starting orbs and relics, the seed (its display and its editor) and the way back
        /// to the character select. The loadout editor's buttons and panels are the menus' part.
        /// </summary>
        private static void BuildLoadoutScreen(PeglinUI.LoadoutManager.LoadoutManager loadout, Transform runConfig)
        {
            CanvasGroup screen = Ui<CanvasGroup>("LoadoutScreen", runConfig);
            screen.gameObject.SetActive(false);
            loadout.loadoutBaseDisplayCanvasGroup = screen;
            loadout.loadoutBasePanel = Panel("LoadoutBasePanel", screen.transform);
            Transform basePanel = loadout.loadoutBasePanel.transform;
            loadout.orbImagesContainer = Ui<HorizontalLayoutGroup>("StartingOrbIcons", basePanel);
            loadout.orbImagesCarousel = Carousel("StartingOrbCarousel", basePanel);
            loadout.relicImagesContainer = Ui<HorizontalLayoutGroup>("StartingRelicIcons", basePanel);
            loadout.relicImagesCarousel = Carousel("StartingRelicCarousel", basePanel);
            loadout.orbLoadoutEditorPanel = Inactive<LoadoutEditorOrbs>("OrbLoadoutEditor", screen.transform);
            loadout.relicLoadoutEditorPanel = Inactive<LoadoutEditorRelics>("RelicLoadoutEditor", screen.transform);
            Button("SeedButton", basePanel, loadout.MoveToSeedEditor);
            Button("LoadoutConfirm", basePanel, loadout.ReturnFromLoadoutSelection);

            var display = Inactive<SeedDisplay>("SeedDisplay", basePanel);
            display.seedSymbolsImageData = Content.SeedSymbols;
            display.seedSymbolImages = new Image[PeglinUtils.SeedUtils.NUMBER_OF_DIGITS_IN_SEED];
            for (int i = 0; i < display.seedSymbolImages.Length; i++)
            {
                display.seedSymbolImages[i] = Ui<Image>("SeedDisplaySymbol" + (i + 1), display.transform);
            }
            loadout.seedDisplay = display;

            var popup = Inactive<SeedInputPopup>("SeedInputPopup", screen.transform);
            popup.loadoutBasePanel = loadout.loadoutBasePanel;
            popup.seedDisplay = display;
            popup.copyPasteText = Ui<TextMeshProUGUI>("SeedCopyPasteText", popup.transform);
            popup.copyKey = "Menu/seed_copied";
            popup.pasteKey = "Menu/seed_pasted";
            for (int i = 1; i <= PeglinUtils.SeedUtils.NUMBER_OF_DIGITS_IN_SEED; i++)
            {
                var picker = Ui<SeedSymbolPicker>("SeedSymbol" + i, popup.transform);
                picker.symbol = Ui<Image>("SeedSymbolImage" + i, picker.transform);
                picker.selectedIndicator = Panel("SeedSymbolSelected" + i, picker.transform);
                picker.seedSymbolsImageData = Content.SeedSymbols;
                Button("SeedUp" + i, picker.transform, picker.IncrementSymbol);
                Button("SeedDown" + i, picker.transform, picker.DecrementSymbol);
            }
            Button("SetSeedButton", popup.transform, popup.SetSeed);
            Button("ResetSeedButton", popup.transform, popup.ResetSeed);
            loadout.seedInputPopup = popup;
        }

        private static ImageCarousel Carousel(string name, Transform parent)
        {
            ImageCarousel carousel = Ui<ImageCarousel>(name, parent);
            carousel.upArrow = Button(name + "Up", carousel.transform, null);
            carousel.downArrow = Button(name + "Down", carousel.transform, null);
            carousel.categoryText = Ui<TextMeshProUGUI>(name + "Category", carousel.transform);
            return carousel;
        }

        /// <summary>An empty UI object.</summary>
        private static GameObject Panel(string name, Transform parent)
        {
            var go = new GameObject(name, typeof(RectTransform));
            go.transform.SetParent(parent, false);
            return go;
        }

        /// <summary>
        /// The scene after the main menu: GameInit sets the run up (the seed, the relic pools, the deck) and offers
        /// three relics: a relic's button chooses it, the confirm button adds it, the skip button goes on without.
        /// </summary>
        private static void BuildPostMainMenu()
        {
            Camera();
            AddTooltipManager();
            var init = Inactive<GameInit>("GameInit", null);
            init.playerHealth = Content.PlayerHealth;
            init.maxPlayerHealth = Content.PlayerMaxHealth;
            Wire(init, "_cruciballManager", Content.CruciballManager);
            Wire(init, "_initialDeck", Content.StartingDeck);
            Wire(init, "_deckManager", Content.DeckManager);
            Wire(init, "_relicManager", Content.RelicManager);
            Wire(init, "_secretSeedManager", Content.SecretSeedManager);
            Wire(init, "LoadData", Content.LoadMapData);

            Canvas canvas = Ui<Canvas>("ChooseRelicCanvas", null);
            canvas.gameObject.AddComponent<CanvasGroup>().alpha = 0f;
            canvas.gameObject.AddComponent<GraphicRaycaster>();
            Wire(init, "_chooseRelicCanvas", canvas.gameObject);
            var icons = new RelicIcon[3];
            for (int i = 0; i < icons.Length; i++)
            {
                int index = i;
                Button choice = Button("RelicChoice" + (i + 1), canvas.transform, () => init.ChooseRelic(index));
                choice.transform.localPosition = new Vector3((i - 1) * 200f, 200f, 0f);
                icons[i] = Ui<Image>("RelicChoiceIcon" + (i + 1), choice.transform).gameObject.AddComponent<RelicIcon>();
            }
            Wire(init, "_chooseRelicIcons", icons);
            Button("SkipRelicButton", canvas.transform, init.SkipRelicButton);
            Wire(init, "_upgradeConfirmationRelic", RelicConfirmation(canvas.transform, init));
            init.gameObject.SetActive(true);
        }

        /// <summary>The panel that shows the chosen relic, with the button that adds it.</summary>
        private static UpgradeConfirmationRelic RelicConfirmation(Transform parent, GameInit init)
        {
            GameObject panel = Panel("RelicConfirmation", parent);
            panel.SetActive(false);
            var confirmationBase = panel.AddComponent<UpgradeConfirmationBase>();
            var confirmation = panel.AddComponent<UpgradeConfirmationRelic>();
            panel.AddComponent<SubMenuControllerConnection>();
            confirmationBase.relicManager = Content.RelicManager;
            confirmationBase.deckManager = Content.DeckManager;
            confirmationBase.cruciballManager = Content.CruciballManager;
            confirmationBase.itemImage = Ui<Image>("RelicConfirmationImage", panel.transform);
            confirmationBase.confirmationButton = Button("ConfirmRelicButton", panel.transform, init.AddRelic);
            confirmationBase.confirmationButton.gameObject.AddComponent<UpgradeOption>();
            confirmationBase.confirmationText = Localized("ConfirmRelicText", confirmationBase.confirmationButton.transform);
            var keywords = Ui<TooltipKeywordDescriptions>("RelicKeywords", panel.transform);
            Wire(keywords, "_keywordDescriptionMapping", new KeywordDescriptionPair[0]);
            confirmationBase.keywordDescriptions = keywords;
            // The price shows only for a relic that costs gold: its panel starts hidden.
            GameObject goldPanel = Panel("RelicGold", panel.transform);
            goldPanel.SetActive(false);
            confirmationBase.goldText = Ui<TextMeshProUGUI>("RelicGoldText", goldPanel.transform).gameObject.AddComponent<SimpleCostText>();
            confirmation.relicName = Localized("RelicName", panel.transform).GetComponent<TextMeshProUGUI>();
            confirmation.relicDescription = Localized("RelicDescription", panel.transform).GetComponent<TextMeshProUGUI>();
            return confirmation;
        }

        private static Localize Localized(string name, Transform parent)
        {
            return Ui<TextMeshProUGUI>(name, parent).gameObject.AddComponent<Localize>();
        }

        /// <summary>
        /// The tooltips' canvas, kept across scenes once made (as a copy in a later scene would destroy itself); the
        /// relic confirmation hides its tooltips when it opens.
        /// </summary>
        public static void AddTooltipManager()
        {
            if (TooltipManager.Instance != null)
            {
                return;
            }
            GameObject tooltips = Ui<Canvas>("TooltipCanvas", null).gameObject;
            tooltips.SetActive(false);
            tooltips.tag = "TooltipCanvas";
            var manager = tooltips.AddComponent<TooltipManager>();
            Wire(manager, "_tooltipPrefab", Content.TooltipPrefab);
            Wire(manager, "_tooltipRelicPrefab", Content.TooltipPrefab);
            Wire(manager, "_tooltipStatusEffectsPrefab", Content.TooltipPrefab);
            tooltips.SetActive(true);
        }
    }
}
