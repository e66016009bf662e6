// The run's content: relics of each rarity that the code offers, the one playable class (its character prefab and
// loadout; its ClassInfo is the menus' Content.ClassInfos), the seed symbols, and the fields of the run's shared
// assets (relic and deck managers, difficulty, secret seeds, the player's health).
using System.Collections.Generic;
using Data.Deck;
using PeglinUI.LoadoutManager;
using PeglinUI.MainMenu;
using Peglin.ClassSystem;
using Relics;
using Seeding;
using UnityEngine;

namespace Host
{
    public static partial class Content
    {
        public const float StartingHealth = 100f;

        /// <summary>Every relic of the game, in the RelicManager's global set.</summary>
        public static RelicSet GlobalRelics { get; private set; }

        public static Relic ConsolationPrize { get; private set; }

        /// <summary>The playable class's loadout, and the loadouts of all classes (one).</summary>
        public static ClassLoadoutData PeglinLoadout { get; private set; }
        public static ClassLoadoutPairs[] ClassLoadouts { get; private set; }

        /// <summary>The class's character on the main menu (a SelectableCharacter).</summary>
        public static GameObject PeglinCharacter { get; private set; }

        /// <summary>Every orb that a run can offer (Content.Orbs), and the class's starting deck.</summary>
        public static OrbPool OrbPool { get; private set; }
        public static DeckData StartingDeck { get; private set; }

        public static SeedSymbols SeedSymbols { get; private set; }

        static partial void FillRun()
        {
            // The loadout screen's icons read each orb's sprite: missing art is a blank one.
            foreach (GameObject orb in Orbs)
            {
                SpriteRenderer renderer = orb.GetComponentInChildren<SpriteRenderer>(true);
                if (renderer.sprite == null)
                {
                    renderer.sprite = BlankSprite(orb.name);
                }
            }

            ConsolationPrize = Relic("ConsolationPrize", "consolation_prize", RelicEffect.NONE, RelicRarity.NONE);
            Relic classRelic = Relic("PeglinsPouch", "peglin_pouch", RelicEffect.ADDITIONAL_END_BATTLE_HEAL, RelicRarity.UNAVAILABLE);
            GlobalRelics = Asset<RelicSet>("GlobalRelics");
            Scenes.Wire(GlobalRelics, "_relics", new List<Relic>
            {
                Relic("SmallHeart", "small_heart", RelicEffect.MAX_HEALTH_SMALL, RelicRarity.COMMON),
                Relic("ReloadPotion", "reload_potion", RelicEffect.HEAL_ON_RELOAD, RelicRarity.COMMON),
                Relic("SpareBag", "spare_bag", RelicEffect.ADDITIONAL_DISCARD, RelicRarity.COMMON),
                Relic("CoinMagnet", "coin_magnet", RelicEffect.INCREASED_NAV_GOLD, RelicRarity.COMMON),
                Relic("MediumHeart", "medium_heart", RelicEffect.MAX_HEALTH_MEDIUM, RelicRarity.RARE),
                Relic("ThickSkin", "thick_skin", RelicEffect.REDUCE_LOST_HEALTH, RelicRarity.RARE),
                Relic("WarmGlow", "warm_glow", RelicEffect.ALL_ORBS_BUFF, RelicRarity.RARE),
                Relic("LargeHeart", "large_heart", RelicEffect.MAX_HEALTH_LARGE, RelicRarity.BOSS),
                Relic("LastStand", "last_stand", RelicEffect.LOW_HEALTH_INCREASED_DAMAGE, RelicRarity.BOSS),
                classRelic
            });

            StartingDeck = Asset<DeckData>("PeglinStartingDeck");
            GameObject stone = Orbs.Find(o => o.name == "StoneOrb") ?? Orbs[0];
            GameObject spark = Orbs.Find(o => o.name == "SparkOrb") ?? Orbs[Orbs.Count - 1];
            StartingDeck.Balls = new List<GameObject> { stone, stone, stone, spark };
            PeglinLoadout = Asset<ClassLoadoutData>("PeglinLoadout");
            PeglinLoadout.Class = Class.Peglin;
            PeglinLoadout.StartingOrbs = new List<GameObject>(StartingDeck.Balls);
            PeglinLoadout.StartingRelics = new List<Relic> { classRelic };
            ClassLoadouts = new[] { new ClassLoadoutPairs { Class = Class.Peglin, Loadout = PeglinLoadout } };

            classRelic.sprite = BlankSprite(classRelic.name);
            PeglinCharacter = Prefab("Peglin", go =>
            {
                go.AddComponent<BoxCollider2D>().size = new Vector2(1.5f, 1.5f);
                var character = go.AddComponent<SelectableCharacter>();
                character.characterClass = Class.Peglin;
                character.startsUnlocked = true;
                character.classNameLocKey = "Classes/peglin_class_title";
                character.classDescriptionLocKey = "Classes/peglin_class_description";
                character.classRelicNameLocKey = classRelic.nameKey;
                character.classRelicDescriptionLocKey = classRelic.descKey;
                character.classRelicIcon = classRelic.sprite;
                character.nameScrollImage = BlankSprite("peglin_name_scroll");
                GameObject body = Child(go, "PeglinSprite");
                body.AddComponent<SpriteRenderer>().sprite = BlankSprite("peglin");
                body.AddComponent<Animator>();
                body.AddComponent<Peglin.AnimationEventBroadcaster>();
                character.highlight = Child(go, "PeglinHighlight");
                character.highlight.SetActive(false);
            });
            BalladinCharacter = LockedCharacter();

            OrbPool = Asset<OrbPool>("OrbPool");
            OrbPool.AvailableOrbs = Orbs.ToArray();
            SeedSymbols = Asset<SeedSymbols>("SeedSymbols");
            SeedSymbols.seedSymbols = new List<Sprite>();
            for (int i = 0; i < 9; i++)
            {
                SeedSymbols.seedSymbols.Add(BlankSprite("seed_symbol_" + i));
            }

            FillRunAssets();
        }

