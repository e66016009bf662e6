// The rooms between battles: the text scenario, the treasure, the shop and the peg minigame. Each room ends with
// the navigation shot of NavOnlyController (or the minigame's own): `press Confirm` fires the navigation orb, and
// `enter NavigationOrb(Clone) <slot>` picks the next map node (Slot0 the first child, Slot4 the last).
using Battle;
using Currency;
using I2.Loc;
using LORVENEX.Scenarios;
using Peglin;
using Peglin.PegMinigame;
using PeglinUI;
using PeglinUI.ControllerSupport;
using PeglinUI.OrbDisplay;
using PeglinUI.PostBattle;
using PeglinUI.UIUtils;
using PixelCrushers.DialogueSystem;
using Scenarios;
using Scenarios.Shop;
using TMPro;
using UI;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Coffee.UIEffects;

namespace Host
{
    public static partial class Scenes
    {
        static partial void RegisterRooms()
        {
            SceneBuilders.Register("TextScenario", BuildTextScenario);
            SceneBuilders.Register("Treasure", BuildTreasure);
            SceneBuilders.Register("ShopScenario", BuildShopScenario);
            SceneBuilders.Register("PegMinigame", BuildPegMinigame);
        }

        /// <summary>
        /// The text scenario: the Dialogue Manager with its UI (the line, and a response button copied for each
        /// answer), the scenario that starts the map data's conversation, the relic offer, and the navigation.
        /// </summary>
        private static void BuildTextScenario()
        {
            Camera();
            Canvas canvas = Ui<Canvas>("ScenarioCanvas", null);
            AddTooltipManager();
            RoomHud(canvas);
            RoomPrediction();
            Transform navOrbStart = RoomPoint("NavOrbStart", new Vector3(0f, 4f));
            NavOnlyController nav = RoomNavigation(navOrbStart, false);
            GameObject playfield = RoomPlayfield();

            GameObject mainText = Ui<CanvasGroup>("MainText", canvas.transform).gameObject;
            var dialogueUI = Ui<StandardDialogueUI>("DialogueUI", mainText.transform);
            dialogueUI.subtitleText = Ui<TextMeshProUGUI>("SubtitleText", mainText.transform);
            dialogueUI.speakerNameText = Ui<TextMeshProUGUI>("SpeakerText", mainText.transform);
            GameObject template = RoomObject("ResponseTemplate", mainText.transform);
            template.AddComponent<Image>();
            template.AddComponent<Button>();
            Ui<TextMeshProUGUI>("Label", template.transform);
            dialogueUI.buttonTemplate = template.AddComponent<StandardUIResponseButton>();

            var interactions = RoomObject("TextScenarioInteractions", canvas.transform).AddComponent<TextScenarioInteractions>();
            interactions.relicManager = Content.RelicManager;
            interactions.mainText = mainText;
            interactions.relicPanel = RoomRelicChoices("ScenarioRelic", interactions.transform, 3);
            interactions.skipRelicButton = RewardOption("SkipRelic", interactions.transform, UpgradeOption.UpgradeType.SKIP);
            interactions.orbListPanel = RoomObject("OrbList", interactions.transform);
            interactions.upgradeConfirmationRelic = RelicPanel(interactions.transform);

            var scenario = Inactive<DialogueSystemScenario>("DialogueSystemScenario", null);
            scenario.navController = nav.gameObject;
            scenario.playfieldMouseDetection = playfield;
            scenario.navOrbSpawnTransform = navOrbStart;
            scenario.fullCurtain = Ui<Image>("FullCurtain", canvas.transform);
            scenario.fullCurtain.enabled = false;
            scenario.navCurtain = Ui<Image>("NavCurtain", canvas.transform);
            scenario.mainTextAnimatorCanvas = mainText.GetComponent<CanvasGroup>();
            scenario.textScenarioInteractions = interactions;
            scenario.relicManager = Content.RelicManager;
            scenario.debugPegboardFrame = Content.ScenarioPegboardFrame;
            scenario.inventoryView = DeckView(canvas, playfield);
            RoomDeath(canvas);

            var manager = Inactive<DialogueSystemController>("DialogueManager", null);
            manager.initialDatabase = Content.DialogueDatabase;
            manager.dialogueUI = dialogueUI;
            manager.eventTargets.Add(Content.DialogueInteractions);
            manager.eventTargets.Add(Content.DeckManager);
            manager.eventTargets.Add(Content.RelicManager);
            manager.eventTargets.AddRange(Content.Orbs);
            var events = manager.gameObject.AddComponent<DialogueSystemEvents>();
            events.conversationEvents.onConversationEnd.AddListener(_ => scenario.ConversationEnded());
            manager.gameObject.SetActive(true);

            RunSceneUi(canvas);
            RoomMapPreview(canvas);
            scenario.gameObject.SetActive(true);
        }

