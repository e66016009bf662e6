// The menus' content: the achievement database, the classes' info, the how-to-play pages, the tutorial on an orb,
// a second language with the menus' terms, and the prefabs that the menus instantiate (class tabs, achievement and
// bestiary icons, run history lines, the tutorial window, the loadout editor's icons and items, the tooltips).
using System;
using System.Collections.Generic;
using Achievements;
using Coffee.UIEffects;
using ClassSystem;
using I2.Loc;
using Peglin.Achievements;
using Peglin.ClassSystem;
using PeglinUI;
using PeglinUI.Encirclepedia;
using PeglinUI.LoadoutManager;
using PeglinUI.MainMenu.Cruciball;
using PeglinUI.OrbDisplay;
using PeglinUI.UIUtils;
using TMPro;
using Tutorial;
using UnityEditor.Events;
using UnityEngine;
using UnityEngine.UI;

namespace Host
{
    public static partial class Content
    {
        /// <summary>
        /// Loaded by FillMenus, which then replaces its achievementList with one Achievement per
        /// entry of ListedAchievements, in that order.
        /// </summary>
        public static AchievementDatabase AchievementDatabase { get; private set; }

        /// <summary>One per class, in the order of the Class enum (the encyclopedia indexes them by class).</summary>
        public static ClassInfo[] ClassInfos { get; private set; }

        /// <summary>The how-to-play pages' terms.</summary>
        public static readonly string[] HowToPlayPages = { "HowToPlay/page_aim", "HowToPlay/page_pegs", "HowToPlay/page_map" };

        /// <summary>
        /// Each of these prefabs is built once by MenuPrefabs and holds a root object with a script
        /// whose fields point at named UI children made under it.
        /// </summary>
        public static GameObject ClassTabPrefab { get; private set; }
        public static GameObject AchievementIconPrefab { get; private set; }
        public static GameObject BestiaryIconPrefab { get; private set; }
        public static GameObject RunSummaryLinePrefab { get; private set; }
        public static GameObject TutorialWindowPrefab { get; private set; }

        /// <summary>An orb or relic icon of the loadout screen and of the loadout editor's catalogue.</summary>
        public static GameObject LoadoutIconPrefab { get; private set; }
        /// <summary>
        /// The loadout editor's rows: an orb row has add, remove and delete buttons and an amount
        /// text, while a relic row has only a delete button.
        /// </summary>
        public static GameObject OrbItemPrefab { get; private set; }
        public static GameObject RelicItemPrefab { get; private set; }

        /// <summary>The sound the options play when the effects' volume changes.</summary>
        public static AudioClip MenuSfxTest { get; private set; }

        /// <summary>
        /// A silent ten-second mono clip made in FillMenus; no sample data is written to it.
        /// </summary>
        public static AudioClip EncirclepediaMusic { get; private set; }

        /// <summary>The tooltip that the TooltipManager instantiates for orbs, relics and status effects.</summary>
        public static GameObject TooltipPrefab { get; private set; }

        /// <summary>
        /// One row per term: column 0 is the localization key, column 1 the English text and column
        /// 2 the French text. FillMenus walks the rows, so a new term is just a new row with all
        /// three columns.
        /// </summary>
        private static readonly string[,] MenuTerms =
        {
            { "Menu/Options/off", "Off", "Désactivé" },
            { "Menu/Options/on", "On", "Activé" },
            { "Menu/Options/hold", "Hold", "Maintenir" },
            { "Menu/Options/toggle", "Toggle", "Basculer" },
            { "Menu/Options/fullscreen", "Fullscreen", "Plein écran" },
            { "Menu/Options/borderless", "Borderless", "Sans bordure" },
            { "Menu/Options/windowed", "Windowed", "Fenêtré" },
            { "Menu/Options/low", "Low", "Faible" },
            { "Menu/Options/high", "High", "Élevé" },
            { "Menu/Options/static", "Static", "Fixe" },
            { "Menu/Options/animated", "Animated", "Animé" },
            { "HowToPlay/page_aim", "Aim with the pointer and fire an orb.", "Visez et lancez un orbe." },
            { "HowToPlay/page_pegs", "Every peg the orb hits adds damage.", "Chaque picot touché ajoute des dégâts." },
            { "HowToPlay/page_map", "Pick your way across the map.", "Choisissez votre chemin sur la carte." },
            { "Tutorial/stone_aim", "This is your first orb: aim it at the pegs.", "Voici votre premier orbe : visez les picots." },
            { "Tutorial/stone_damage", "Each peg it hits adds to its attack.", "Chaque picot touché renforce son attaque." },
            { "Menu/Encirclepedia/all_classes_label", "All classes", "Toutes les classes" },
            { "Enemies/slime_name", "Slime", "Slime" },
            { "Enemies/bat_name", "Bat", "Chauve-souris" },
        };