        /// <summary>The shared assets' fields, as their asset files hold them.</summary>
        private static void FillRunAssets()
        {
            Scenes.Wire(PlayerMaxHealth, "_initialValue", StartingHealth);
            Scenes.Wire(PlayerHealth, "_initialValue", StartingHealth);
            Scenes.Wire(PlayerHealth, "_maxVariable", PlayerMaxHealth);

            Scenes.Wire(RelicManager, "_deckManager", DeckManager);
            Scenes.Wire(RelicManager, "_secretSeedManager", SecretSeedManager);
            Scenes.Wire(RelicManager, "_globalRelics", GlobalRelics);
            Scenes.Wire(RelicManager, "_classLoadouts", ClassLoadouts);
            Scenes.Wire(RelicManager, "_playerHealth", PlayerHealth);
            Scenes.Wire(RelicManager, "_maxPlayerHealth", PlayerMaxHealth);
            RelicManager.consolationPrize = ConsolationPrize;

            Scenes.Wire(DeckManager, "_relicManager", RelicManager);
            Scenes.Wire(DeckManager, "_secretSeedManager", SecretSeedManager);
            Scenes.Wire(DeckManager, "_debugDeck", StartingDeck);
            DeckManager.OrbPool = OrbPool;
            // The deck's orbs wait in containers that stay inactive, so that they do not run as live orbs.
            DeckManager.completeDeckOrbContainerPrefab = Prefab("CompleteDeck", go => go.SetActive(false)).AddComponent<CompleteDeckOrbContainer>();
            DeckManager.battleDeckOrbContainerPrefab = Prefab("BattleDeck", go => go.SetActive(false)).AddComponent<BattleDeckOrbContainer>();

            CruciballManager.currentClass = Class.Peglin;
            // The harder levels add a stone, the class's first starting orb, to the deck.
            CruciballManager.stonePrefab = StartingDeck.Balls[0].GetComponent<PachinkoBall>();

            Scenes.Wire(SecretSeedManager, "_relicManager", RelicManager);
            Scenes.Wire(SecretSeedManager, "_deckManager", DeckManager);
            Scenes.Wire(SecretSeedManager, "_secretSeeds", SecretSeeds());
        }

        private static Relic Relic(string name, string locKey, RelicEffect effect, RelicRarity rarity)
        {
            Relic relic = Asset<Relic>(name);
            relic.locKey = locKey;
            relic.englishDisplayName = name;
            relic.effect = effect;
            relic.globalRarity = rarity;
            return relic;
        }

        /// <summary>A placeholder for missing art: an empty sprite.</summary>
        public static Sprite BlankSprite(string name)
        {
            Sprite sprite = Sprite.Create(null, new Rect(0f, 0f, 16f, 16f), new Vector2(0.5f, 0.5f));
            sprite.name = name;
            return sprite;
        }
    }
}