        /// <summary>
        /// The treasure: the chest (clicked, or `press UISubmit`; `press UICancel` skips), the relic popup of the
        /// battle's upgrade canvas in its relic-only form, and the navigation.
        /// </summary>
        private static void BuildTreasure()
        {
            Camera();
            Canvas canvas = Ui<Canvas>("TreasureCanvas", null);
            AddTooltipManager();
            RoomHud(canvas);
            RoomPrediction();
            NavOnlyController nav = RoomNavigation(RoomPoint("NavOrbStart", new Vector3(0f, 4f)), true);
            GameObject playfield = RoomPlayfield();
            GameObject board = RoomBoard("NavigationBoard");

            var chest = Inactive<ChestScenarioController>("Chest", null);
            chest.gameObject.AddComponent<AudioSource>();
            chest.gameObject.AddComponent<Animator>();
            chest.gameObject.AddComponent<SpriteRenderer>();
            chest.gameObject.AddComponent<BoxCollider2D>().size = new Vector2(3f, 3f);
            chest.relicManager = Content.RelicManager;
            ChestSounds(chest);
            chest.chestHighlight = RoomObject("ChestHighlight", chest.transform);
            // The navigation board's bombs, which the chest counts and removes once its area's bonus is had.
            chest.BombContainer = new GameObject("Bombs");
            foreach (Bomb bomb in Object.FindObjectsOfType<Bomb>())
            {
                bomb.transform.SetParent(chest.BombContainer.transform, true);
            }
            chest.clickTextContainer = Ui<TextMeshProUGUI>("ClickText", canvas.transform).gameObject;
            chest.relicGrantPopup = RoomRelicPopup(canvas);
            chest.navController = nav;
            chest.playfieldMouseDetection = playfield;
            chest.pegLayout = board;
            chest.navCurtain = Ui<Image>("NavCurtain", canvas.transform);
            chest.navCurtain.enabled = false;
            chest.skipButton = Button("SkipButton", canvas.transform, chest.Skip).GetComponent<Image>();
            Ui<TextMeshProUGUI>("SkipText", chest.skipButton.transform).gameObject.AddComponent<Localize>();
            DeckView(canvas, playfield);

            RunSceneUi(canvas);
            RoomMapPreview(canvas);
            chest.gameObject.SetActive(true);
        }

        /// <summary>
        /// The shop: the shop UI with its orb and relic offers (each a ShopItem from the shop item prefab), the
        /// orb and relic panels whose confirm buys the item, the exit button, and the navigation.
        /// </summary>
        private static void BuildShopScenario()
        {
            Camera();
            Canvas canvas = Ui<Canvas>("ShopCanvas", null);
            AddTooltipManager();
            RoomHud(canvas);
            RoomPrediction();
            NavOnlyController nav = RoomNavigation(RoomPoint("NavOrbStart", new Vector3(0f, 4f)), false);
            GameObject playfield = RoomPlayfield();
            GameObject board = RoomBoard("NavigationBoard");

            // The shop's frame moves in once the curtain is up; the offers (made while it is still hidden) and the
            // orb removal stand beside it.
            var shopUI = Ui<ShopUIMove>("ShopUI", canvas.transform);
            var shop = Inactive<ShopManager>("ShopManager", null);
            shop.orbContainer = Ui<RectTransform>("OrbOffers", canvas.transform).gameObject;
            shop.relicContainer = Ui<RectTransform>("RelicOffers", canvas.transform).gameObject;
            shop.fadeCurtain = Ui<Image>("ShopCurtain", canvas.transform);
            shop.shopUI = shopUI;
            shop.pegLayout = board;
            shop.removeOrbButton = RoomRemoveOrbButton(canvas.transform);
            shop.debugPegboardFrame = Content.ScenarioPegboardFrame;
            shop.navController = nav;
            shop.navCurtain = Ui<Image>("NavCurtain", canvas.transform);
            shop.navCurtain.enabled = false;
            shop.playfieldMouseDetector = playfield.GetComponent<PlayfieldMouseDetector>();
            shop.exitStoreButton = Button("ExitShop", shopUI.transform, shop.CloseStore);
            shop.upgradeConfirmationOrbInspect = OrbPanel(canvas.transform);
            shop.upgradeConfirmationRelic = RelicPanel(canvas.transform);
            shop.purchasablePrefab = Content.ShopItemPrefab;
            shop.relicManager = Content.RelicManager;
            shop.deckManager = Content.DeckManager;
            shop.cruicballManager = Content.CruciballManager;

            var controller = Inactive<ShopScenarioController>("ShopScenario", null);
            controller.curtain = Ui<Image>("IntroCurtain", canvas.transform);
            controller.shopUI = shopUI.gameObject;
            controller.gameObject.SetActive(true);
            DeckView(canvas, playfield);

            RunSceneUi(canvas);
            RoomMapPreview(canvas);
            shop.gameObject.SetActive(true);
        }