        /// <summary>
        /// This one list feeds both the English achievement names and the database's achievement
        /// list, so an id added here appears in both.
        /// </summary>
        private static readonly AchievementData.AchievementId[] ListedAchievements =
        {
            AchievementData.AchievementId.DEFEAT_SLIME_BOSS,
            AchievementData.AchievementId.CLEAR_PEGBOARD,
            AchievementData.AchievementId.DEAL_EXACTLY_ONE_DAMAGE,
            AchievementData.AchievementId.MULTIPLE_CRITS,
            AchievementData.AchievementId.MULTIPLE_SLIME_BOUNCES,
            AchievementData.AchievementId.POISON_AMOUNT_ON_ENEMY,
            AchievementData.AchievementId.SHIELD_AMOUNT_AT_END_OF_BATTLE,
        };

        /// <summary>
        /// Sets up localization before anything else so the terms exist when menus read them. It
        /// then loads the achievement database and the class infos, hooks the tutorial onto the
        /// stone orb, creates the two audio clips and finally builds the prefabs.
        /// </summary>
        static partial void FillMenus()
        {
            // The language names given here must match the names passed to SetTranslation below.
            var language = new LanguageSourceData();
            language.AddLanguage("English", "en");
            language.AddLanguage("Français", "fr");
            // GetLength(0) counts the rows of the two-dimensional table, so every key gets both
            // its English and French text.
            for (int i = 0; i < MenuTerms.GetLength(0); i++)
            {
                language.SetTranslation(MenuTerms[i, 0], "English", MenuTerms[i, 1]);
                language.SetTranslation(MenuTerms[i, 0], "Français", MenuTerms[i, 2]);
            }
            // Only an English name is set for achievements. It is derived from the enum name, so
            // no table entry is needed.
            foreach (AchievementData.AchievementId id in ListedAchievements)
            {
                // Worked example: DEFEAT_SLIME_BOSS becomes "defeat slime boss", and the next line
                // capitalizes the first character to give "Defeat slime boss".
                string words = id.ToString().Replace('_', ' ').ToLowerInvariant();
                // The key embeds the enum's numeric value, so renumbering the enum changes the key
                // that the achievement screens must ask for.
                language.SetTranslation("Achievements/NEW_ACHIEVEMENT_16_" + (int)id + "_NAME", "English", char.ToUpperInvariant(words[0]) + words.Substring(1));
            }
            // The source is registered only after all its translations are set.
            LocalizationManager.AddSource(language);

            // The asset is filled in place; its achievement list is replaced with fresh
            // Achievement objects built from the ids.
            AchievementDatabase = Asset<AchievementDatabase>("AchievementDatabase");
            AchievementDatabase.achievementList = new List<Achievement>(Array.ConvertAll(ListedAchievements, id => new Achievement(id)));

            // Only Peglin starts unlocked. Each other class names the achievement that unlocks it,
            // and Roundrel and Peglin name the same one.
            ClassInfos = new[]
            {
                ClassInfoFor(Class.Peglin, "peglin", true, AchievementData.AchievementId.POISON_AMOUNT_ON_ENEMY),
                ClassInfoFor(Class.Balladin, "warrior", false, AchievementData.AchievementId.SHIELD_AMOUNT_AT_END_OF_BATTLE),
                ClassInfoFor(Class.Roundrel, "rogue", false, AchievementData.AchievementId.POISON_AMOUNT_ON_ENEMY),
                ClassInfoFor(Class.Spinventor, "spinventor", false, AchievementData.AchievementId.MULTIPLE_SLIME_BOUNCES),
            };

            // The stone, the first orb of a run, teaches aiming the first time it is drawn.
            GameObject stone = Orbs.Find(o => o.name == "StoneOrb") ?? Orbs[0];
            // The component goes on the orb object held in Orbs itself, so every use of that orb
            // carries the tutorial.
            var tutorial = stone.AddComponent<TutorialElement>();
            // The save key comes from the orb's name, for example "Tutorial_StoneOrb". If StoneOrb
            // is absent, it uses the name of the first orb instead.
            tutorial.prefSaveKey = "Tutorial_" + stone.name;
            // Two keys, one per tutorial page in the order shown, are handed to Scenes.Wire under
            // the field name "_tutorialTextLocKey".
            Scenes.Wire(tutorial, "_tutorialTextLocKey", new[] { "stone_aim", "stone_damage" });

            // At 44100 samples per second, 4410 samples is 0.1 seconds of mono audio, short enough
            // to replay on each volume change.
            MenuSfxTest = AudioClip.Create("OptionsSfxTest", 4410, 1, 44100, false);
            EncirclepediaMusic = AudioClip.Create("EncirclepediaMusic", 441000, 1, 44100, false);
            MenuPrefabs();
        }

