// The battle scene: the battle controller with its managers, the player, the camera, the ground, the pegboard's bottom
// and its navigation slots, the post-battle rewards and navigation, the game-over screen and the win timeline.
using System.Collections;
using System.Collections.Generic;
using Battle;
using Battle.Attacks;
using Battle.StatusEffects;
using Coffee.UIEffects;
using PeglinUI;
using PeglinUI.ControllerSupport;
using PeglinUI.OrbDisplay;
using PeglinUI.PostBattle;
using UI;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Rendering.PostProcessing;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Host
{
    public static partial class Scenes
    {
        /// <summary>
        /// BuildBattle is only handed over as a delegate here, while the enemy lists of every
        /// forest battle are filled right away. Each pair gives an enemy key with a number, and a
        /// key may appear more than once in one battle.
        /// </summary>
        static partial void RegisterBattle()
        {
            SceneBuilders.Register("Battle", BuildBattle);
            // The map's battles get their board and enemies: a melee slime a step from the player and a bat that
            // shoots from the back; the elite and the boss have more of them.
            foreach (Data.MapDataBattle battle in Content.ForestEasyBattles)
            {
                Content.FillBattle(battle, ("Slime", 1), ("Bat", 4));
            }
            foreach (Data.MapDataBattle battle in Content.ForestBattles)
            {
                Content.FillBattle(battle, ("Slime", 1), ("Slime", 3), ("Bat", 5));
            }
            foreach (Data.MapDataBattle battle in Content.ForestEliteBattles)
            {
                Content.FillBattle(battle, ("Slime", 0), ("Slime", 2), ("Bat", 4), ("Bat", 6));
            }
            // The boss is a single battle rather than a list, so it is filled once, with the most
            // pairs of the four kinds.
            Content.FillBattle(Content.ForestBoss, ("Slime", 0), ("Slime", 1), ("Slime", 2), ("Bat", 5), ("Bat", 6));
        }

        /// <summary>
        /// Builds the scene in an order its parts depend on: the game-over panel before the player
        /// that holds it, and the player before the post-battle controller that takes it. The
        /// discard button also comes before DeckView, which finds that button by name. The battle
        /// controller's object stays inactive while its components are added and wired, so Unity
        /// delays their Awake and OnEnable until every field is set.
        /// </summary>
        private static void BuildBattle()
        {
            BattleCamera();
            Canvas canvas = Ui<Canvas>("BattleCanvas", null);
            AddTooltipManager();
            RunSceneUi(canvas);
            GameObject gameOver = GameOver(canvas);
            PlayerHealthController player = Player(canvas, gameOver);

            // Kept inactive from creation, so the tag is in place before any of its components
            // wake.
            var controllerObject = new GameObject("BattleController");
            controllerObject.SetActive(false);
            controllerObject.tag = "GameController";
            var attackManager = controllerObject.AddComponent<AttackManager>();
            // The attack manager plays its sound effects through an AudioSource on this same
            // controller object.
            Wire(attackManager, "_sfxAudioSource", controllerObject.AddComponent<AudioSource>());
            var enemyManager = controllerObject.AddComponent<EnemyManager>();
            // Ground enemies stand at height 2, the top of the Ground collider (centre 1.95,
            // height 0.1, so it spans 1.9 to 2.0); flying ones are placed at 4.
            Wire(enemyManager, "_groundEnemiesHeight", 2f);
            Wire(enemyManager, "_flyingEnemiesHeight", 4f);
            // The rainbow slime prefab is the ordinary Slime enemy from the content table.
            Wire(enemyManager, "_rainbowSlimePrefab", Content.Enemies["Slime"]);
            // A public field, so it is set directly instead of through Wire.
            enemyManager.cardDropAnimation = Content.CardDrop;
            controllerObject.AddComponent<TargetingManager>();
            Wire(controllerObject.AddComponent<DamageCountDisplay>(), "_uiCanvas", canvas);
            // Added after the managers, on the same object, so all of them wake together at the
            // final activation.
            var battle = controllerObject.AddComponent<BattleController>();
            PegAudio(controllerObject);
            BattleMusic();

            // The last slot's spawn point sits at (7, 2): opposite the player's x of -7, and at
            // the ground enemies' height of 2.
            Transform spawn = new GameObject("LastSlotSpawnLocation").transform;
            spawn.position = new Vector3(7f, 2f);
            Wire(battle, "_cruciballManager", Content.CruciballManager);
            Wire(battle, "_deckManager", Content.DeckManager);
            Wire(battle, "_relicManager", Content.RelicManager);
            Wire(battle, "_navigationOrb", Content.NavigationOrb);
            Wire(battle, "_playerTransform", player.transform);
            Wire(battle, "_lastSlotSpawnLocation", spawn);
            Wire(battle, "_statusEffectData", Content.StatusEffectData);
            // Prediction returns a manager that is already built and active before the controller
            // itself wakes.
            Wire(battle, "_predictionManager", Prediction());
            Wire(battle, "_pegLayout", Content.BattleLayout);
            // Empty rather than null: this battle scene sets no waves and no starter spawns of its
            // own.
            Wire(battle, "_waveGroups", new Data.WaveGroup[0]);
            Wire(battle, "_starterSpawns", new List<Data.StarterSpawn>());
            // The single debug pegboard is the battle's own pegboard frame.
            Wire(battle, "_debugPegBoards", new[] { Content.BattlePegboardFrame });
            Wire(battle, "_enemyInfoManager", EnemyInfo(canvas));
            Wire(battle, "_discardOrbClip", Content.Clip("discard"));
            // PostBattle takes the player built above, so the player has to exist first.
            Wire(battle, "_postBattleController", PostBattle(canvas, player));
            Wire(battle, "_tossableBombPrefab", Content.TossableBomb);
            BattleHud(canvas);
            // A fresh event, so listeners are added to an event object rather than to a null
            // field.
            battle.OnDeckShuffled = new UnityEvent();

            DeckInfo(canvas);
            DiscardButton(battle);
            // GameObject.Find returns only active objects. This works because DiscardButton has
            // already run and left its button active; calling it before that would pass null.
            DeckView(canvas, null, GameObject.Find("DiscardButton"));
            Bottom();
            Ground();
            BattleTutorial(canvas);
            MapPreview(canvas);
            BattlePointer(canvas);
            // Activating last runs the components' Awake and OnEnable once every other object of
            // the scene exists and every field is wired.
            controllerObject.SetActive(true);
        }

        private static void BattleCamera()
        {
            Camera camera = Camera();
            // At z -10 the camera sits in front of the objects at z 0 and the ground at z 1.
            camera.transform.position = new Vector3(0f, 0f, -10f);
            // The profile and its vignette are created in memory as ScriptableObject instances,
            // not loaded from an asset.
            var profile = ScriptableObject.CreateInstance<PostProcessProfile>();
            profile.settings.Add(ScriptableObject.CreateInstance<Vignette>());
            camera.gameObject.AddComponent<PostProcessVolume>().sharedProfile = profile;
            camera.gameObject.AddComponent<ReturnCameraToDefaultPos>();
            camera.gameObject.AddComponent<ScreenShaker>();
        }

        /// <summary>The player: health, status effects, the attack animation with its fire point, and a canvas for its bar.</summary>
        private static PlayerHealthController Player(Canvas canvas, GameObject gameOver)
        {
            // Inactive until every component and field is set; it is activated at the end.
            var go = new GameObject("Player");
            go.SetActive(false);
            go.tag = "Player";
            // At (-7, 1.5) the player stands on the left, opposite the last-slot spawn at x 7.
            go.transform.position = new Vector3(-7f, 1.5f);
            go.AddComponent<SpriteRenderer>();
            go.AddComponent<Animator>();
            go.AddComponent<PeglinBattleAnimationController>();
            // Each event fires 0.3 s after ClipEventPlayer sees the animator's attack or lob
            // trigger set. It then calls AttackPointReached or LobPointReached on the player's
            // other scripts.
            ClipEvents(go, "attack", (0.3f, "AttackPointReached"));
            ClipEvents(go, "lob", (0.3f, "LobPointReached"));
            go.AddComponent<PlayerStatusEffectController>();
            var health = go.AddComponent<PlayerHealthController>();
            var emoter = go.AddComponent<Emoter>();
            // The emote text lives under the player and starts hidden.
            emoter._emoteText = Ui<TextMeshProUGUI>("Emote", go.transform);
            emoter._emoteText.gameObject.SetActive(false);

            Canvas playerCanvas = Ui<Canvas>("PlayerCanvas", go.transform);
            Slider slider = Ui<Slider>("PlayerHealthBar", playerCanvas.transform);
            // The bar starts full.
            slider.value = 1f;
            Wire(health, "_playerHealth", Content.PlayerHealth);
            Wire(health, "_maxPlayerHealth", Content.PlayerMaxHealth);
            // A public field holding the game-over panel built before the player, still inactive.
            health.GameOverObj = gameOver;
            Wire(health, "_cruciballManager", Content.CruciballManager);
            Wire(health, "_relicManager", Content.RelicManager);
            Wire(health, "_damageFloatingTextPrefab", Content.FloatingText);
            // The damage text and the loot text share one floating-text prefab.
            Wire(health, "_lootTextPrefab", Content.FloatingText);
            Wire(health, "_healthText", Ui<TextMeshProUGUI>("PlayerHealthText", playerCanvas.transform));
            // The UpdateSlider sits on the slider's own object and is wired to that slider; the
            // health controller gets it as its bar script.
            var bar = slider.gameObject.AddComponent<UpdateSlider>();
            Wire(bar, "_slider", slider);
            Wire(health, "_barScript", bar);
            Wire(health, "_sfxSource", go.AddComponent<AudioSource>());
            Wire(health, "_playerSfx", Content.PlayerSfx);
            // The heal particles are an inactive child kept in the player's local space
            // (worldPositionStays false) and wired by object.
            var heal = new GameObject("HealParticles");
            heal.SetActive(false);
            heal.transform.SetParent(go.transform, false);
            Wire(health, "HealParticleAnim", heal);
            Content.StatusIcons(playerCanvas.transform, true);
            go.SetActive(true);
            return health;
        }

        /// <summary>The game-over screen: shown at 0 health; its button fades to the run summary.</summary>
        private static GameObject GameOver(Canvas canvas)
        {
            // Hidden from the start. The music added below lives on this panel, so it is inactive
            // along with it.
            Image panel = Ui<Image>("GameOver", canvas.transform);
            panel.gameObject.SetActive(false);
            GameOverMusic(panel.gameObject);
            Ui<TextMeshProUGUI>("GameOverText", panel.transform).text = "Game Over";
            Image curtain = Ui<Image>("GameOverCurtain", panel.transform);
            var fade = curtain.gameObject.AddComponent<FadeCurtain>();
            // The continue button calls FadeInAndLoadRunSummary on the FadeCurtain of the panel's
            // curtain child.
            Button("GameOverContinue", panel.transform, fade.FadeInAndLoadRunSummary);
            return panel.gameObject;
        }

        private static PredictionManager Prediction()
        {
            // Created inactive, so its LineRenderer and the three prefabs are attached before it
            // wakes.
            var prediction = Inactive<PredictionManager>("PredictionManager", null);
            prediction.gameObject.AddComponent<LineRenderer>();
            // Each prefab comes from Content.Prefab with a callback that adds the one renderer it
            // needs. The bounce and destroyed indicators get a sprite renderer; the static line
            // gets a line renderer.
            Wire(prediction, "BounceIndicatorPrefab", Content.Prefab("BounceIndicator", go => go.AddComponent<SpriteRenderer>()));
            Wire(prediction, "DestroyedIndicatorPrefab", Content.Prefab("DestroyedIndicator", go => go.AddComponent<SpriteRenderer>()));
            Wire(prediction, "StaticLineRendererPrefab", Content.Prefab("StaticLine", go => go.AddComponent<LineRenderer>()));
            prediction.gameObject.SetActive(true);
            return prediction;
        }

        private static EnemyInfoManager EnemyInfo(Canvas canvas)
        {
            var info = Inactive<EnemyInfoManager>("EnemyInfoManager", canvas.transform);
            // Adding a RectTransform turns the object's plain Transform into a UI one, and this
            // happens before any children are created under it.
            info.gameObject.AddComponent<RectTransform>();
            // The manager receives the prefab's EnemyInfoElement component, not its GameObject.
            Wire(info, "_enemyInfoElementPrefab", Content.Prefab("EnemyInfoElement", go =>
            {
                go.AddComponent<RectTransform>();
                go.AddComponent<Image>();
                go.AddComponent<EnemyInfoElement>();
            }).GetComponent<EnemyInfoElement>());
            TextMeshProUGUI more = Ui<TextMeshProUGUI>("MoreUpcomingEnemies", info.transform);
            Wire(info, "_moreUpcomingEnemiesIndicator", more);
            Wire(info, "_enemyInfoContainer", Ui<RectTransform>("UpcomingEnemies", info.transform));
            // These are public fields, so they are assigned directly instead of through Wire.
            info._scrollAnim = Ui<Animator>("Scroll", info.transform);
            info._mask = Ui<Mask>("ScrollMask", info.transform);
            info.gameObject.SetActive(true);
            return info;
        }

        /// <summary>The deck's display: the plunger of upcoming orbs and the active orb's place.</summary>
        private static void DeckInfo(Canvas canvas)
        {
            // No parent: the deck display is a world-space object outside the canvas, although it
            // is given the canvas as _ballInfoCanvas.
            var deck = Inactive<DeckInfoManager>("DeckInfoManager", null);
            // Plunger holds PlungerTop and PlungerGraphic. Only those two children are wired;
            // Plunger itself just groups them.
            var plunger = new GameObject("Plunger");
            plunger.transform.SetParent(deck.transform, false);
            var plungerTransform = new GameObject("PlungerTop").transform;
            plungerTransform.SetParent(plunger.transform, false);
            var graphic = new GameObject("PlungerGraphic").transform;
            graphic.SetParent(plunger.transform, false);
            var top = new GameObject("DeckTop").transform;
            top.SetParent(deck.transform, false);
            var current = new GameObject("CurrentOrbDisplay").transform;
            current.SetParent(deck.transform, false);
            // Three sprite slots, all left null.
            Wire(deck, "_orbLevelDisplaySprites", new Sprite[3]);
            // Every upcoming orb is built from this prefab. Its level-frame mask and its selection
            // indicator start hidden.
            Wire(deck, "_displayObjectPrefab", Content.Prefab("UpcomingOrb", go =>
            {
                go.AddComponent<SpriteRenderer>();
                go.AddComponent<CircleCollider2D>();
                go.AddComponent<Animator>();
                go.AddComponent<Selectable>();
                var display = go.AddComponent<PeglinUI.OrbDisplay.UpcomingOrbDisplay>();
                var text = Ui<CanvasGroup>("PersistText", go.transform);
                Ui<TextMeshProUGUI>("Count", text.transform);
                Wire(display, "_textCanvas", text);
                Wire(display, "_levelSpecificFrame", Content.Child(go, "LevelFrame").AddComponent<SpriteRenderer>());
                GameObject mask = Content.Child(go, "LevelFrameMask");
                mask.SetActive(false);
                Wire(display, "_mainOrbLevelFrameMask", mask);
                GameObject selection = Content.Child(go, "Selection");
                selection.SetActive(false);
                Wire(display, "_selectionIndicator", selection);
            }));
            Wire(deck, "_topTransform", top);
            Wire(deck, "_plungerTransform", plungerTransform);
            Wire(deck, "_currentOrbDisplayPos", current);
            Wire(deck, "_deckManager", Content.DeckManager);
            Wire(deck, "_ballInfoCanvas", canvas);
            Wire(deck, "_plungerGraphic", graphic);
            // The level ring is a child of the deck object with its own SpriteRenderer.
            Wire(deck, "_currentOrbLevelRingRenderer", Content.Child(deck.gameObject, "LevelRing").AddComponent<SpriteRenderer>());
            deck.orbInspectionButtonPrompt = OrbInspectionPrompt(deck.transform);
            deck.gameObject.SetActive(true);
        }

        /// <summary>The discard button (DiscardButton, its count in DiscardCount): clicked or the Back action discards the drawn orb.</summary>
        private static void DiscardButton(BattleController battle)
        {
            // A world-space button at (-7.5, -4), below and slightly left of the player at (-7,
            // 1.5); it is inactive while built.
            var discard = new GameObject("DiscardButton");
            discard.SetActive(false);
            discard.transform.position = new Vector3(-7.5f, -4f);
            discard.AddComponent<BoxCollider2D>();
            discard.AddComponent<Animator>();
            var button = discard.AddComponent<UI.OrbDisplay.OrbDiscardButton>();
            // The count is a world-space TextMeshPro rather than a canvas text, since the button
            // is not under a canvas.
            Content.Child(discard, "DiscardCount").AddComponent<TextMeshPro>();
            GameObject prompt = Content.Child(discard, "DiscardPrompt");
            prompt.SetActive(false);
            Wire(button, "_battleController", battle);
            Wire(button, "gamepadPrompt", prompt);
            // It has to be left active, because BuildBattle finds it by name with GameObject.Find
            // right afterwards.
            discard.SetActive(true);
        }

        /// <summary>The pegboard's bottom: a Destroyer trigger that ends every orb that falls into it.</summary>
        private static void Bottom()
        {
            // The 20 by 1 trigger centred at y -9 spans x -10 to 10 and y -9.5 to -8.5, the full
            // width of the board.
            var bottom = new GameObject("Bottom");
            bottom.transform.position = new Vector3(0f, -9f);
            var trigger = bottom.AddComponent<BoxCollider2D>();
            trigger.isTrigger = true;
            trigger.size = new Vector2(20f, 1f);
            bottom.AddComponent<Destroyer>();
        }

        /// <summary>The ground under the enemies' feet and behind them, where a thrown bomb lands (`hit TossableBomb(Clone) Ground`).</summary>
        private static void Ground()
        {
            // At y 1.95 with height 0.1 the collider spans 1.9 to 2.0, so its top is at the ground
            // enemies' height of 2, and z 1 puts it behind objects at z 0. It is a solid collider,
            // not a trigger, so bombs strike it.
            var ground = new GameObject("Ground");
            ground.transform.position = new Vector3(0f, 1.95f, 1f);
            ground.AddComponent<BoxCollider2D>().size = new Vector2(20f, 0.1f);
        }

        private static PostBattleController PostBattle(Canvas canvas, PlayerHealthController player)
        {
            // Built inactive and returned without being activated here.
            var post = Inactive<PostBattleController>("PostBattleController", null);
            Wire(post, "_cruciballManager", Content.CruciballManager);
            Wire(post, "_deckManager", Content.DeckManager);
            Wire(post, "_relicManager", Content.RelicManager);
            Wire(post, "_playerHealthController", player);
            Wire(post, "_upgradeOptionsCanvas", UpgradeCanvas(canvas));
            // Five slots are split across three managers: 0 and 1 on the left, 2 in the centre, 3
            // and 4 on the right.
            Wire(post, "_leftSlotManager", Slots("LeftSlots", 0, 1));
            Wire(post, "_centerSlotManager", Slots("CentreSlots", 2));
            Wire(post, "_rightSlotManager", Slots("RightSlots", 3, 4));
            Wire(post, "_winTimeline", WinTimeline());
            // The map music added here lives on the post-battle controller's object.
            MapMusicAfterJingle(post.gameObject);
            return post;
        }

        /// <summary>
        /// The slots at the bottom of the pegboard that the navigation shot falls into (Slot0 to Slot4, left to right),
        /// under the managers that show where they lead; inactive until the navigation shows them.
        /// </summary>
        private static SlotManager Slots(string name, params int[] indices)
        {
            // Created inactive and left that way here.
            var manager = Inactive<SlotManager>(name, null);
            // Public fields, so they are set directly.
            manager.icon = Content.Child(manager.gameObject, "Icon").AddComponent<SpriteRenderer>();
            manager.iconOne = Content.Child(manager.gameObject, "Multiplier").AddComponent<SpriteRenderer>();
            manager.highlightHalf = Content.Child(manager.gameObject, "Highlight").AddComponent<SpriteRenderer>();
            foreach (int index in indices)
            {
                GameObject slot = Content.Child(manager.gameObject, "Slot" + index);
                // Slot x is -6 + 3 × index, so slots 0 to 4 sit at -6, -3, 0, 3 and 6; with a
                // width of 3 they cover -7.5 to 7.5 edge to edge. At y -8 with height 1 each spans
                // -8.5 to -7.5, just above the Bottom trigger, so a falling orb meets a slot
                // first.
                slot.transform.position = new Vector3(-6f + index * 3f, -8f);
                var trigger = slot.AddComponent<BoxCollider2D>();
                trigger.isTrigger = true;
                trigger.size = new Vector2(3f, 1f);
                Content.Child(slot, "SlotText").AddComponent<TextMeshPro>();
                var slotTrigger = slot.AddComponent<SlotTrigger>();
                // The index is the global slot number, not the slot's place in this manager's
                // list; RightSlots, for example, holds 3 and 4.
                slotTrigger.index = index;
                slotTrigger.slotGradient = Content.Child(slot, "Gradient").AddComponent<SpriteRenderer>();
                slotTrigger.damageFlames = Content.Child(slot, "Flames");
            }
            return manager;
        }

        /// <summary>The run's gold as the battle shows it (GoldText).</summary>
        private static void BattleHud(Canvas canvas)
        {
            // Inactive while its texts are set, then activated.
            var info = Inactive<PlayerInfoUI>("PlayerInfo", canvas.transform);
            info.gameObject.AddComponent<RectTransform>();
            // The HUD gets its own nested Canvas.
            info.gameObject.AddComponent<Canvas>();
            info.goldText = Ui<TextMeshProUGUI>("GoldText", info.transform);
            info.floorText = Ui<TextMeshProUGUI>("FloorText", info.transform);
            // The cruciball text sits under a Cruciball container rect.
            info.cruciballText = Ui<TextMeshProUGUI>("CruciballText", Ui<RectTransform>("Cruciball", info.transform));
            info.mapTitleText = Ui<TextMeshProUGUI>("MapTitleText", info.transform);
            info.goldChangeText = Ui<TextMeshProUGUI>("GoldChangeText", info.transform);
            // The gold change text starts hidden.
            info.goldChangeText.gameObject.SetActive(false);
            info.mapTitle = Ui<RectTransform>("MapTitle", info.transform).gameObject;
            info.gameObject.SetActive(true);
        }

        /// <summary>
        /// The reward screen after a win: heal (HealButton), a new orb (NewOrb1 to NewOrb3, then OrbConfirm), an upgrade
        /// (UpgradeButton, an orb of the inventory InventoryOrb, then UpgradeConfirm), skip (SkipButton), and a relic
        /// where the battle grants one (RewardRelic1 to RewardRelic3, then RelicConfirm).
        /// </summary>
        private static BattleUpgradeCanvas UpgradeCanvas(Canvas canvas)
        {
            // Inactive while built, and returned inactive.
            var upgrade = Inactive<BattleUpgradeCanvas>("UpgradeCanvas", canvas.transform);
            GameObject root = upgrade.gameObject;
            root.AddComponent<RectTransform>();
            root.AddComponent<Canvas>();
            // The main canvas group sits on the root, next to the root's own Canvas.
            Wire(upgrade, "_mainCanvasGroup", root.AddComponent<CanvasGroup>());
            Wire(upgrade, "_cruciballManager", Content.CruciballManager);
            Wire(upgrade, "_relicManager", Content.RelicManager);

            Transform main = Ui<RectTransform>("MainOptions", root.transform);
            Wire(upgrade, "_mainOptionsPanel", main.gameObject);
            // The heal option's price uses a fading CanvasGroup, unlike the upgrade button's
            // price.
            Button heal = RewardOption("HealButton", main, UpgradeOption.UpgradeType.HEALTH_HEAL);
            heal.gameObject.AddComponent<UIEffect>();
            TextMeshProUGUI healText = Ui<TextMeshProUGUI>("HealText", heal.transform);
            // The heal text carries Localize and a LocalizationParamsManager.
            healText.gameObject.AddComponent<I2.Loc.Localize>();
            healText.gameObject.AddComponent<I2.Loc.LocalizationParamsManager>();
            Price(heal.transform, "Heal", true);
            Wire(upgrade, "_healButton", heal);
            // The heal button's empty image is a blank sprite.
            Wire(upgrade, "_healButtonEmptyImage", Content.BlankSprite("heal_empty"));

            // The upgrade button stays outside the main options, which the inventory hides while its price is updated.
            Button upgradeButton = Button("UpgradeButton", root.transform, upgrade.ShowInventoryForUpgrade);
            upgradeButton.gameObject.AddComponent<UIEffect>();
            Price(upgradeButton.transform, "Upgrade", false);
            Wire(upgrade, "_upgradeButton", upgradeButton);

            // The max HP button sits in its own MaxHPOption container inside the main options, and
            // its price fades.
            Transform maxHp = Ui<RectTransform>("MaxHPOption", main);
            Button maxHpButton = RewardOption("MaxHPButton", maxHp, UpgradeOption.UpgradeType.MAX_HP_INC);
            maxHpButton.gameObject.AddComponent<UIEffect>();
            Price(maxHpButton.transform, "MaxHP", true);
            Wire(upgrade, "_maxHPButton", maxHpButton);

            Button skip = RewardOption("SkipButton", main, UpgradeOption.UpgradeType.SKIP);
            Wire(upgrade, "_skipButton", skip);

            // Three new-orb options, NewOrb1 to NewOrb3, each with a matching price name, stored
            // at indices 0 to 2.
            var suggestions = Ui<PopulateSuggestionOrbs>("NewOrbs", main);
            suggestions.addOrbButtons = new UpgradeOption[3];
            for (int i = 0; i < 3; i++)
            {
                Button newOrb = RewardOption("NewOrb" + (i + 1), suggestions.transform, UpgradeOption.UpgradeType.INSPECT_NEW_ORB);
                OrbDisplay(newOrb.GetComponent<UpgradeOption>());
                Price(newOrb.transform, "NewOrb" + (i + 1), false);
                suggestions.addOrbButtons[i] = newOrb.GetComponent<UpgradeOption>();
            }
            // The upgrade button is the only candidate below the orb options, and skip serves as
            // the continue button.
            suggestions.potentialDownButtons = new[] { upgradeButton };
            suggestions.continueButton = skip;
            suggestions.cruciballManager = Content.CruciballManager;
            suggestions.deckManager = Content.DeckManager;
            suggestions.relicManager = Content.RelicManager;
            Wire(upgrade, "_suggestionOrbs", suggestions);

            GameObject inventory = Ui<RectTransform>("BallInventory", root.transform).gameObject;
            // The grid is created inactive under the inventory, given its managers and prefab, and
            // activated before the inventory panel itself is hidden.
            var grid = Inactive<InventoryGridPopulator>("InventoryGrid", inventory.transform);
            grid.gameObject.AddComponent<RectTransform>();
            grid.cruciballManager = Content.CruciballManager;
            grid.deckManager = Content.DeckManager;
            grid.relicManager = Content.RelicManager;
            // Each inventory orb is a button with hover handling, and it has the same orb picture
            // and background as the new-orb options.
            grid.upgradeOptionPrefab = Content.Prefab("InventoryOrb", go =>
            {
                go.AddComponent<RectTransform>();
                go.AddComponent<Image>();
                go.AddComponent<Button>();
                go.AddComponent<ButtonHandleHover>();
                OrbDisplay(go.AddComponent<UpgradeOption>());
            });
            grid.gameObject.SetActive(true);
            // InventoryBack calls BackFromInventory on the upgrade canvas.
            Button("InventoryBack", inventory.transform, upgrade.BackFromInventory);
            inventory.SetActive(false);
            Wire(upgrade, "_ballInventoryPanel", inventory);

            GameObject relics = Ui<RectTransform>("RelicChoices", root.transform).gameObject;
            // The loop counts from 1 to 3 to match the names RewardRelic1 to RewardRelic3; each
            // choice gets a RelicIcon on a child image.
            for (int i = 1; i <= 3; i++)
            {
                Button choice = RewardOption("RewardRelic" + i, relics.transform, UpgradeOption.UpgradeType.INSPECT_RELIC);
                Ui<Image>("RelicIcon", choice.transform).gameObject.AddComponent<RelicIcon>();
            }
            // Hidden before RelicButtonsInput is given the panel.
            relics.SetActive(false);
            RelicButtonsInput(relics);
            Wire(upgrade, "_relicPanel", relics);

            Wire(upgrade, "_upgradeConfirmationRelic", RelicPanel(root.transform));
            // The orb inspection panel's confirm carries NEW_ORB_CONFIRMED.
            Wire(upgrade, "_upgradeConfirmationOrbInspect", OrbPanel(root.transform, UpgradeOption.UpgradeType.NEW_ORB_CONFIRMED));

            // An empty prefix gives the names UpgradePanel and UpgradeConfirm.
            Wire(upgrade, "_upgradeConfirmationOrbUpgrade", OrbUpgradePanel("", root.transform));
            return upgrade;
        }

        /// <summary>The orb upgrade panel (PREFIXUpgradePanel): the orb's levels side by side, its confirm upgrading the orb.</summary>
        public static UpgradeConfirmationOrbUpgrade OrbUpgradePanel(string prefix, Transform parent)
        {
            // Every name is the prefix plus a fixed part. With "" they are UpgradePanel,
            // UpgradeConfirm and UpgradeLevel1 to UpgradeLevel3, while another prefix keeps a
            // second panel's names apart. The confirm carries UPGRADE_CONFIRMED, and the
            // orb-upgrade component sits on the same object as the base.
            UpgradeConfirmationBase upgradeBase = Confirmation(prefix + "UpgradePanel", prefix + "UpgradeConfirm", UpgradeOption.UpgradeType.UPGRADE_CONFIRMED, parent);
            var upgradePanel = upgradeBase.gameObject.AddComponent<UpgradeConfirmationOrbUpgrade>();
            // Three tooltips, stored in level order.
            upgradePanel.tooltips = new UpgradeConfirmationTooltip[3];
            for (int i = 0; i < 3; i++)
            {
                var tooltip = Ui<UpgradeConfirmationTooltip>(prefix + "UpgradeLevel" + (i + 1), upgradeBase.transform);
                tooltip.title = Ui<TextMeshProUGUI>("Title", tooltip.transform);
                tooltip.desc = Ui<TextMeshProUGUI>("Description", tooltip.transform);
                tooltip.damage = Ui<TextMeshProUGUI>("Damage", tooltip.transform);
                tooltip.crit = Ui<TextMeshProUGUI>("Crit", tooltip.transform);
                Ui<UIHsvModifier>("Tint", tooltip.transform);
                upgradePanel.tooltips[i] = tooltip;
            }
            // Arrow12 sits between levels 1 and 2, and Arrow23 between levels 2 and 3.
            upgradePanel.arrow12 = Ui<RectTransform>("Arrow12", upgradeBase.transform).gameObject;
            upgradePanel.arrow23 = Ui<RectTransform>("Arrow23", upgradeBase.transform).gameObject;
            upgradePanel.showAllLevelsToggle = Ui<Toggle>("ShowAllLevels", upgradeBase.transform);
            ToggleSound(upgradePanel.showAllLevelsToggle);
            return upgradePanel;
        }

        /// <summary>A reward button whose UpgradeOption raises its option when clicked.</summary>
        private static Button RewardOption(string name, Transform parent, UpgradeOption.UpgradeType type)
        {
            // Created with a RectTransform so it is a UI object from the start. It stays inactive
            // while parented and given components, so the upgrade type is already set when the
            // UpgradeOption wakes.
            var go = new GameObject(name, typeof(RectTransform));
            go.SetActive(false);
            go.transform.SetParent(parent, false);
            go.AddComponent<Image>();
            Button button = go.AddComponent<Button>();
            go.AddComponent<UpgradeOption>().upgradeType = type;
            go.SetActive(true);
            return button;
        }

        /// <summary>The orb's picture and background on an orb option.</summary>
        private static void OrbDisplay(UpgradeOption option)
        {
            Wire(option, "orbDisplayImage", Ui<Image>("OrbImage", option.transform));
            Wire(option, "_orbBackgroundImage", Ui<Image>("OrbBackground", option.transform));
        }

        /// <summary>An option's price (NamePrice holding NameCost), faded out once the option is taken when fading.</summary>
        private static void Price(Transform option, string name, bool fading)
        {
            // With fading the container is a CanvasGroup, whose alpha can fade; otherwise it is a
            // plain RectTransform. For example, "Heal" with fading gives HealPrice (a CanvasGroup)
            // holding HealCost.
            Transform price = fading ? Ui<CanvasGroup>(name + "Price", option).transform : Ui<RectTransform>(name + "Price", option);
            GameObject cost = new GameObject(name + "Cost", typeof(RectTransform));
            // Inactive while its text and SimpleCostText are added, so both are present when it
            // wakes.
            cost.SetActive(false);
            cost.transform.SetParent(price, false);
            cost.AddComponent<TextMeshProUGUI>();
            cost.AddComponent<Currency.SimpleCostText>();
            cost.SetActive(true);
        }

        /// <summary>A confirmation panel (inactive until an option opens it) with its confirm button and close button.</summary>
        private static UpgradeConfirmationBase Confirmation(string name, string confirm, UpgradeOption.UpgradeType type, Transform parent)
        {
            // Left inactive; nothing here activates it.
            var panel = new GameObject(name, typeof(RectTransform));
            panel.SetActive(false);
            panel.transform.SetParent(parent, false);
            var confirmation = panel.AddComponent<UpgradeConfirmationBase>();
            panel.AddComponent<SubMenuControllerConnection>();
            // The close button is the panel's name plus Close, and it calls Close on a
            // UIControlsSelf added to the panel.
            Button(name + "Close", panel.transform, panel.AddComponent<UIControlsSelf>().Close);
            confirmation.itemImage = Ui<Image>("ItemImage", panel.transform);
            Transform area = Ui<RectTransform>(confirm + "Area", panel.transform);
            // The confirm button is a RewardOption of the given type, placed inside a container
            // named with the confirm name plus Area.
            confirmation.confirmationButton = RewardOption(confirm, area, type);
            // confirmationText holds the Localize component of the ConfirmText under the confirm
            // button.
            confirmation.confirmationText = Ui<TextMeshProUGUI>("ConfirmText", confirmation.confirmationButton.transform).gameObject.AddComponent<I2.Loc.Localize>();
            var keywords = Ui<TooltipKeywordDescriptions>("Keywords", panel.transform);
            // The keyword mapping starts empty.
            Wire(keywords, "_keywordDescriptionMapping", new KeywordDescriptionPair[0]);
            confirmation.keywordDescriptions = keywords;
            Price(panel.transform, name, false);
            // includeInactive true is needed because the panel is inactive. The call picks up the
            // SimpleCostText that Price has just made, so it has to come after that call.
            confirmation.goldText = panel.GetComponentInChildren<Currency.SimpleCostText>(true);
            confirmation.relicManager = Content.RelicManager;
            confirmation.cruciballManager = Content.CruciballManager;
            confirmation.deckManager = Content.DeckManager;
            return confirmation;
        }

        /// <summary>
        /// The win timeline: played after the navigation shot (or after the last room's battle); its end hands on to
        /// the map, which loads itself again (a battle) or the act's win scene (the boss).
        /// </summary>
        private static GameObject WinTimeline()
        {
            // Inactive until something activates it. With no trigger, its ClipEventPlayer starts
            // playing on enable.
            var timeline = new GameObject("WinTimeline");
            timeline.SetActive(false);
            timeline.AddComponent<LoadEndScenes>();
            // 1.5 s after activation LoadWinScene is sent to LoadEndScenes; nameof keeps the
            // string tied to that method's name.
            ClipEvents(timeline, null, (1.5f, nameof(LoadEndScenes.LoadWinScene)));
            return timeline;
        }

        /// <summary>
        /// The engine's animation events: when the object's animator gets the trigger (or, with none, when the object
        /// is enabled), the clip plays and each event calls its method on the object's scripts at its time.
        /// </summary>
        public static void ClipEvents(GameObject go, string trigger, params (float time, string method)[] events)
        {
            // The events are copied into a new list, so later changes to the caller's array do not
            // reach the player.
            var clip = go.AddComponent<ClipEventPlayer>();
            clip.trigger = trigger;
            clip.events = new List<(float, string)>(events);
        }

        /// <summary>
        /// Plays timed method calls on its own object in place of animation clip events.
        /// </summary>
        private class ClipEventPlayer : MonoBehaviour
        {
            public string trigger;
            public List<(float time, string method)> events;

            /// <summary>
            /// Without a trigger, each enable plays the whole event list once from its start.
            /// </summary>
            private void OnEnable()
            {
                if (trigger == null)
                {
                    StartCoroutine(Play());
                }
            }

            /// <summary>
            /// Polls the animator every frame, and resetting the trigger right after reading it
            /// lets each set start exactly one playback. With a trigger but no Animator, nothing
            /// ever plays. A new trigger starts another coroutine even while one is still running.
            /// </summary>
            private void Update()
            {
                Animator animator = GetComponent<Animator>();
                if (trigger != null && animator != null && animator.GetBool(trigger))
                {
                    animator.ResetTrigger(trigger);
                    StartCoroutine(Play());
                }
            }

            /// <summary>
            /// Times count from the start of playback, not from the previous event: with events at
            /// 0.3 and 0.5, the second fires 0.2 s after the first. An event whose time has already
            /// passed fires at once after the one before, so the list should be in ascending order.
            /// Like any coroutine, it stops if the object is deactivated.
            /// </summary>
            private IEnumerator Play()
            {
                float start = Time.time;
                foreach ((float time, string method) in events)
                {
                    while (Time.time - start < time)
                    {
                        yield return null;
                    }
                    // Each event goes to every other script on the object and never to this player
                    // itself.
                    foreach (MonoBehaviour script in GetComponents<MonoBehaviour>())
                    {
                        if (script != this)
                        {
                            Messages.Send(script, method);
                        }
                    }
                }
            }
        }
    }
}