        /// <summary>
        /// The peg minigame: the manager builds the board, a slot (from the slot prefab) per reward and the orb;
        /// the reward's panel confirms it. Its second shot picks the next node from two slots of the same prefab.
        /// </summary>
        private static void BuildPegMinigame()
        {
            Camera();
            Canvas canvas = Ui<Canvas>("PegMinigameCanvas", null);
            AddTooltipManager();
            RoomHud(canvas);
            PredictionManager prediction = RoomPrediction();
            GameObject playfield = RoomPlayfield();

            var manager = Inactive<Peglin.PegMinigame.PegMinigameManager>("PegMinigameManager", null);
            Wire(manager, "_dynamicSlotPrefab", Content.DynamicSlotPrefab);
            Wire(manager, "_relicManager", Content.RelicManager);
            Wire(manager, "_navigationOrb", Content.NavigationOrb);
            Wire(manager, "_ballStartTransform", RoomPoint("BallStart", new Vector3(0f, 4f)));
            Wire(manager, "_upgradeConfirmationRelic", RelicPanel(canvas.transform));
            Wire(manager, "_upgradeConfirmationOrbInspect", OrbPanel(canvas.transform));
            Wire(manager, "_predictionManager", prediction);
            Wire(manager, "_playfieldMouseDetection", playfield);
            DeckView(canvas, playfield);
            RoomDeath(canvas);

            RunSceneUi(canvas);
            RoomMapPreview(canvas);
            manager.gameObject.SetActive(true);
        }

        /// <summary>A new inactive UI object, for parts that must be wired before they wake.</summary>
        private static GameObject RoomObject(string name, Transform parent)
        {
            var go = new GameObject(name, typeof(RectTransform));
            go.SetActive(false);
            go.transform.SetParent(parent, false);
            return go;
        }

        private static Transform RoomPoint(string name, Vector3 position)
        {
            var point = new GameObject(name).transform;
            point.position = position;
            return point;
        }

        /// <summary>The run's gold and the player's health, as the rooms show them (GoldText, HealthText).</summary>
        private static void RoomHud(Canvas canvas)
        {
            BattleHud(canvas);

            GameObject bar = RoomObject("HealthBar", canvas.transform);
            Wire(bar.AddComponent<UpdateSlider>(), "_slider", bar.AddComponent<Slider>());
            var health = bar.AddComponent<PlayerScenarioHealthBar>();
            health.playerHealth = Content.PlayerHealth;
            health.playerMaxHealth = Content.PlayerMaxHealth;
            health.healthText = Ui<TextMeshProUGUI>("HealthText", bar.transform);
            health._soInteractions = Content.DialogueInteractions;
            bar.SetActive(true);
        }

        /// <summary>The game over shown when the player's health reaches 0 outside a battle.</summary>
        private static void RoomDeath(Canvas canvas)
        {
            var death = Inactive<NonBattleDeathHandler>("NonBattleDeathHandler", null);
            death._playerHealth = Content.PlayerHealth;
            death.gameOverObject = RoomObject("GameOver", canvas.transform);
            GameOverMusic(death.gameOverObject);
            death.gameObject.SetActive(true);
        }