        /// <summary>
        /// Fills the asset named "ClassInfo" plus the enum name, for example "ClassInfoBalladin".
        /// The loc keys come from the short key and not the class name: Balladin with "warrior"
        /// gives "Classes/warrior_class_title" and "Classes/warrior_class_description".
        /// </summary>
        private static ClassInfo ClassInfoFor(Class characterClass, string key, bool startsUnlocked, AchievementData.AchievementId unlock)
        {
            var info = Asset<ClassInfo>("ClassInfo" + characterClass);
            info.characterClass = characterClass;
            info.startsUnlocked = startsUnlocked;
            info.unlockAchievementId = unlock;
            info.classNameLocKey = "Classes/" + key + "_class_title";
            info.classDescriptionLocKey = "Classes/" + key + "_class_description";
            return info;
        }

        /// <summary>
        /// Each Prefab call takes a name and a callback that adds components to the new object. In
        /// the callbacks, Scenes.Ui is given a child name and a parent transform, and its returned
        /// component is stored on the root script.
        /// </summary>
        private static void MenuPrefabs()
        {
            ClassTabPrefab = Prefab("ClassTab", go =>
            {
                // The RectTransform is added first so the root is laid out as UI before its
                // children are made.
                go.AddComponent<RectTransform>();
                Button button = go.AddComponent<Button>();
                var tab = go.AddComponent<ClassTab>();
                // The Animator is added with no controller assigned here.
                tab.tabAnimator = go.AddComponent<Animator>();
                tab.characterSprite = Scenes.Ui<Image>("ClassTabSprite", go.transform);
                tab.tabBackground = Scenes.Ui<Image>("ClassTabBackground", go.transform);
                // The cruciball level text is made under the cruciball image rather than under the
                // tab root.
                tab.cruciballDisplay = Scenes.Ui<TextMeshProUGUI>("ClassTabCruciballLevel", Scenes.Ui<Image>("ClassTabCruciball", go.transform).transform);
                // This is the same persistent wiring that PersistentButton does, so the click
                // reaches each copy's own ClassTab.
                UnityEventTools.AddPersistentListener(button.onClick, tab.Clicked);
            });
            AchievementIconPrefab = Prefab("AchievementIcon", go =>
            {
                go.AddComponent<RectTransform>();
                var icon = go.AddComponent<AchievementIcon>();
                icon.image = Scenes.Ui<Image>("AchievementImage", go.transform);
                // The grayscale effect sits on the image's object, while the frame's effect comes
                // straight from Scenes.Ui.
                icon.achievementGrayscale = icon.image.gameObject.AddComponent<UIEffect>();
                icon.frameGrayscale = Scenes.Ui<UIEffect>("AchievementFrame", go.transform);
                icon.nameRibbon = Scenes.Ui<Image>("AchievementRibbon", go.transform).gameObject;
                icon.nameText = Scenes.Ui<TextMeshProUGUI>("AchievementName", icon.nameRibbon.transform);
                // The name ribbon starts hidden; the bestiary icon's ribbon, by contrast, is left
                // visible.
                icon.nameRibbon.SetActive(false);
                // This button gets no click listener here.
                Scenes.Button("AchievementButton", go.transform, null);
            });
            BestiaryIconPrefab = Prefab("BestiaryIcon", go =>
            {
                go.AddComponent<RectTransform>();
                var icon = go.AddComponent<BestiaryIcon>();
                icon.image = Scenes.Ui<Image>("EnemyImage", go.transform);
                icon.unknownEnemyEffect = icon.image.gameObject.AddComponent<UIEffect>();
                icon.frame = Scenes.Ui<Image>("EnemyFrame", go.transform);
                icon.frameGrayscale = icon.frame.gameObject.AddComponent<UIEffect>();
                icon.background = Scenes.Ui<Image>("EnemyBackground", go.transform);
                icon.newIcon = Scenes.Ui<Image>("EnemyNew", go.transform);
                icon.shade = Scenes.Ui<Image>("EnemyShade", go.transform).gameObject;
                // The shade starts hidden.
                icon.shade.SetActive(false);
                icon.nameRibbon = Scenes.Ui<Image>("EnemyRibbon", go.transform).gameObject;
                icon.nameText = Scenes.Ui<TextMeshProUGUI>("EnemyName", icon.nameRibbon.transform);
                // Black is the colour stored for enemies not yet seen.
                icon.unseenColor = Color.black;
                Scenes.Button("EnemyButton", go.transform, null);
            });
            RunSummaryLinePrefab = Prefab("RunSummaryLine", go =>
            {
                go.AddComponent<RectTransform>();
                go.AddComponent<Image>();
                Button button = go.AddComponent<Button>();
                var line = go.AddComponent<RunSummaryLine>();
                line.headerText = Scenes.Ui<TextMeshProUGUI>("RunHeader", go.transform);
                line.dateTimeText = Scenes.Ui<TextMeshProUGUI>("RunDate", go.transform);
                line.customGameText = Scenes.Ui<TextMeshProUGUI>("RunCustom", go.transform);
                line.classImage = Scenes.Ui<Image>("RunClass", go.transform);
                line.cruciballDisplay = Scenes.Ui<CruciballDisplay>("RunCruciball", go.transform);
                line.seedDisplay = Scenes.Ui<SeedDisplay>("RunSeed", go.transform);
                // A click on the line itself calls ShowLineDetails.
                UnityEventTools.AddPersistentListener(button.onClick, line.ShowLineDetails);
            });
            TutorialWindowPrefab = Prefab("TutorialWindow", go =>
            {
                go.AddComponent<RectTransform>();
                go.AddComponent<Image>();
                var window = go.AddComponent<TutorialWindow>();
                // The window's private fields are filled through Scenes.Wire by field name, so a
                // renamed field in TutorialWindow must be renamed here too.
                Scenes.Wire(window, "_mainText", Scenes.Ui<TextMeshProUGUI>("TutorialText", go.transform));
                Scenes.Wire(window, "_pagesText", Scenes.Ui<TextMeshProUGUI>("TutorialPages", go.transform));
                // The listeners target the prefab's own TutorialWindow. Unity remaps such
                // references inside an instantiated hierarchy, so each copy calls its own window.
                Scenes.Wire(window, "_nextPageButton", PersistentButton("TutorialNext", go.transform, window.NextPage));
                Scenes.Wire(window, "_previousPageButton", PersistentButton("TutorialPrevious", go.transform, window.PreviousPage));
                Scenes.Wire(window, "_finishTutorialButton", PersistentButton("TutorialFinish", go.transform, window.FinishTutorial));
            });
            LoadoutIconPrefab = Prefab("LoadoutIcon", go =>
            {
                go.AddComponent<RectTransform>();
                var icon = go.AddComponent<LoadoutIcon>();
                // The button and the background image sit on the root, while the icon picture is a
                // child.
                icon.button = go.AddComponent<Button>();
                icon.backgroundImage = go.AddComponent<Image>();
                icon.image = Scenes.Ui<Image>("LoadoutIconImage", go.transform);
                // This effect is added but not stored on the icon.
                icon.image.gameObject.AddComponent<UIEffect>();
                icon.dropShadow = Scenes.Ui<Image>("LoadoutIconShadow", go.transform);
                icon.text = Scenes.Ui<TextMeshProUGUI>("LoadoutIconAmount", go.transform);
                go.AddComponent<MouseOverDetectorPointerHandler>();
                go.AddComponent<SelectionEventListener>();
                // The selection arrow is a child image carrying ArrowSelection, the same pattern
                // used by the orb and relic rows.
                Scenes.Ui<Image>("LoadoutIconArrow", go.transform).gameObject.AddComponent<ArrowSelection>();
            });
            OrbItemPrefab = Prefab("OrbItem", go =>
            {
                go.AddComponent<RectTransform>();
                go.AddComponent<Image>();
                go.AddComponent<Button>();
                var item = go.AddComponent<LoadoutEditorOrbItem>();
                item.iconImage = Scenes.Ui<Image>("OrbItemIcon", go.transform);
                item.nameText = Scenes.Ui<TextMeshProUGUI>("OrbItemName", go.transform);
                item.amountText = Scenes.Ui<TextMeshProUGUI>("OrbItemAmount", go.transform);
                // The three buttons are wired but not stored on the item: add calls AddOne, remove
                // calls DeleteOne and delete calls DeleteOrb.
                PersistentButton("OrbItemAdd", go.transform, item.AddOne);
                PersistentButton("OrbItemRemove", go.transform, item.DeleteOne);
                PersistentButton("OrbItemDelete", go.transform, item.DeleteOrb);
                Scenes.Ui<Image>("OrbItemArrow", go.transform).gameObject.AddComponent<ArrowSelection>();
            });
            RelicItemPrefab = Prefab("RelicItem", go =>
            {
                go.AddComponent<RectTransform>();
                go.AddComponent<Image>();
                go.AddComponent<Button>();
                var item = go.AddComponent<LoadoutEditorRelicItem>();
                item.iconImage = Scenes.Ui<Image>("RelicItemIcon", go.transform);
                item.nameText = Scenes.Ui<TextMeshProUGUI>("RelicItemName", go.transform);
                // Unlike the orb row, the relic row keeps a reference to its delete button.
                item.deleteButton = PersistentButton("RelicItemDelete", go.transform, item.DeleteRelic);
                Scenes.Ui<Image>("RelicItemArrow", go.transform).gameObject.AddComponent<ArrowSelection>();
            });
            TooltipPrefab = Prefab("Tooltip", go =>
            {
                go.AddComponent<RectTransform>();
                var tooltip = go.AddComponent<Tooltip>();
                tooltip.nameText = Scenes.Ui<TextMeshProUGUI>("TooltipName", go.transform);
                // The damage and crit texts are children of this object, so deactivating it hides
                // both.
                tooltip.damageInfo = Scenes.Ui<Image>("TooltipDamage", go.transform).gameObject;
                tooltip.damageText = Scenes.Ui<TextMeshProUGUI>("TooltipDamageText", tooltip.damageInfo.transform);
                tooltip.critText = Scenes.Ui<TextMeshProUGUI>("TooltipCritText", tooltip.damageInfo.transform);
                tooltip.descriptionText = Scenes.Ui<TextMeshProUGUI>("TooltipDescription", go.transform);
                // A Localize component goes on the description text object.
                tooltip.descriptionText.gameObject.AddComponent<Localize>();
                tooltip.keywordDesc = Scenes.Ui<TooltipKeywordDescriptions>("TooltipKeywords", go.transform);
            });
        }

        /// <summary>A prefab's button whose onClick (kept by the prefab, so by its copies) calls the method.</summary>
        private static Button PersistentButton(string name, Transform parent, UnityEngine.Events.UnityAction onClick)
        {
            // Scenes.Button is given no callback; the click is bound only through the persistent
            // listener added next.
            Button button = Scenes.Button(name, parent, null);
            UnityEventTools.AddPersistentListener(button.onClick, onClick);
            return button;
        }
    }
}