        private static PredictionManager RoomPrediction()
        {
            var prediction = Inactive<PredictionManager>("PredictionManager", null);
            Wire(prediction, "BounceIndicatorPrefab", Content.BounceIndicator);
            prediction.gameObject.SetActive(true);
            return prediction;
        }

        /// <summary>The board that the navigation shot falls through: the pegboard that the battles use.</summary>
        private static GameObject RoomBoard(string name)
        {
            var board = new GameObject(name);
            var loader = board.AddComponent<Loading.Pegboards.PegLayoutLoader>();
            loader.TryLoadPegLayout(new UnityEngine.AddressableAssets.AssetReference("Forest1"), board.transform);
            return board;
        }

        /// <summary>The play area's pointer detector, shown once the navigation orb can be aimed.</summary>
        private static GameObject RoomPlayfield()
        {
            GameObject playfield = RoomObject("PlayfieldMouseDetection", null);
            playfield.AddComponent<Image>();
            playfield.AddComponent<PlayfieldMouseDetector>();
            return playfield;
        }

        /// <summary>
        /// The navigation controller with its orb launcher and the slots that the shot falls into, named as the
        /// battle's: Slot0 and Slot1 lead to the first child, Slot3 and Slot4 to the last, Slot2 (in the centre)
        /// shows the one child's icon only.
        /// </summary>
        private static NavOnlyController RoomNavigation(Transform orbStart, bool active)
        {
            var nav = Inactive<NavOnlyController>("NavController", null);
            Wire(nav, "_relicManager", Content.RelicManager);
            Wire(nav, "_navigationOrb", Content.NavigationOrb);
            Wire(nav, "_ballStartTransform", orbStart);
            Wire(nav, "_leftSlotManager", Slots("LeftSlots", 0, 1));
            Wire(nav, "_centreSlotManager", Slots("CentreSlots", 2));
            Wire(nav, "_rightSlotManager", Slots("RightSlots", 3, 4));
            nav.gameObject.SetActive(active);
            return nav;
        }

        /// <summary>Relic buttons (name1, name2 ...), each an inspect option holding a RelicIcon, under a new panel.</summary>
        private static GameObject RoomRelicChoices(string name, Transform parent, int count)
        {
            GameObject panel = Ui<RectTransform>(name + "s", parent).gameObject;
            for (int i = 1; i <= count; i++)
            {
                Button button = RewardOption(name + i, panel.transform, UpgradeOption.UpgradeType.INSPECT_RELIC);
                GameObject icon = Ui<Image>("RelicIcon", button.transform).gameObject;
                icon.AddComponent<RelicIcon>();
            }
            panel.SetActive(false);
            return panel;
        }

        /// <summary>The relic panel (confirm button RelicConfirm, close RelicPanelClose).</summary>
        private static UpgradeConfirmationRelic RelicPanel(Transform parent)
        {
            UpgradeConfirmationBase confirmation = Confirmation("RelicPanel", "RelicConfirm", UpgradeOption.UpgradeType.ACCEPT_RELIC, parent);
            var relic = confirmation.gameObject.AddComponent<UpgradeConfirmationRelic>();
            relic.relicName = Ui<TextMeshProUGUI>("RelicName", confirmation.transform);
            relic.relicName.gameObject.AddComponent<Localize>();
            relic.relicDescription = Ui<TextMeshProUGUI>("RelicDescription", confirmation.transform);
            relic.relicDescription.gameObject.AddComponent<Localize>();
            return relic;
        }

        /// <summary>The orb panel (confirm button OrbConfirm, close OrbPanelClose), its confirm sending the option.</summary>
        private static UpgradeConfirmationOrbInspect OrbPanel(Transform parent, UpgradeOption.UpgradeType confirm = UpgradeOption.UpgradeType.ACCEPT_RELIC)
        {
            UpgradeConfirmationBase confirmation = Confirmation("OrbPanel", "OrbConfirm", confirm, parent);
            var orb = confirmation.gameObject.AddComponent<UpgradeConfirmationOrbInspect>();
            orb.leftArrow = Button("OrbLevelDown", confirmation.transform, null);
            orb.rightArrow = Button("OrbLevelUp", confirmation.transform, null);
            orb.orbDescription = Ui<TextMeshProUGUI>("OrbDescription", confirmation.transform);
            orb.orbTitle = Ui<TextMeshProUGUI>("OrbTitle", confirmation.transform);
            orb.damageText = Ui<TextMeshProUGUI>("OrbDamage", confirmation.transform);
            orb.critText = Ui<TextMeshProUGUI>("OrbCrit", confirmation.transform);
            orb.lv2background = Ui<RectTransform>("Level2", confirmation.transform).gameObject;
            orb.lv3background = Ui<RectTransform>("Level3", confirmation.transform).gameObject;
            Ui<UIHsvModifier>("Tint", confirmation.transform);
            return orb;
        }

        /// <summary>
        /// The treasure's relic popup: the battle's upgrade canvas, of which the relic grant uses the relic choice
        /// (TreasureRelic1) and the relic panel; the main options stay hidden.
        /// </summary>
        private static BattleUpgradeCanvas RoomRelicPopup(Canvas canvas)
        {
            GameObject popup = RoomObject("RelicPopup", canvas.transform);
            popup.AddComponent<Canvas>();
            var upgrade = popup.AddComponent<BattleUpgradeCanvas>();
            Wire(upgrade, "_mainCanvasGroup", popup.AddComponent<CanvasGroup>());
            Wire(upgrade, "_upgradeConfirmationRelic", RelicPanel(popup.transform));
            Wire(upgrade, "_upgradeConfirmationOrbInspect", OrbPanel(popup.transform));
            Wire(upgrade, "_ballInventoryPanel", Ui<RectTransform>("BallInventory", popup.transform).gameObject);
            Wire(upgrade, "_mainOptionsPanel", Ui<RectTransform>("MainOptions", popup.transform).gameObject);
            Wire(upgrade, "_relicPanel", RoomRelicChoices("TreasureRelic", popup.transform, 3));
            RelicButtonsInput(popup.transform.Find("TreasureRelics").gameObject);
            Wire(upgrade, "_upgradeButton", Button("UpgradeButton", popup.transform, null));
            Wire(upgrade, "_skipButton", RewardOption("SkipRelic", popup.transform, UpgradeOption.UpgradeType.SKIP));
            Wire(upgrade, "_cruciballManager", Content.CruciballManager);
            Wire(upgrade, "_relicManager", Content.RelicManager);
            return upgrade;
        }

        private static RemoveOrbButton RoomRemoveOrbButton(Transform parent)
        {
            GameObject go = RoomObject("RemoveOrb", parent);
            go.AddComponent<Image>();
            go.AddComponent<Button>();
            go.AddComponent<UIButtonClickEventDispatcher>();
            var remove = go.AddComponent<RemoveOrbButton>();
            remove.removeOrbText = Ui<TextMeshProUGUI>("RemoveOrbText", go.transform);
            remove.removeOrbCostText = Ui<TextMeshProUGUI>("RemoveOrbCost", go.transform);
            remove.goldImage = Ui<Image>("RemoveOrbGold", go.transform);
            remove.removeOrbContainer = go;
            go.SetActive(true);
            return remove;
        }

        /// <summary>
        /// The shop's offer: a ShopItem whose own button (clicked) shows the item's panel, with its price, art and
        /// the parts that it finds among its children.
        /// </summary>
        public static void BuildShopItem(GameObject go)
        {
            go.AddComponent<RectTransform>();
            go.AddComponent<Image>();
            Button button = go.AddComponent<Button>();
            go.AddComponent<ButtonHandleHover>();
            go.AddComponent<MouseOverDetectorPointerHandler>();
            go.AddComponent<SelectionEventListener>();
            var item = go.AddComponent<ShopItem>();
            UnityEditor.Events.UnityEventTools.AddPersistentListener(button.onClick, item.ShowUpgradeInformation);
            item.button = button;
            ShopItemSound(item);
            item.itemImage = Ui<Image>("ItemImage", go.transform);
            item.itemObject = item.itemImage.gameObject;
            item.itemBackground = Ui<Image>("ItemBackground", go.transform).gameObject;
            item.priceDisplay = Ui<RectTransform>("Price", go.transform).gameObject;
            item.goldText = Ui<TextMeshProUGUI>("PriceText", item.priceDisplay.transform);
            item.outOfStockOverlay = Ui<RectTransform>("OutOfStock", go.transform).gameObject;
            item.newRewardIcon = Ui<Image>("NewReward", go.transform).gameObject;
            Ui<UIEffect>("Grayscale", go.transform);
            Ui<Image>("Arrow", go.transform).gameObject.AddComponent<ArrowSelection>();
        }
    }
}
