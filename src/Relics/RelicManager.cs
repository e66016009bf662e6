/*
 * Tracks the relics owned during a run and decides which relics are offered next, as a Unity
 * ScriptableObject asset reached through serialized references. PopulateRelicPools sorts the
 * global relics into per-rarity pools for the chosen class and builds class-aware All* lists;
 * SetupInternalRelicPools then copies the pools into shrinking working lists and shuffles the All*
 * lists into rotating queues. Offers come either at random from the working lists or from the
 * queues, with class-rarity checks, secret-seed pools, rarity fallbacks and a consolation prize
 * when nothing fits. AddRelic records ownership and acquisition order and seeds the counters that
 * AttemptUseRelic spends, broadcasting changes through static delegates. SaveRelicData and
 * LoadRelicData persist owned relics, counters, working lists and queue orders so a resumed run
 * draws the same sequence.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Peglin;
using Peglin.ClassSystem;
using System.Linq;
using Map;
using PeglinUtils;
using Battle.StatusEffects;
using ToolBox.Serialization;
using Saving;
using PixelCrushers.DialogueSystem;
using Seeding;
using System;
using PeglinUI;

namespace Relics 
{
     [CreateAssetMenu(fileName = "RelicManager", menuName = "Managers/RelicManager")]
    public class RelicManager : ScriptableObject
    {
        #region relic constants

        public static readonly float CHEST_RARE_CHANCE = 0.275f;
        public readonly float PEG_TO_BOMB_CHANCE = 0.05f;

        public const float BOMB_SPLASH_DISTANCE = 1.8f;

        public const float REFRESH_SPLASH_DISTANCE = 1.5f;
        public readonly float REFRESH_POTION_HEAL_AMOUNT = 1f;

        public const float HEAL_ON_RELOAD_AMOUNT = 6;

        /// <summary>
        /// Besides its own use, this value (10) is what GetBagOfOrangePegsMultiplier returns below
        /// 1% of pegs remaining and the heal amount requested by CoinsProvideHealingRelicCallback,
        /// so changing it changes both.
        /// </summary>
        public const float ADDITIONAL_BOMB_DAMAGE = 10;
        public const float ADDITIONAL_BOMB_DAMAGE2 = 15;

        /// <summary>
        /// Max-health bonuses applied by AddRelic for the MAX_HEALTH_SMALL, MEDIUM and LARGE
        /// effects, where the added amount is one higher when INCREASE_MAX_HP_GAIN is owned;
        /// RemoveRelic subtracts these bare amounts.
        /// </summary>
        private const float MAX_HP_SMALL_AMOUNT = 15;
        private const float MAX_HP_MEDIUM_AMOUNT = 25;
        private const float MAX_HP_LARGE_AMOUNT = 50;
        
        public const float INFLIGHT_DAMAGE_INTERVAL = 1.75f;
        /// <summary>
        /// Declared static without readonly, unlike the constants around it, so any code that
        /// reaches the class can change it at runtime; the same holds for the other plain static
        /// fields in this region.
        /// </summary>
        public static float SKULL_WAND_SELF_DMG = 3;

        public const float MATRYOSHKA_STRENGTH_REDUCTION = 2;
        public readonly int MATRYOSHKA_MULTIBALL_LEVEL = 1;

        public const int BASIC_STONE_DAMAGE_BOOST = 1;
        public const int BASIC_STONE_CRIT_BOOST = 2;

        public const int SUPER_BOOTS_HEAL_AMOUNT = 1;

        /// <summary>
        /// A fraction of a point per orb; GetDeckSizeHealValue multiplies it by the deck size and
        /// by 100, so each orb contributes about one point.
        /// </summary>
        public const float ADDITIONAL_END_BATTLE_HEAL_PER_ORB = 0.01f;

        public const float DMG_ON_HEAL_MULT = 3;

        public static float ECHO_CHAMBER_PERCENT = 0.1f;
        /// <summary>
        /// Health-ratio thresholds read by UpdateHealthDependentRelics: at or below 0.5 of max
        /// health the guaranteed-crit relic is enabled, and at or below 0.25 the increased-damage
        /// relic is enabled.
        /// </summary>
        public static float LOW_HEALTH_DOUBLE_DAMAGE = 0.25f;
        public static float GUARANTEED_CRIT_HEALTH_PERCENT = 0.5f;

        public static float ALL_ORBS_BUFF_DMG_REDUCTION = 4f;
        public static float ALL_ORBS_BUFF_CRIT_REDUCTION = 4f;

        public static int ALL_ORBS_BUFF_AMOUNT = 4;
        public static int ALL_ORBS_DEBUFF_AMOUNT = -4;
        public static int FIRST_PEG_HIT_BUFF_AMOUNT = 10;

        public static int ADDITIONAL_BOMB_AMOUNT = 3;
        public static readonly float RELOAD_DAMAGE = 20f;

        public const float STRONG_SHOT_POWER = 2;
        public const float WEAK_SHOT_POWER = .5f;

        public const int BALLWARK_AMOUNT_ON_SHIELD_CREATE = 4;
        public const int BALLWARK_AMOUNT_ON_SHIELD_DESTROY = 4;

        public const int PEG_SLIMED_BUFF_AMOUNT = 5;

        public const int DUPLICATION_STATION_MULTIBALL = 1;
        public static readonly float DAMAGE_RETURN_MODIFIER = 2;
        public const float BAG_OF_ORANGE_PEGS_DEFAULT_VALUE = 1;

        public const int UNIQUE_ORB_DAMAGE_BUFF = 1;
        public const int UNIQUE_ORB_CRIT_BUFF = 2;

        public const int BALLUSION_ON_CRIT_AMOUNT = 10;
        /// <summary>
        /// Used both as the SPAWN_BOMB_ON_PEG_HITS countdown length and as the starting value of
        /// currentHitsNeededToSpawnSquirrel, so one edit moves both.
        /// </summary>
        public const int SQUIRREL_HITS_UNTIL_SPAWN = 30;

        public const float EXTRA_BALLUSION_LOSS = .5f;
        public const int BALLUSION_GAIN_ON_ADDITIONAL_SPAWN = 10;

        public const int NUM_SPINESSE_GAIN_FOR_CRITS = 1;

        public const float SELF_DAMAGE_GAIN_BALLWARK_MULTIPLIER = 2;
        public const float DISCARD_GAIN_CRIT_BALLUSION_MULTIPLIER = 2;

        public const int REFRESH_UPGRADES_PEGS_AMOUNT = 1;

        public const int COINS_PROVIDE_HEALING_AMOUNT = 10;
        public const int COINS_PROVIDE_BALLUSION_AMOUNT = 1;

        public const int ATTACKS_APPLY_TRANSPHERENCY_AMOUNT = 2;
        public const int ALL_ATTACKS_APPLY_EXPLOITABALL_AMOUNT = 1;
        public const int ALL_ATTACKS_APPLY_EXPLOITABALL_CRIT_AMOUNT = 2;

        public const int DAMAGE_REDUCTION_SLIME_CREATED_WHEN_DAMAGED = 1;

        public const int TEMP_CRITS_CREATED_ON_CRIT_PEG_HIT = 2;

        public const int START_WITH_EXTRA_COINS_AMOUNT = 5;

        public const int LEAF_REFRESH_ADD_COUNT = 10;
        public const float LEAF_MAX_PEGS_REFRESHED_PERCENTAGE = .08f;
        public const int LEAF_MIN_PEGS_REFRESHED = 5;

        /// <summary>
        /// Slime types that GetRandomPrimeSlimeType will not return; every other Peg.SlimeType
        /// member is a candidate.
        /// </summary>
        private static readonly List<Peg.SlimeType> primeSlimeExclusions = new List<Peg.SlimeType>
        {
            Peg.SlimeType.None,
            Peg.SlimeType.Slow,
            Peg.SlimeType.Web,
            Peg.SlimeType.Yolk,
            Peg.SlimeType.FlameOverlay,
        };
        #endregion
        #region Relic Dictionaries

        /// <summary>
        /// Number of AttemptUseRelic calls between triggers for each countdown relic, and the value
        /// the countdown refills to after firing. AddRelic copies it into
        /// _relicRemainingCountdowns, and AttemptUseCountdownRelicManyTimes uses it as the cycle
        /// length. An entry of 0 goes negative on the first decrement, so that relic fires on every
        /// call.
        /// </summary>
        public static readonly Dictionary<RelicEffect, int> relicCountdownValues = new Dictionary<RelicEffect, int>
        {
            { RelicEffect.APPLIES_HEALING_SLIME, 35 },
            { RelicEffect.LIFESTEAL_PEG_HITS, 5 },
            { RelicEffect.BOMB_FORCE_ALWAYS, 3 },
            { RelicEffect.HEAL_ON_PEG_HITS, 12 },
            { RelicEffect.DAMAGE_TARGETED_PEG_HITS, 2 },
            { RelicEffect.DOUBLE_DAMAGE_HURT_ON_PEG, 25 },
            { RelicEffect.SPAWN_BOMB_ON_PEG_HITS, SQUIRREL_HITS_UNTIL_SPAWN },
            { RelicEffect.ALTERNATE_SHOT_POWER, 2 },
            { RelicEffect.REFRESH_BUFF, 4},
            { RelicEffect.ARMOUR_ON_PEGS_HIT, 10},
            { RelicEffect.CONVERT_COIN_TO_DAMAGE, 3 },
            { RelicEffect.STRENGTH_ON_REFRESH, 3 },
            { RelicEffect.COINS_TO_CRITS, 11 },
            { RelicEffect.MULTIBALL_EVERY_X_SHOTS, 4 },
            { RelicEffect.RANDOM_SLIME_ON_PEGS_HIT, 17 },
            { RelicEffect.BALLWARK_TO_MUSCIRCLE, 10},
            { RelicEffect.GAINING_BALLWARK_GIVES_MUSCIRCLE, 10},
            { RelicEffect.GAMBLIN_IOU, 0 },
            { RelicEffect.CRITS_FOR_SPINESSE, 3},
            { RelicEffect.COINS_PROVIDE_HEALING, 100}
        };

        /// <summary>
        /// Uses allowed per battle; AddRelic copies them into _relicRemainingUsesPerBattle and
        /// ResetBattleRelics restores them. These counts are not written to the save file, unlike
        /// countdowns and per-run uses.
        /// </summary>
        private static readonly Dictionary<RelicEffect, int> relicUsesPerBattleCounts = new Dictionary<RelicEffect, int>
        {
            { RelicEffect.FREE_RELOAD, 1 },
            { RelicEffect.PREVENT_FIRST_DAMAGE, 1 },
            {RelicEffect.START_WITH_STR, 1 },
        };

        /// <summary>
        /// Uses allowed for the whole run; the remaining count is saved together with the
        /// countdowns by CreateRelicCountdownsForSave and restored by
        /// LoadRelicCountdownsFromSaveFile, which sends a countdown display event only for counts
        /// above 1.
        /// </summary>
        public static readonly Dictionary<RelicEffect, int> relicUsesPerRunCounts = new Dictionary<RelicEffect, int>
        {
            { RelicEffect.CREATE_SQUIRRELS_ON_PEGS_HIT, 100 },
            { RelicEffect.PREVENT_LETHAL_DAMAGE, 1 },
        };
        #endregion
        #region unlockable relically data
        public static readonly Dictionary<RelicEffect, RelicEffect> unlockableRelicsOnBeatingTheGame = new Dictionary<RelicEffect, RelicEffect>
        {
            { RelicEffect.BOMB_FORCE_ALWAYS, RelicEffect.LEGACY_METEORITE },
            { RelicEffect.CRITS_STACK, RelicEffect.ANCIENT_FLEECE },
        };

        public static readonly Dictionary<RelicEffect, RelicEffect> unlockableJokeRelics = new Dictionary<RelicEffect, RelicEffect>
        {
            {RelicEffect.CRIT_PIT, RelicEffect.RANDOM_ENEMY_HEALTH},
            {RelicEffect.RANDOM_ENEMY_HEALTH, RelicEffect.ALTERNATE_SHOT_POWER}
        };
        #endregion
        #region invocables
        /// <summary>
        /// Signature for listeners that display a relic's remaining countdown or remaining uses.
        /// </summary>
        public delegate void CountdownRelicEvent(Relic relic, int remainingCountdown);
        public delegate void RelicManagement(Relic relic);
        /// <summary>
        /// Each hook starts as an empty lambda, so Invoke works with no subscribers; being static,
        /// they are shared by every RelicManager asset. OnRelicsReset is invoked with a null relic,
        /// so its handlers must accept null.
        /// </summary>
        public static RelicManagement OnRelicsReset = (Relic r) => {};
        public static RelicManagement OnRelicAdded = (Relic r) => {};
        public static RelicManagement OnRelicRemoved = (Relic r) => {};
        public static RelicManagement OnRelicUsed = (Relic r) => {};
        public static RelicManagement OnRelicEnabled = (Relic relic) => { };
        public static RelicManagement OnRelicDisabled = (Relic relic) => { };
        public static CountdownRelicEvent OnCountdownDecremented = (Relic relic, int countdown) => { };
        #endregion
        #region references
        /// <summary>
        /// _deckManager is used only by AddRelic for ADD_ORBS_AND_UPGRADE; _secretSeedManager
        /// supplies the active secret seed whose custom pools can replace the global rarity lists
        /// and queues.
        /// </summary>
        [Header("References")]
        [SerializeField]
        DeckManager _deckManager;
        [SerializeField]
        private SecretSeedManager _secretSeedManager;
        #endregion
        #region relic information
        /// <summary>
        /// Added by Reset only in debug builds, after the owned-relic dictionaries have been
        /// recreated.
        /// </summary>
        [Header("Relic Information")]
        [Tooltip("These will be included when initialized in a debug build.")]
        [SerializeField]
        private RelicSet _debugRelics = null;
        /// <summary>
        /// Master set of relics; pool population, queue building, save loading and
        /// GetRelicForEffectFromAllData all search it.
        /// </summary>
        [SerializeField]
        private RelicSet _globalRelics;
        public RelicSet globalRelics
        {
            get
            {
                return _globalRelics;
            }
        }
        /// <summary>
        /// Per-class loadouts whose override sets change a relic's rarity for that class;
        /// PopulateRelicPools looks up the one for the chosen class, while
        /// PopulateAllRelicsForQueues reads all of them.
        /// </summary>
        [SerializeField]
        private PeglinUI.LoadoutManager.ClassLoadoutPairs[] _classLoadouts;
        /// <summary>
        /// Offer returned when no valid relic can be drawn; CheckIfRelicValid accepts any relic
        /// sharing its effect, and CheckAndUpdateSeededRelicOffers drops it from results that also
        /// hold real relics.
        /// </summary>
        public Relic consolationPrize;
        /// <summary>
        /// Class-aware entries for global relics, one per rarity the relic has for some class;
        /// filled by PopulateAllRelicsForQueues and searched by effect when seeded offers are
        /// validated.
        /// </summary>
        [NonSerialized] private List<RelicClassRarityOverrides> AllCommonRelics = new List<RelicClassRarityOverrides>();
        [NonSerialized] private List<RelicClassRarityOverrides> AllRareRelics = new List<RelicClassRarityOverrides>();
        [NonSerialized] private List<RelicClassRarityOverrides> AllBossRelics = new List<RelicClassRarityOverrides>();
        /// <summary>
        /// Rotating draw queues built from the shuffled lists in SeedRelicDeckOrder; draws dequeue
        /// the head and enqueue it at the back, so the rotation persists between offers and is
        /// saved as-is.
        /// </summary>
        [NonSerialized] private Queue<RelicClassRarityOverrides> AllCommonRelicsRandomQueue = new Queue<RelicClassRarityOverrides>();
        [NonSerialized] private Queue<RelicClassRarityOverrides> AllRareRelicsRandomQueue = new Queue<RelicClassRarityOverrides>();
        [NonSerialized] private Queue<RelicClassRarityOverrides> AllBossRelicsRandomQueue = new Queue<RelicClassRarityOverrides>();

        [HideInInspector] public int currentHitsNeededToSpawnSquirrel = SQUIRREL_HITS_UNTIL_SPAWN;
        #endregion
        #region modifiable stats
        /// <summary>
        /// Shared health variables: AddRelic and RemoveRelic change them for max-health relics, and
        /// UpdateHealthDependentRelics reads their ratio.
        /// </summary>
        [Header("Modifiable Stats")]
        [SerializeField]
        private FloatVariable _playerHealth;
        [SerializeField]
        private FloatVariable _maxPlayerHealth;
        #endregion
        #region other
        [Header("Other")]
        public GameObject squirrelball;
        public GameObject lightningSlimeLineRendererObject;
        #endregion
        #region relic pools
        /// <summary>
        /// Pools built by PopulateRelicPools from each relic's final rarity for the chosen class;
        /// they keep owned relics, and GetRelicsForEffects searches them.
        /// </summary>
        [System.NonSerialized] public List<Relic> CommonRelicPool = new List<Relic>();
        [System.NonSerialized] public List<Relic> RareRelicPool = new List<Relic>();
        [System.NonSerialized] public List<Relic> BossRelicPool = new List<Relic>();
        [System.NonSerialized] public List<Relic> RareScenarioRelicPool = new List<Relic>();
        [System.NonSerialized] public List<Relic> UnavailableRelicPool = new List<Relic>();

        /// <summary>
        /// Working copies of the three pools made by SetupInternalRelicPools; AddRelic removes each
        /// acquired relic from them so random draws skip owned relics, and the save stores them as
        /// the remaining pools.
        /// </summary>
        [System.NonSerialized] private List<Relic> _availableCommonRelics = new List<Relic>();
        [System.NonSerialized] private List<Relic> _availableRareRelics = new List<Relic>();
        [System.NonSerialized] private List<Relic> _availableBossRelics = new List<Relic>();

        /// <summary>
        /// Owned relics keyed by effect, so at most one relic per effect; null until Reset runs,
        /// which several methods trigger lazily.
        /// </summary>
        private Dictionary<RelicEffect, Relic> _ownedRelics;
        /// <summary>
        /// Remaining calls before each countdown relic fires; a missing key is read as the full
        /// value from relicCountdownValues.
        /// </summary>
        private Dictionary<RelicEffect, int> _relicRemainingCountdowns;

        /// <summary>
        /// Remaining uses for per-battle and per-run relics; a missing key is read as the full
        /// table value.
        /// </summary>
        private Dictionary<RelicEffect, int> _relicRemainingUsesPerBattle;
        private Dictionary<RelicEffect, int> _relicRemainingUsesPerRun;

        /// <summary>
        /// Next acquisition index; together with _orderOfRelicsObtained it keeps owned relics
        /// numbered 0..n-1 in acquisition order, which GetOrderedListOfOwnedRelics uses as array
        /// slots.
        /// </summary>
        private int _orderCounter;
        private Dictionary<RelicEffect, int> _orderOfRelicsObtained = new Dictionary<RelicEffect, int>();
        #endregion
        #region class related data
        /// <summary>
        /// Class whose rarity entry CheckIfRelicValid reads; set by PopulateRelicPools and written
        /// into the save.
        /// </summary>
        private Class _selectedClass;
        /// <summary>
        /// Pairs a relic with the rarity it has for each class. Although a struct, its copies share
        /// one dictionary reference, so entries for the same relic in different rarity lists see
        /// the same map.
        /// </summary>
        public struct RelicClassRarityOverrides
        {
            public Relic relic;
            public Dictionary<Class, RelicRarity> classRarities;
            public RelicClassRarityOverrides(Relic relic, Dictionary<Class, RelicRarity> classRarities)
            {
                this.relic = relic;
                this.classRarities = classRarities;
            }
        }
        #endregion
        #region game score related
        /// <summary>
        /// Maps the fraction of pegs left to a multiplier through thresholds checked from high to
        /// low. Example: 0.45 fails the 0.6 test and passes 0.3, giving 2; 0.05 gives 4; anything
        /// under 0.01, including 0, gives 10, the value of ADDITIONAL_BOMB_DAMAGE.
        /// </summary>
        public static float GetBagOfOrangePegsMultiplier(float pegsRemainingPercentage)
        {
            if (pegsRemainingPercentage >= .6f) return BAG_OF_ORANGE_PEGS_DEFAULT_VALUE;
            if (pegsRemainingPercentage >= .3f) return 2;
            if (pegsRemainingPercentage >= .1f) return 3;
            if (pegsRemainingPercentage >= .01f) return 4;
            return ADDITIONAL_BOMB_DAMAGE;
        }
        #endregion
        #region random queue/rarity/class stuff
        /// <summary>
        /// Builds the candidates by parsing each enum name back to its value and dropping the
        /// excluded types, then picks uniformly with UnityEngine.Random, whose int overload
        /// excludes the upper bound. At least one non-excluded member must exist for the index to
        /// be valid.
        /// </summary>
        public static Peg.SlimeType GetRandomPrimeSlimeType()
        {
            var values = System.Enum.GetNames(typeof(Peg.SlimeType));
            var selectableValues = new List<Peg.SlimeType>();
            foreach(var value in values)
            {
                var type = (Peg.SlimeType) System.Enum.Parse(typeof(Peg.SlimeType), value);
                if(!primeSlimeExclusions.Contains(type))
                {
                    selectableValues.Add(type);
                }
            }
            return selectableValues[UnityEngine.Random.Range(0, selectableValues.Count)];
        }
        /// <summary>
        /// Treats each gold coin gained as one step of the COINS_PROVIDE_HEALING countdown, running
        /// the heal callback once per completed 100-coin cycle; does nothing when that relic is not
        /// owned.
        /// </summary>
        public void DoCoinsProvideHealingRelicsEffect(int amountOfGoldAdded)
        {
            AttemptUseCountdownRelicManyTimes(RelicEffect.COINS_PROVIDE_HEALING, amountOfGoldAdded, CoinsProvideHealingRelicCallback);
            
        }
        /// <summary>
        /// Requests a heal of 10 through the player health controller's static event, once per
        /// countdown trigger.
        /// </summary>
        private void CoinsProvideHealingRelicCallback()
        {
            Battle.PlayerHealthController.OnExternalHealRequested.Invoke(ADDITIONAL_BOMB_DAMAGE);
        }
        /// <summary>
        /// These return the current queue instances; SeedRelicDeckOrder replaces them with new
        /// queues, so a reference kept from before reseeding goes stale.
        /// </summary>
        public Queue<RelicClassRarityOverrides> CurrentCommonRelicsQueue
        {
            get
            {
                    return AllCommonRelicsRandomQueue;
            }
        }
        public Queue<RelicClassRarityOverrides> CurrentRareRelicsQueue
        {
            get
            {
                    return AllRareRelicsRandomQueue;
            }
        }
        public Queue<RelicClassRarityOverrides> CurrentBossRelicsQueue
        {
            get
            {
                    return AllBossRelicsRandomQueue;
            }
        }
        /// <summary>
        /// Empties only the public per-rarity pools; the working lists, All* lists and queues stay
        /// as they are until SetupInternalRelicPools or PopulateRelicPools runs.
        /// </summary>
        public void ResetRelicPools()
        {
            CommonRelicPool.Clear();
            RareRelicPool.Clear();
            BossRelicPool.Clear();
            RareScenarioRelicPool.Clear();
            UnavailableRelicPool.Clear();
        }
        /// <summary>
        /// Must follow PopulateRelicPools: copies its pools into the working lists that random
        /// draws read and AddRelic shrinks, then shuffles the All* lists into fresh queues for
        /// seeded draws.
        /// </summary>
        public void SetupInternalRelicPools()
        {
            _availableCommonRelics.Clear();
            _availableCommonRelics.AddRange(CommonRelicPool);
            _availableRareRelics.Clear();
            _availableRareRelics.AddRange(RareRelicPool);
            _availableBossRelics.Clear();
            _availableBossRelics.AddRange(BossRelicPool);
            SeedRelicDeckOrder();
        }
        #endregion
        /// <summary>
        /// Clears ownership, counters and acquisition order for a new run but leaves pools and
        /// queues alone. The dictionaries are recreated before any debug relic is added, so
        /// AddRelic sees a non-null _ownedRelics and does not call back into Reset.
        /// </summary>
        public void Reset()
        {
            _ownedRelics = new Dictionary<RelicEffect, Relic>();
            _relicRemainingCountdowns = new Dictionary<RelicEffect, int>();
            _relicRemainingUsesPerBattle = new Dictionary<RelicEffect, int>();
            _relicRemainingUsesPerRun = new Dictionary<RelicEffect, int>();
            _orderOfRelicsObtained.Clear();
            _orderCounter = 0;
            OnRelicsReset.Invoke(null);

            // Debug builds only: when the max-health variable reads 0, both health variables are
            // reset first, so max-health relics among the debug set add to initialized values.
            if(_debugRelics != null && Debug.isDebugBuild)
            {
                if(_maxPlayerHealth.Value == 0)
                {
                    _playerHealth.Reset();
                    _maxPlayerHealth.Reset();
                }

                foreach(Relic r in _debugRelics.relics)
                {
                    AddRelic(r);
                }
            }
        }
        /// <summary>
        /// Fallback chain: COMMON tries rare next, RARE tries common, BOSS tries rare and then
        /// common; the second getter is called without fallback, so the chain stops there. Any
        /// other rarity returns null.
        /// </summary>
        public Relic GetRelicOfRarity(RelicRarity rarity)
        {
            switch(rarity)
            {
                case RelicRarity.COMMON:
                    return GetCommonRelic(true);

                case RelicRarity.RARE:
                    return GetRareRelic(true);

                case RelicRarity.BOSS:
                    return GetBossRelic(true);
                default:
                    return null;
            }
        }

        /// <summary>
        /// In debug builds, when the list to draw from is empty and nothing is owned, treats the
        /// manager as never initialized and rebuilds it for the debug class of the MapController
        /// found in the scene. Non-debug builds skip this entirely.
        /// </summary>
        private void CheckForDebugReset(List<Relic> listToCheck)
        {
            if(Debug.isDebugBuild)
            {
                if (listToCheck == null || listToCheck.Count == 0)
                {
                    if (_ownedRelics == null || _ownedRelics.Count == 0)
                    {
                        Debug.LogWarning("Warning: Relic Manager Resetting/Initing itself for debug!");
                        Reset();
                        var mapController = FindObjectOfType<MapController>();
                        PopulateRelicPools(mapController.debugClass);
                        SetupInternalRelicPools();
                    }
                }
            }
        }

        /// <summary>
        /// Picks uniformly from the available commons without removing the pick, so repeated calls
        /// can return the same relic; removal happens only in AddRelic. With fallback it tries the
        /// rare list once; otherwise an empty list gives null.
        /// </summary>
        public Relic GetCommonRelic(bool fallback = false)
        {
            CheckForDebugReset(_availableCommonRelics);
            if (_availableCommonRelics.Count > 0)
            {
                var index = UnityEngine.Random.Range(0, _availableCommonRelics.Count);
                var relic = _availableCommonRelics[index];
                return relic;
            }
            if (fallback)
            {
                return GetRareRelic();
            }
            return null;
        }

        /// <summary>
        /// Same as GetCommonRelic with the rare list; its fallback tries the common list without
        /// further fallback.
        /// </summary>
        public Relic GetRareRelic(bool fallback = false)
        {
            CheckForDebugReset(_availableRareRelics);
            if (_availableRareRelics.Count > 0)
            {
                var index = UnityEngine.Random.Range(0, _availableRareRelics.Count);
                var relic = _availableRareRelics[index];
                return relic;
            }
            if (fallback)
            {
                return GetCommonRelic();
            }
            return null;
        }

        /// <summary>
        /// Same as the other getters with the boss list; its fallback goes to rare with fallback
        /// enabled, so an empty boss and rare list still reaches common.
        /// </summary>
        public Relic GetBossRelic(bool fallback = false)
        {
            CheckForDebugReset(_availableBossRelics);
            if (_availableBossRelics.Count > 0)
            {
                var index = UnityEngine.Random.Range(0, _availableBossRelics.Count);
                var relic = _availableBossRelics[index];
                return relic;
            }
            if (fallback)
            {
                return GetRareRelic(true);
            }

            return null;
        }

        /// <summary>
        /// Publishes ownership of two relics as boolean Lua variables for the dialogue system so
        /// conversations can branch on them; the values are copied at call time, so it has to run
        /// again after ownership changes.
        /// </summary>
        public void PopulateDialogueOwnedRelics()
        {
            DialogueLua.SetVariable("garden_gloves", RelicEffectActive(RelicEffect.REDUCE_ORB_SELF_DAMAGE));
            DialogueLua.SetVariable("infernal_ingot", RelicEffectActive(RelicEffect.LIFESTEAL_PEG_HITS));
        }

        /// <summary>
        /// Returns number distinct relics of one rarity. The debug reset check always looks at the
        /// common list whatever rarity is asked for. A list holding exactly number entries is
        /// returned whole in list order; an empty common list gives one consolation prize; a short
        /// list with fallback takes all it has and recurses one rarity lower for the rest;
        /// otherwise single draws repeat until enough distinct relics are collected.
        /// </summary>
        public Relic[] GetMultipleRelicsOfRarity(int number, RelicRarity rarity, bool fallback = true)
        {
            CheckForDebugReset(_availableCommonRelics);

            var relics = new List<Relic>();
            List<Relic> sourceList;
            switch (rarity)
            {
                case RelicRarity.COMMON:
                    sourceList = _availableCommonRelics;
                    break;
                case RelicRarity.RARE:
                    sourceList = _availableRareRelics;
                    break;
                case RelicRarity.NONE:
                    // NONE gives a one-item list, so a request for one consolation prize is met by
                    // the equality check below.
                    sourceList = new List<Relic> { consolationPrize };
                    break;
                default:
                    sourceList = _availableBossRelics;
                    break;
            }
            // Checked before the empty-common case, so asking for 0 from an empty list returns an
            // empty array.
            if (sourceList.Count == number)
                return sourceList.ToArray();
            
            // Reached only when number differs from the list's count; an empty common list then
            // yields one consolation prize whatever number was asked for.
            if(rarity == RelicRarity.COMMON && sourceList.Count == 0)
            {
                return new Relic[] { consolationPrize };
            }

            if (sourceList.Count < number && fallback)
            {
                var relicsWithFallback = sourceList.ToList();
                var fallbackRarity = rarity;
                // Steps down one enum value unless the rarity is already the zero value, and the
                // recursion asks only for the shortfall. Example: 3 RARE requested with 1
                // available returns that one plus 2 drawn from the rarity below.
                if (fallbackRarity > 0)
                {
                    fallbackRarity--;
                }

                relicsWithFallback.AddRange(GetMultipleRelicsOfRarity(number - sourceList.Count, fallbackRarity, true));

                return relicsWithFallback.ToArray();
            }

            // Distinctness is enforced here because the single-relic getters do not remove their
            // pick from the working list.
            while (relics.Count < number)
            {
                var relic = GetRelicOfRarity(rarity);
                if (!relics.Contains(relic))
                    relics.Add(relic);
            }

            return relics.ToArray();
        }

        /// <summary>
        /// Draws number relics by rotating the rarity queue once per draw, with the owned and
        /// class-rarity checks but no exclusion list; each returned relic moves to the queue's
        /// back, so later draws reach other valid entries first.
        /// </summary>
        public Relic[] GetMultipleRelicsOffOfQueue(int number, RelicRarity rarity)
        {
            var relics = new List<Relic>();
            for (int loop = 0; loop < number; loop++)
            {
                relics.Add(GetRelicOfRarityOffOfQueue(rarity));
            }
            return relics.ToArray();
        }

        /// <summary>
        /// If in seeded mode, returns the updated orders off of the queue
        /// if on a non seeded mode, returns a non update relic array, so relics remain in the same spot
        /// </summary>
        public Relic[] CheckAndUpdateSeededRelicOffers(Relic[] relics, RelicRarity[] rarities, bool fallback = true)
        {
            // Each offered relic is revalidated in order, and the results gathered so far are
            // passed as the exclusion list so one slot cannot repeat an earlier one. relics and
            // rarities are read pairwise, so rarities needs at least as many entries as relics.
            List<Relic> originalRelics = new List<Relic>();
            for (int loop = 0; loop < relics.Length; loop++)
            {
                originalRelics.Add(CheckAndUpdateSeededRelic(relics[loop], rarities[loop], originalRelics, fallback));
            }

            // When every slot fell back to the consolation prize, one copy is returned instead of
            // several; for example [prize, prize, prize] becomes [prize].
            List<Relic> distinctOriginals = originalRelics.Distinct().ToList();
            if (distinctOriginals.Count == 1 && distinctOriginals[0] == consolationPrize)
            {
                return new Relic[] { consolationPrize };
            }

            // if consolation prize is in list with 2 relics, remove it. Otherwise, we are leaving it in there because it gets missing relics
            for (int loop = originalRelics.Count - 1; loop >= 0; loop--)
            {
                // Walking backwards keeps indexes valid while removing; for example [A, prize, B]
                // becomes [A, B]. The Count test is re-evaluated after each removal.
                if (originalRelics[loop] == consolationPrize && originalRelics.Count != 1)
                {
                    originalRelics.RemoveAt(loop);
                }
            }
            return originalRelics.ToArray();
        }

        /// <summary>
        /// Keeps the offered relic if it is still valid for its rarity; otherwise rotates the
        /// rarity queue for a replacement, may then try the seed-fallback draw, then steps rarity
        /// downward, and finally yields the consolation prize. Valid means not excluded, not owned,
        /// and of this rarity for the selected class. The offered relic must be in the list for its
        /// rarity, since the FindIndex result is used directly as an index.
        /// </summary>
        private Relic CheckAndUpdateSeededRelic(Relic relic, RelicRarity rarity, List<Relic> cannotBeInList, bool fallback = true)
        {
            // Dont process consolation prizes
            if (relic == consolationPrize)
            {
                return relic;
            }

            // Get all relics, find our set relic in that list, return the class overrides where the class rarities matches the passed rarity
            List<RelicClassRarityOverrides> allRelicsWithClassOverrides = GetAllPosibleRelicsOfRarityList(rarity);

            Queue<RelicClassRarityOverrides> allRelicsWithClassOverridesQueue = GetAllPosibleRelicsOfRarityQueue(rarity);
            // Starting from the offered relic's own class-aware entry means an offer that is still
            // valid comes back unchanged.
            int relicIndexInRarityList = allRelicsWithClassOverrides.FindIndex(0, allRelicsWithClassOverrides.Count, x => x.relic.effect == relic.effect);
            RelicClassRarityOverrides relicWithClassRarity = allRelicsWithClassOverrides[relicIndexInRarityList];

            // At most one pass over the list length: each failed check pulls the queue's head and
            // re-enqueues it, advancing the shared queue, so replacements continue from wherever
            // earlier draws left the rotation. The last pulled entry is checked again below.
            for (int loop = 0; loop < allRelicsWithClassOverrides.Count; loop++)
            {
                
                bool valid = CheckIfRelicValid(relicWithClassRarity, rarity, cannotBeInList);

                if (valid)
                {
                    break;
                }
                else
                {
                    relicWithClassRarity = allRelicsWithClassOverridesQueue.Dequeue();
                    allRelicsWithClassOverridesQueue.Enqueue(relicWithClassRarity);
                }
            }

            Relic newRelic = relicWithClassRarity.relic;

            // fallthrough for "strict" secret seeds
            // This will attempt to get replacement relics from the overridden secret seed pools
            // This is prio to the below fallthrough so that we attempt to fallback secret seed pools before
            // moving on to the global pools (since some relics are unique to secret seed pools)
            // This only accounts for the same rarity level, so use of this feature should not rely on cross-rarity drawing
            bool usedSecretSeedFallback = false;
            // Runs only when a CustomPoolsSecretSeed is active with relicPoolFallback set. Passing
            // true as the second argument makes the queue and list getters ignore the seed and use
            // this manager's own All* queue and list for the same rarity.
            if (!CheckIfRelicValid(relicWithClassRarity, rarity, cannotBeInList))
            {
                CustomPoolsSecretSeed secretSeed = _secretSeedManager.currentSecretSeed as CustomPoolsSecretSeed;
                // The cast makes the comparison use UnityEngine.Object's overloaded equality,
                // which also treats a destroyed asset as null.
                if((UnityEngine.Object)secretSeed != null && secretSeed.relicPoolFallback)
                {
                    // Draws a relic from the selected queue and locates its class-aware entry in
                    // the matching list so the checks below can read its class rarity.
                    newRelic = GetRelicOfRarityOffOfQueue(rarity, true);

                    allRelicsWithClassOverrides = GetAllPosibleRelicsOfRarityList(rarity, true);
                    relicIndexInRarityList = allRelicsWithClassOverrides.FindIndex(0, allRelicsWithClassOverrides.Count, x => x.relic.effect == newRelic.effect);
                    relicWithClassRarity = allRelicsWithClassOverrides[relicIndexInRarityList];

                    usedSecretSeedFallback = true;
                }
            }

            // fallthrough for "loose" seeds, and for when a class doesn't have an equivelant replacement relic available
            bool attemptSameRarity = true;
            // Each pass lowers rarity by one enum value and draws again; when the current rarity
            // is COMMON and still invalid, the consolation prize is returned. Without a seed
            // fallback attemptSameRarity stays true, so every pass uses the manager's own pools.
            // After a seed fallback the passes alternate: the lowered rarity is drawn first with
            // false (the seed's pools when one is active) and on the next pass with true at the
            // same rarity before lowering again.
            while (!CheckIfRelicValid(relicWithClassRarity, rarity, cannotBeInList) && fallback)
            {
                if (rarity > RelicRarity.COMMON)
                {
                    if (usedSecretSeedFallback) // do a pseuedo round robin for when we are seeking relics later in secret seed pools
                    {
                        if (!attemptSameRarity)
                        {
                            attemptSameRarity = true;
                        } else
                        {
                            attemptSameRarity = false;
                            rarity--;
                        }
                    } else
                    {
                        rarity--;
                    }
                }
                else
                {
                    return consolationPrize;
                }

                // Draw and lookup pass the same flag so the entry is found in the pool the relic
                // was drawn from.
                newRelic = GetRelicOfRarityOffOfQueue(rarity, attemptSameRarity);

                allRelicsWithClassOverrides = GetAllPosibleRelicsOfRarityList(rarity, attemptSameRarity);
                relicIndexInRarityList = allRelicsWithClassOverrides.FindIndex(0, allRelicsWithClassOverrides.Count, x => x.relic.effect == newRelic.effect);
                relicWithClassRarity = allRelicsWithClassOverrides[relicIndexInRarityList];
            }

            // if fallback is off, return the consolation prize
            if (!CheckIfRelicValid(relicWithClassRarity, rarity, cannotBeInList) && !fallback)
            {
                return consolationPrize;
            }

            return newRelic;
        }

        /// <summary>
        /// Rotates the head to the back, then checks up to Count entries, pulling and re-enqueuing
        /// the next head after each failure. When the loop ends on a failure, the last entry pulled
        /// is returned without its own check, so CheckAndUpdateSeededRelic validates the result
        /// again. An empty queue makes Dequeue throw InvalidOperationException.
        /// </summary>
        public Relic GetRelicOfRarityOffOfQueue(RelicRarity rarity, bool secretPoolFallback = false)
        {
            Queue<RelicClassRarityOverrides> allRelicsWithClassOverridesQueue = GetAllPosibleRelicsOfRarityQueue(rarity, secretPoolFallback);
            RelicClassRarityOverrides classOverriden = allRelicsWithClassOverridesQueue.Dequeue();
            allRelicsWithClassOverridesQueue.Enqueue(classOverriden);

            for (int loop = 0; loop < allRelicsWithClassOverridesQueue.Count; loop++)
            {
                var valid = CheckIfRelicValid(classOverriden, rarity);

                if (valid)
                {
                    break;
                }
                else
                {
                    classOverriden = allRelicsWithClassOverridesQueue.Dequeue();
                    allRelicsWithClassOverridesQueue.Enqueue(classOverriden);
                }
            }

            return classOverriden.relic;
        }

        /// <summary>
        /// The consolation prize passes first, compared by effect; then relics in the exclusion
        /// list, relics whose rarity for the selected class differs from the requested one, and
        /// owned relics are rejected. The class lookup uses the indexer, so classRarities must
        /// contain _selectedClass and _ownedRelics must be non-null.
        /// </summary>
        private bool CheckIfRelicValid(RelicClassRarityOverrides relicClassRarityStruct, RelicRarity rarity, List<Relic> cannotBeInList = null)
        {
            var relic = relicClassRarityStruct.relic;

            // don't process if its a consolation prize
            if (relic.effect == consolationPrize.effect)
            {
                return true;
            }

            // check if in list that its not allowed to be in
            if (cannotBeInList != null && cannotBeInList.Contains(relic))
            {
                return false;
            }

            // check that the relic is the same rarity for the selected players class
            if (relicClassRarityStruct.classRarities[_selectedClass] != rarity)
            {
                return false;
            }

            // check that you don't already have the relic
            if (_ownedRelics.ContainsKey(relic.effect))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Returns a shared list by reference (an All* list or the seed's pool), so edits by
        /// callers would change later lookups. NONE builds a fresh one-item list whose consolation
        /// entry maps every loadout class to NONE, letting the class-rarity check pass.
        /// forceNonSecret, or the absence of a CustomPoolsSecretSeed, selects the manager's own
        /// lists.
        /// </summary>
        private List<RelicClassRarityOverrides> GetAllPosibleRelicsOfRarityList(RelicRarity rarity, bool forceNonSecret = false)
        {
            List<RelicClassRarityOverrides> allRelicsWithClassOverrides;
            CustomPoolsSecretSeed secretSeedPool =  _secretSeedManager.currentSecretSeed as CustomPoolsSecretSeed;
            if (forceNonSecret || (UnityEngine.Object)secretSeedPool == null)
            {
                switch (rarity)
                {
                    case RelicRarity.COMMON:
                        allRelicsWithClassOverrides = AllCommonRelics;
                        break;
                    case RelicRarity.RARE:
                        allRelicsWithClassOverrides = AllRareRelics;
                        break;
                    case RelicRarity.BOSS:
                        allRelicsWithClassOverrides = AllBossRelics;
                        break;
                    case RelicRarity.NONE:
                        Dictionary<Class, RelicRarity> classesWithRarity = new Dictionary<Class, RelicRarity>();
                        foreach (var classLoadoutPair in _classLoadouts)
                        {
                            classesWithRarity[classLoadoutPair.Class] = rarity;
                        }
                        allRelicsWithClassOverrides = new List<RelicManager.RelicClassRarityOverrides> { new RelicManager.RelicClassRarityOverrides(consolationPrize, classesWithRarity) };
                        break;
                    // Any other rarity, such as UNAVAILABLE, logs an error and yields an empty
                    // list.
                    default:
                        Debug.LogError("No relics of type " + rarity.ToString() + " found.");
                        allRelicsWithClassOverrides = new List<RelicClassRarityOverrides>();
                        break;
                }
            }
            else
            {
                switch (rarity)
                {
                    case RelicRarity.COMMON:
                        allRelicsWithClassOverrides = secretSeedPool.commonRelicPool;
                        break;
                    case RelicRarity.RARE:
                        allRelicsWithClassOverrides = secretSeedPool.rareRelicPool;
                        break;
                    case RelicRarity.BOSS:
                        allRelicsWithClassOverrides = secretSeedPool.bossRelicPool;
                        break;
                    case RelicRarity.NONE:
                        Dictionary<Class, RelicRarity> classesWithRarity = new Dictionary<Class, RelicRarity>();
                        foreach (var classLoadoutPair in _classLoadouts)
                        {
                            classesWithRarity[classLoadoutPair.Class] = rarity;
                        }
                        allRelicsWithClassOverrides = new List<RelicManager.RelicClassRarityOverrides> { new RelicManager.RelicClassRarityOverrides(consolationPrize, classesWithRarity) };
                        break;
                    default:
                        Debug.LogError("No relics of type " + rarity.ToString() + " found in secret seed.");
                        allRelicsWithClassOverrides = new List<RelicClassRarityOverrides>();
                        break;
                }
            }
            
            return allRelicsWithClassOverrides;
        }

        /// <summary>
        /// Mirrors the list getter, except that COMMON keeps using this manager's own queue even
        /// while a CustomPoolsSecretSeed is active; only RARE and BOSS come from the seed's queues.
        /// </summary>
        private Queue<RelicClassRarityOverrides> GetAllPosibleRelicsOfRarityQueue(RelicRarity rarity, bool forceNonSecret = false)
        {
            Queue<RelicClassRarityOverrides> allRelicsWithClassOverrides;
            CustomPoolsSecretSeed secretSeedPool = _secretSeedManager.currentSecretSeed as CustomPoolsSecretSeed;
            if (forceNonSecret || ((UnityEngine.Object)secretSeedPool != null && rarity == RelicRarity.COMMON) || (UnityEngine.Object)secretSeedPool == null)
            {
                switch (rarity)
                {
                    case RelicRarity.COMMON:
                        allRelicsWithClassOverrides = AllCommonRelicsRandomQueue;
                        break;
                    case RelicRarity.RARE:
                        allRelicsWithClassOverrides = AllRareRelicsRandomQueue;
                        break;
                    case RelicRarity.BOSS:
                        allRelicsWithClassOverrides = AllBossRelicsRandomQueue;
                        break;
                    case RelicRarity.NONE:
                        Dictionary<Class, RelicRarity> classesWithRarity = new Dictionary<Class, RelicRarity>();
                        foreach (var classLoadoutPair in _classLoadouts)
                        {
                            classesWithRarity[classLoadoutPair.Class] = rarity;
                        }
                        RelicClassRarityOverrides consolationPrizeOverride = new RelicManager.RelicClassRarityOverrides(consolationPrize, classesWithRarity);
                        allRelicsWithClassOverrides = new Queue<RelicClassRarityOverrides>();
                        allRelicsWithClassOverrides.Enqueue(consolationPrizeOverride);
                        break;
                    default:
                        Debug.LogError("No relics of type " + rarity.ToString() + " found.");
                        allRelicsWithClassOverrides = new Queue<RelicClassRarityOverrides>();
                        break;
                }
            }
            else
            {
                switch (rarity)
                {
                    case RelicRarity.COMMON:
                        allRelicsWithClassOverrides = secretSeedPool.commonRelicQueue;
                        break;
                    case RelicRarity.RARE:
                        allRelicsWithClassOverrides = secretSeedPool.rareRelicQueue;
                        break;
                    case RelicRarity.BOSS:
                        allRelicsWithClassOverrides = secretSeedPool.bossRelicQueue;
                        break;
                    case RelicRarity.NONE:
                        Dictionary<Class, RelicRarity> classesWithRarity = new Dictionary<Class, RelicRarity>();
                        foreach (var classLoadoutPair in _classLoadouts)
                        {
                            classesWithRarity[classLoadoutPair.Class] = rarity;
                        }
                        RelicClassRarityOverrides consolationPrizeOverride = new RelicManager.RelicClassRarityOverrides(consolationPrize, classesWithRarity);
                        allRelicsWithClassOverrides = new Queue<RelicClassRarityOverrides>();
                        allRelicsWithClassOverrides.Enqueue(consolationPrizeOverride);
                        break;
                    default:
                        Debug.LogError("No relics of type " + rarity.ToString() + " found in secret seed pool.");
                        allRelicsWithClassOverrides = new Queue<RelicClassRarityOverrides>();
                        break;
                }
            }
            

            return allRelicsWithClassOverrides;
        }

        /// <summary>
        /// Rolls once: a roll at or below rareRelicChance turns one slot into a rare drawn without
        /// fallback, and the other totalRelics - 1 slots are distinct commons with fallback.
        /// Example: chance 0.275 and 3 relics gives about a 27.5% chance of 1 rare plus 2 commons,
        /// else 3 commons. With no rare available, GetRareRelic returns null and that null is
        /// added.
        /// </summary>
        public Relic[] GetMultipleCommonRelicsWithRareChance(int totalRelics, float rareRelicChance)
        {
            var relics = new List<Relic>();
            var val = UnityEngine.Random.Range(0f, 1f);
            if (val <= rareRelicChance)
            {
                relics.Add(GetRareRelic());
                relics.AddRange(GetMultipleRelicsOfRarity(totalRelics - 1, RelicRarity.COMMON, true));
            }
            else
            {
                relics.AddRange(GetMultipleRelicsOfRarity(totalRelics, RelicRarity.COMMON, true));
            }

            return relics.ToArray();
        }

        /// <summary>
        /// Takes ownership: records the relic once per effect, marks it unlocked in persistent
        /// data, assigns the next acquisition index, seeds its counters, removes it from the
        /// working draw lists and applies immediate effects. A relic with effect NONE skips all of
        /// that but is still logged in run stats and broadcast. A duplicate effect returns early
        /// with a warning and no event.
        /// </summary>
        public void AddRelic(Relic relic)
        {
            if (_ownedRelics == null)
            {
                Reset();
            }
            if (relic.effect != RelicEffect.NONE)
            {
                if (_ownedRelics.ContainsKey(relic.effect))
                {
                    Debug.LogWarning($"RelicManager::AddRelic():{relic.effect} already exists in _ownedRelics, most likely because of debug relic data. Skipping...");
                    return;
                }
                // The persistent unlock is recorded on acquisition; RemoveRelic does not revoke
                // it.
                PersistentPlayerData.Instance.SetRelicUnlocked(relic.effect);
                _ownedRelics.Add(relic.effect, relic);

                _orderOfRelicsObtained.Add(relic.effect, _orderCounter);
                _orderCounter++;

                // Counters start full here; an owned relic in none of the tables has no counter
                // and AttemptUseRelic reports it usable on every call.
                if (relicCountdownValues.ContainsKey(relic.effect))
                {
                    _relicRemainingCountdowns[relic.effect] = relicCountdownValues[relic.effect];
                }
                if (relicUsesPerBattleCounts.ContainsKey(relic.effect))
                {
                    _relicRemainingUsesPerBattle[relic.effect] = relicUsesPerBattleCounts[relic.effect];
                }
                if (relicUsesPerRunCounts.ContainsKey(relic.effect))
                {
                    _relicRemainingUsesPerRun[relic.effect] = relicUsesPerRunCounts[relic.effect];
                }

                // Removing from all three lists covers a relic filed under another rarity for this
                // class; List.Remove does nothing when the relic is absent.
                _availableCommonRelics.Remove(relic);
                _availableRareRelics.Remove(relic);
                _availableBossRelics.Remove(relic);

                
                // Example: MAX_HEALTH_MEDIUM with INCREASE_MAX_HP_GAIN owned adds 25 + 1 = 26 to
                // both max and current health. INCREASE_MAX_HP_GAIN has no counter entry, so
                // AttemptUseRelic returns true for it each time and fires OnRelicUsed.
                float MAX_HP_LEVEL_AMOUNT = 0;

                switch(relic.effect)
				{
					case RelicEffect.MAX_HEALTH_SMALL:
                        {
                            MAX_HP_LEVEL_AMOUNT = MAX_HP_SMALL_AMOUNT;
                            if (AttemptUseRelic(RelicEffect.INCREASE_MAX_HP_GAIN))
                            {
                                MAX_HP_LEVEL_AMOUNT++;
                            }
                            _maxPlayerHealth.Add(MAX_HP_LEVEL_AMOUNT);
                            _playerHealth.Add(MAX_HP_LEVEL_AMOUNT);
                        }
                        break;
                    case RelicEffect.MAX_HEALTH_MEDIUM:
                        {
                            MAX_HP_LEVEL_AMOUNT = MAX_HP_MEDIUM_AMOUNT;
                            if (AttemptUseRelic(RelicEffect.INCREASE_MAX_HP_GAIN))
                            {
                                MAX_HP_LEVEL_AMOUNT++;
                            }
                            _maxPlayerHealth.Add(MAX_HP_LEVEL_AMOUNT);
                            _playerHealth.Add(MAX_HP_LEVEL_AMOUNT);
                        }
                        break;
                    case RelicEffect.MAX_HEALTH_LARGE:
                        {
                            MAX_HP_LEVEL_AMOUNT = MAX_HP_LARGE_AMOUNT;
                            if (AttemptUseRelic(RelicEffect.INCREASE_MAX_HP_GAIN))
                            {
                                MAX_HP_LEVEL_AMOUNT++;
                            }
                            _maxPlayerHealth.Add(MAX_HP_LEVEL_AMOUNT);
                            _playerHealth.Add(MAX_HP_LEVEL_AMOUNT);
                        }
                        break;
                    // Hands the relic to the deck manager, which changes the deck for this effect.
                    case RelicEffect.ADD_ORBS_AND_UPGRADE:
                        _deckManager.RelicModifyDeck(relic);
                        break;
				}
			}

            //update for run stats
            if(StaticGameData.CurrentRunStats != null)
                StaticGameData.CurrentRunStats.relics.Add(relic.effect);

            // Fired for NONE-effect relics too, but not for duplicates, which returned earlier.
            OnRelicAdded.Invoke(relic);
        }

        /// <summary>
        /// Removes ownership, then closes the gap in acquisition indices so they stay 0..n-1.
        /// Example: A=0, B=1, C=2; removing B leaves A=0, C=1 and the counter at 2. The relic must
        /// have an acquisition entry, since it is read by indexer; the RelicEffect overload alone
        /// leaves the order map untouched.
        /// </summary>
        public void RemoveRelic(Relic relic)
        {
            RemoveRelic(relic.effect);

            int orderToRemove = _orderOfRelicsObtained[relic.effect];
            _orderOfRelicsObtained.Remove(relic.effect);

            List<RelicEffect> relicsToReorder = new List<RelicEffect>();
            foreach(RelicEffect re in _orderOfRelicsObtained.Keys)
            {
                if(_orderOfRelicsObtained[re] > orderToRemove)
                {
                    relicsToReorder.Add(re);
                }
            }

            foreach(RelicEffect re in relicsToReorder)
            {
                _orderOfRelicsObtained[re]--;
            }
            _orderCounter--;
        }

        /// <summary>
        /// Refills per-battle uses for every effect in the per-battle table, owned or not, and
        /// sends an enabled event for the owned ones so their display resets.
        /// </summary>
        public void ResetBattleRelics()
        {
            foreach(RelicEffect re in relicUsesPerBattleCounts.Keys)
            {
                _relicRemainingUsesPerBattle[re] = relicUsesPerBattleCounts[re];

                if(_ownedRelics.ContainsKey(re))
                {
                    OnRelicEnabled?.Invoke(_ownedRelics[re]);
                }
            }
        }

        /// <summary>
        /// Returns -1 when the effect has no per-battle entry, which callers can tell apart from an
        /// exhausted relic at 0.
        /// </summary>
        public int RemainingUsesPerBattle(RelicEffect re)
        {
            if (!_relicRemainingUsesPerBattle.ContainsKey(re))
                return -1;
            return _relicRemainingUsesPerBattle[re];
        }

        /// <summary>
        /// Should be called whenever player health is modified.
        /// </summary>
        public void UpdateHealthDependentRelics()
        {
            // Ratio of current to max health. Example: 20 / 100 = 0.2 enables both relics, 40 /
            // 100 enables only the guaranteed crit, 60 / 100 disables both. A max of 0 makes the
            // ratio infinite or NaN, which fails both tests and disables them. Reset must have run
            // first so _ownedRelics is set.
            float healthPercent = _playerHealth.Value / _maxPlayerHealth.Value;
            if (_ownedRelics.ContainsKey(RelicEffect.LOW_HEALTH_GUARANTEED_CRIT))
            {
                if (healthPercent <= RelicManager.GUARANTEED_CRIT_HEALTH_PERCENT)
                {
                    OnRelicEnabled?.Invoke(_ownedRelics[RelicEffect.LOW_HEALTH_GUARANTEED_CRIT]);
                } else
                {
                    OnRelicDisabled?.Invoke(_ownedRelics[RelicEffect.LOW_HEALTH_GUARANTEED_CRIT]);
                }
            }

            if (_ownedRelics.ContainsKey(RelicEffect.LOW_HEALTH_INCREASED_DAMAGE))
            {
                if (healthPercent <= LOW_HEALTH_DOUBLE_DAMAGE)
                {
                    OnRelicEnabled?.Invoke(_ownedRelics[RelicEffect.LOW_HEALTH_INCREASED_DAMAGE]);
                }
                else
                {
                    OnRelicDisabled?.Invoke(_ownedRelics[RelicEffect.LOW_HEALTH_INCREASED_DAMAGE]);
                }
            }
        }

        /// <summary>
        /// Enables the confusion relic while the player has any negative status effect and disables
        /// it otherwise; nothing happens when it is not owned.
        /// </summary>
        public void UpdateStatusDependentRelics(PlayerStatusEffectController playerStatusEffectController)
        {
            if (_ownedRelics.ContainsKey(RelicEffect.CONFUSION_RELIC))
            {
                if (playerStatusEffectController.HasNegativeStatusEffect())
                {
                    OnRelicEnabled?.Invoke(_ownedRelics[RelicEffect.CONFUSION_RELIC]);
                }
                else
                {
                    OnRelicDisabled?.Invoke(_ownedRelics[RelicEffect.CONFUSION_RELIC]);
                }
            }
        }

        #region SaveFileStuff
        /// <summary>
        /// Restores ownership from a save without AddRelic's side effects: no unlock marking, no
        /// counter seeding, no health or deck change and no run-stat entry. Counters come
        /// afterwards from LoadRelicCountdownsFromSaveFile. Acquisition indices are reassigned in
        /// call order, so callers replay relics sorted by saved order.
        /// </summary>
        private void LoadRelicFromSaveFile(Relic relic)
        {
            if (_ownedRelics == null)
            {
                Reset();
            }

            if (relic.effect != RelicEffect.NONE)
            {
                if (_ownedRelics.ContainsKey(relic.effect))
                {
                    Debug.LogWarning($"RelicManager::AddRelic():{relic.effect} already exists in _ownedRelics, most likely because of debug relic data. Skipping...");
                    return;
                }
                _ownedRelics.Add(relic.effect, relic);

                _orderOfRelicsObtained.Add(relic.effect, _orderCounter);
                _orderCounter++;

                _availableCommonRelics.Remove(relic);
                _availableRareRelics.Remove(relic);
                _availableBossRelics.Remove(relic);

            }
            OnRelicAdded.Invoke(relic);
        }

        /// <summary>
        /// Saved entries share one array; the countdown table is checked first to decide whether
        /// the number is a countdown or remaining per-run uses, and effects in neither table are
        /// ignored. Events fire only for owned relics, so owned relics must be loaded before this
        /// runs.
        /// </summary>
        private void LoadRelicCountdownsFromSaveFile(RelicCountdownStatus[] countdowns)
        {
            foreach(var countdown in countdowns)
            {
                RelicEffect relic = (RelicEffect)countdown.RelicEffect;
                if (relicCountdownValues.ContainsKey(relic))
                {
                    _relicRemainingCountdowns[relic] = countdown.RelicCountdown;
                    if (_ownedRelics.ContainsKey(relic))
                    {
                        OnCountdownDecremented?.Invoke(_ownedRelics[relic], countdown.RelicCountdown);
                    }
                }
                else if (relicUsesPerRunCounts.ContainsKey(relic))
                {
                    _relicRemainingUsesPerRun[relic] = countdown.RelicCountdown;
                    if (_ownedRelics.ContainsKey(relic))
                    {
                        if(relicUsesPerRunCounts[relic] > 1) // if something happens that gives you access to multiple uses, and i dont account for it
                            OnCountdownDecremented?.Invoke(_ownedRelics[relic], countdown.RelicCountdown);

                        // An exhausted per-run relic, at 0 or below, is shown disabled again after
                        // loading.
                        if (countdown.RelicCountdown <= 0)
                        {
                            OnRelicDisabled?.Invoke(_ownedRelics[relic]);
                        }
                    }
                }
            }
        }
        #endregion
        #region Owned Relics CRUD Stuff
        /// <summary>
        /// Drops the relic and notifies listeners; max-health relics take their base bonus back
        /// from max health. Effects that are not owned are ignored, and acquisition order is
        /// handled only by the Relic overload.
        /// </summary>
        public void RemoveRelic(RelicEffect re)
        {
            if (_ownedRelics.ContainsKey(re))
            {
                var relic = _ownedRelics[re];

                _ownedRelics.Remove(re);
                OnRelicRemoved.Invoke(relic);
                switch (relic.effect)
                {
                    case RelicEffect.MAX_HEALTH_SMALL:
                        _maxPlayerHealth.Subtract(MAX_HP_SMALL_AMOUNT);
                        _playerHealth.Add(0);
                        break;
                    case RelicEffect.MAX_HEALTH_MEDIUM:
                        _maxPlayerHealth.Subtract(MAX_HP_MEDIUM_AMOUNT);
                        _playerHealth.Add(0);
                        break;
                    case RelicEffect.MAX_HEALTH_LARGE:
                        _maxPlayerHealth.Subtract(MAX_HP_LARGE_AMOUNT);
                        _playerHealth.Add(0);
                        break;

                }
            }
        }

        /// <summary>
        /// Null-safe ownership test; unlike AttemptUseRelic it does not call Reset.
        /// </summary>
        public bool RelicEffectActive(RelicEffect re)
        {
            return _ownedRelics != null && _ownedRelics.ContainsKey(re);
        }

        /// <summary>
        /// Tries to use an owned relic and returns whether its effect happens now. Countdown relics
        /// fire on the call that brings the count to 0 and refill it; per-battle and per-run relics
        /// spend one use and report false once none remain; other owned relics fire on every call.
        /// Relics not owned return false.
        /// </summary>
        public bool AttemptUseRelic(RelicEffect re)
        {
            if (_ownedRelics == null)
            {
                Reset();
            }
            if (_ownedRelics.ContainsKey(re))
            {
                if (relicCountdownValues.ContainsKey(re))
                {
                    // Example with LIFESTEAL_PEG_HITS (5): calls 1-4 store 4, 3, 2, 1 and return
                    // false; call 5 reaches 0, fires OnRelicUsed, stores 5 again and returns true.
                    // GAMBLIN_IOU (0) goes straight to -1, so it fires on every call.
                    int countdown = _relicRemainingCountdowns.ContainsKey(re) ? _relicRemainingCountdowns[re] : relicCountdownValues[re];

                    countdown--;
                    if (countdown <= 0)
                    {
                        OnRelicUsed?.Invoke(_ownedRelics[re]);
                        _relicRemainingCountdowns[re] = relicCountdownValues[re];
                        return true;
                    }
                    else
                    {
                        _relicRemainingCountdowns[re] = countdown;
                        // Intermediate steps notify listeners with the new count; the triggering
                        // step fires OnRelicUsed instead.
                        OnCountdownDecremented.Invoke(_ownedRelics[re], countdown);
                        return false;
                    }

                }
                else if (relicUsesPerBattleCounts.ContainsKey(re))
                {
                    // Example with FREE_RELOAD (1): the first call stores 0, fires used and
                    // disabled, and returns true; later calls compute -1 and return false without
                    // storing it, so the count stays 0 until ResetBattleRelics.
                    int usesPerBattle = _relicRemainingUsesPerBattle.ContainsKey(re) ? _relicRemainingUsesPerBattle[re] : relicUsesPerBattleCounts[re];
                    usesPerBattle--;
                    if (usesPerBattle >= 0)
                    {
                        OnRelicUsed?.Invoke(_ownedRelics[re]);
                        _relicRemainingUsesPerBattle[re] = usesPerBattle;

                        if(usesPerBattle == 0)
                        {
                            OnRelicDisabled?.Invoke(_ownedRelics[re]);
                        }

                        return true;
                    } else
                    {
                        return false;
                    }
                } 
                else if(relicUsesPerRunCounts.ContainsKey(re))
                {
                    // Same pattern as per-battle uses, plus a countdown event so displays show the
                    // remaining uses; apart from this decrement only AddRelic and the save loader
                    // set the value.
                    int usesPerRun = _relicRemainingUsesPerRun.ContainsKey(re) ? _relicRemainingUsesPerRun[re] : relicUsesPerRunCounts[re];
                    usesPerRun--;
                    if (usesPerRun >= 0)
                    {
                        OnRelicUsed?.Invoke(_ownedRelics[re]);
                        _relicRemainingUsesPerRun[re] = usesPerRun;

                        OnCountdownDecremented?.Invoke(_ownedRelics[re], usesPerRun);

                        if (usesPerRun == 0)
                        {
                            OnRelicDisabled?.Invoke(_ownedRelics[re]);
                        }

                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }
                else
                {
                    var relic = _ownedRelics[re];
                    OnRelicUsed.Invoke(relic);
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Returns 0 for effects with no stored countdown.
        /// </summary>
        public int GetRemainingCountdownForRelic(RelicEffect effect)
        {
            if (_relicRemainingCountdowns.ContainsKey(effect))
            {
                return _relicRemainingCountdowns[effect];
            }
            return 0;
        }
        /// <summary>
        /// Stores a countdown and notifies listeners; the effect must be owned, since the event
        /// argument is read from _ownedRelics by indexer.
        /// </summary>
        public void SetRemainingCountdownForRelic(RelicEffect effect, int countdown)
        {
            _relicRemainingCountdowns[effect] = countdown;
            OnCountdownDecremented?.Invoke(_ownedRelics[effect], countdown);
        }

        /// <summary>
        /// Applies many countdown steps at once. With r remaining, n uses and cycle R: if r - n
        /// stays above 0 it is just stored; otherwise the relic fires floor(|(r - n) / R|) + 1
        /// times, using integer division, and the countdown becomes R - |r - n| mod R. Example R =
        /// 100, r = 30, n = 250: -220 / 100 = -2, so 3 triggers and a new countdown of 100 - 20 =
        /// 80; with n = 130, -100 gives 2 triggers and a full 100. The effect must be in
        /// relicCountdownValues.
        /// </summary>
        public void AttemptUseCountdownRelicManyTimes(RelicEffect relicEffect, int numberOfTimesToUse, Action relicFunctionCallback)
        {
            if (_ownedRelics.ContainsKey(relicEffect))
            {
                var remianingCountDown = _relicRemainingCountdowns.ContainsKey(relicEffect) ? _relicRemainingCountdowns[relicEffect] : relicCountdownValues[relicEffect];
                var refreshValue = relicCountdownValues[relicEffect];

                int newRemainder = remianingCountDown - numberOfTimesToUse;

                if(newRemainder > 0)
                {
                    SetRemainingCountdownForRelic(relicEffect, newRemainder);
                } else
                {
                    int numTimesToActivate = Mathf.FloorToInt(Math.Abs(newRemainder / refreshValue)) + 1;
                    for(int loop = 0; loop < numTimesToActivate; loop++)
                    {
                        OnRelicUsed?.Invoke(_ownedRelics[relicEffect]);
                        relicFunctionCallback();
                    }
                    int newCountDownValue = refreshValue - Math.Abs(newRemainder) % refreshValue;
                    SetRemainingCountdownForRelic(relicEffect, newCountDownValue);
                }

            }
        }

        /// <summary>
        /// Searches only the working draw lists, so it finds relics not yet owned that are still
        /// offered for this class; anything else logs a warning and returns null. Union drops a
        /// relic listed in more than one of them.
        /// </summary>
        public Relic GetRelicForEffect(RelicEffect effect)
        {
            if(_availableCommonRelics == null || _availableRareRelics == null || _availableBossRelics == null)
            {
                Reset();
            }

            foreach(var rel in _availableCommonRelics.Union(_availableRareRelics).Union(_availableBossRelics).ToList())
            {
                if(effect == rel.effect)
                {
                    return rel;
                }
            }
            Debug.LogWarning($"RelicManager::GetRelicForEffect(): Relic for effect {effect} not found.");
            return null;
        }

        /// <summary>
        /// Searches the whole global set regardless of class or ownership.
        /// </summary>
        public Relic GetRelicForEffectFromAllData(RelicEffect effect)
        {
            foreach(var rel in _globalRelics.relics)
            {
                if(effect == rel.effect)
                {
                    return rel;
                }
            }
            Debug.LogWarning($"RelicManager::GetRelicForEffectFromAllData(): Relic for effect {effect} not found.");
            return null;
        }

        /// <summary>
        /// Consumes the caller's list: each matched effect is removed from effects, so after return
        /// it holds only the effects that were not found. Pools are searched common, rare, boss,
        /// unavailable, then rare scenario, and the first pool containing an effect supplies its
        /// relic.
        /// </summary>
        public List<Relic> GetRelicsForEffects(List<RelicEffect> effects) 
        {
            List<Relic> results = new List<Relic> ();

            if (effects.Count > 0)
            {
                GetRelicsFromPool(CommonRelicPool, effects, ref results);
            }

            if (effects.Count > 0)
            {
                GetRelicsFromPool(RareRelicPool, effects, ref results);
            }

            if (effects.Count > 0)
            {
                GetRelicsFromPool(BossRelicPool, effects, ref results);
            }

            if (effects.Count > 0)
            {
                GetRelicsFromPool(UnavailableRelicPool, effects, ref results);
            }

            if (effects.Count > 0)
            {
                GetRelicsFromPool(RareScenarioRelicPool, effects, ref results);
            }

            return results;
        }

        /// <summary>
        /// Adds pool relics whose effect is still wanted and strikes that effect from the list,
        /// stopping once nothing remains; results is only mutated, never reassigned.
        /// </summary>
        private static void GetRelicsFromPool(List<Relic> pool, List<RelicEffect> effects, ref List<Relic> results)
        {
            foreach (var relic in pool)
            {
                if (effects.Contains(relic.effect))
                {
                    results.Add(relic);
                    effects.Remove(relic.effect);
                    if (effects.Count == 0)
                        return;
                }
            }
        }
        #endregion
        #region Save/Load
        /// <summary>
        /// Run-scoped save record stored under the key RelicManager; enum values are kept as ints.
        /// </summary>
        private class RelicManagerSaveData : SaveObjectData
        {
            public static readonly string KEY = "RelicManager";
            public override string Name { get { return KEY; } }

            [SerializeField]
            private RelicSaveObject[] _relics;
            public RelicSaveObject[] Relics { get { return _relics; } }

            [SerializeField]
            private int[] _startingRelics;
            public int[] StartingRelics { get { return _startingRelics; } }

            [SerializeField]
            private RelicCountdownStatus[] _relicCountdowns;
            public RelicCountdownStatus[] RelicCountdowns { get { return _relicCountdowns; } }

            [SerializeField]
            private RelicPoolSaveObject _commonRelicPool;
            public RelicPoolSaveObject CommonRelicPool { get { return _commonRelicPool; } }
            [SerializeField]
            private RelicPoolSaveObject _rareRelicPool;
            public RelicPoolSaveObject RareRelicPool { get { return _rareRelicPool; } }
            [SerializeField]
            private RelicPoolSaveObject _bossRelicPool;
            public RelicPoolSaveObject BossRelicPool { get { return _bossRelicPool; } }

            [SerializeField]
            private int _selectedClass;
            public Class SelectedClass
            {
                get
                {
                    return (Class)_selectedClass;
                }
                
                set
                {
                    _selectedClass = (int)value;
                }
            }

            [SerializeField]
            private RelicQueueSaveObject _commonRelicQueue;
            public RelicQueueSaveObject CommonRelicQueue { get { return _commonRelicQueue; } }
            [SerializeField]
            private RelicQueueSaveObject _rareRelicQueue;
            public RelicQueueSaveObject RareRelicQueue { get { return _rareRelicQueue; } }
            [SerializeField]
            private RelicQueueSaveObject _bossRelicQueue;
            public RelicQueueSaveObject BossRelicQueue { get { return _bossRelicQueue; } }

            /// <summary>
            /// Leaves the pool, queue and starting-relic fields at their defaults.
            /// </summary>
            public RelicManagerSaveData(RelicSaveObject[] relics, RelicCountdownStatus[] relicCountdowns) : base(true, DataSerializer.SaveType.RUN)
            {
                _relics = relics;
                _relicCountdowns = relicCountdowns;
            }

            public RelicManagerSaveData(RelicSaveObject[] relics, RelicCountdownStatus[] relicCountdowns, 
                                        RelicPoolSaveObject commonRelicPool, RelicPoolSaveObject rareRelicPool, RelicPoolSaveObject bossRelicPool,
                                        RelicQueueSaveObject commonRelicQueue, RelicQueueSaveObject rareRelicQueue, RelicQueueSaveObject bossRelicQueue,
                                        int[] startingRelics, Class selectedClass) : base(true, DataSerializer.SaveType.RUN)
            {
                _relics = relics;
                _relicCountdowns = relicCountdowns;
                _commonRelicPool = commonRelicPool;
                _rareRelicPool = rareRelicPool;
                _bossRelicPool = bossRelicPool;
                _commonRelicQueue = commonRelicQueue;
                _rareRelicQueue = rareRelicQueue;
                _bossRelicQueue = bossRelicQueue;
                _startingRelics = startingRelics;
                SelectedClass = selectedClass;
            }
        }

        /// <summary>
        /// One saved counter; RelicCountdown holds either a remaining countdown or remaining
        /// per-run uses, told apart on load by the static tables.
        /// </summary>
        private class RelicCountdownStatus : ISerializable
        {
            public int RelicEffect;
            public int RelicCountdown;

            public RelicCountdownStatus(int relicId, int relicCountdown)
            {
                RelicEffect = relicId;
                RelicCountdown = relicCountdown;
            }
        }

        /// <summary>
        /// OrderOfAcquisition lets LoadRelicData replay relics in the order they were obtained.
        /// </summary>
        private class RelicSaveObject : ISerializable
        {
            public int RelicEffect;
            public int OrderOfAcquisition;

            public RelicSaveObject(int relicEffect, int orderOfAcquisition)
            {
                RelicEffect = relicEffect;
                OrderOfAcquisition = orderOfAcquisition;
            }
        }

        public class RelicPoolSaveObject : ISerializable
        {
            public int[] RelicEffects;

            public RelicPoolSaveObject(int[] relicEffects)
            {
                RelicEffects = relicEffects;
            }
        }

        /// <summary>
        /// Like relic pools, but with impossible to change order
        /// </summary>
        public class RelicQueueSaveObject : ISerializable
        {
            /// <summary>
            /// Effect ids from queue head to tail, as produced by GetRelicQueueSaveObject.
            /// </summary>
            public int[] RelicEffects;

            public RelicQueueSaveObject(int[] relicEffects)
            {
                RelicEffects = relicEffects;
            }
        }

        /// <summary>
        /// Writes owned relics with their acquisition index, countdown and per-run counters, the
        /// three working draw lists, the three queue orders, the starting relics and the selected
        /// class. Per-battle uses are not written. Every owned effect needs an acquisition entry,
        /// since it is read by indexer.
        /// </summary>
        public void SaveRelicData()
        {
            if (_ownedRelics == null)
            {
                Debug.LogWarning("SaveRelicData(): Owned Relics is null. This shouldn't happen when requesting a save. Skipping save...");
                return;
            }

            List<RelicSaveObject> ownedRelicSaveObjects = new List<RelicSaveObject>();
            foreach (var key in _ownedRelics.Keys)
            {
                var relicSaveObject = new RelicSaveObject((int)key, _orderOfRelicsObtained[key]);
                ownedRelicSaveObjects.Add(relicSaveObject);
            }

            var relicCountdowns = CreateRelicCountdownsForSave();

            RelicPoolSaveObject commonPool = GetRelicPoolSaveObject(_availableCommonRelics);
            RelicPoolSaveObject rarePool = GetRelicPoolSaveObject(_availableRareRelics);
            RelicPoolSaveObject bossPool = GetRelicPoolSaveObject(_availableBossRelics);

            // Queue orders are saved so seeded offers resume from the same rotation after loading.
            RelicQueueSaveObject commonQueue = GetRelicQueueSaveObject(AllCommonRelicsRandomQueue);
            RelicQueueSaveObject rareQueue = GetRelicQueueSaveObject(AllRareRelicsRandomQueue);
            RelicQueueSaveObject bossQueue = GetRelicQueueSaveObject(AllBossRelicsRandomQueue);

            var startingRelics = new List<int>();
            // Starting relics are saved as effect ids; a null StaticGameData.StartingRelics saves
            // an empty array.
            if (StaticGameData.StartingRelics != null)
            {
                for(int loop = 0; loop < StaticGameData.StartingRelics.Length; loop++)
                {
                    int startingRelicEffect = (int)StaticGameData.StartingRelics[loop].effect;
                    startingRelics.Add(startingRelicEffect);
                }
            }
            

            RelicManagerSaveData saveObject = new RelicManagerSaveData(ownedRelicSaveObjects.ToArray(), relicCountdowns.ToArray(),
                commonPool, rarePool, bossPool,
                commonQueue, rareQueue, bossQueue,
                startingRelics.ToArray(),
                _selectedClass
            );
            saveObject.Save();
        }


        private RelicPoolSaveObject GetRelicPoolSaveObject(List<Relic> pool)
        {
            List<int> poolEffects = new List<int>();
            foreach (var relic in pool)
            {
                poolEffects.Add((int)relic.effect);
            }
            return new RelicPoolSaveObject(poolEffects.ToArray());
        }

        /// <summary>
        /// Reads the queue without changing its order: exactly Count dequeue-enqueue steps bring
        /// every entry back to its original position while the effects are recorded head to tail.
        /// </summary>
        public RelicQueueSaveObject GetRelicQueueSaveObject(Queue<RelicClassRarityOverrides> relicQueue)
        {
            List<int> poolEffects = new List<int>();
            for(int loop = 0; loop < relicQueue.Count; loop++)
            {
                var relic = relicQueue.Dequeue();
                relicQueue.Enqueue(relic);
                poolEffects.Add((int)relic.relic.effect);
            }
            return new RelicQueueSaveObject(poolEffects.ToArray());
        }

        /// <summary>
        /// Rebuilds run state from the save in dependency order: pools and class for the saved
        /// class, owned relics in acquisition order, working draw lists, queue orders, starting
        /// relics, and counters last so their events find owned relics. Without a save the working
        /// lists are left empty. Loaded relics are added to whatever _ownedRelics already holds.
        /// </summary>
        public void LoadRelicData()
        {
            _availableCommonRelics.Clear();
            _availableRareRelics.Clear();
            _availableBossRelics.Clear();

            // Load returns the base SaveObjectData, which is cast to this record type; null means
            // no run save exists.
            RelicManagerSaveData saveData = (RelicManagerSaveData)DataSerializer.Load<SaveObjectData>(RelicManagerSaveData.KEY, DataSerializer.SaveType.RUN);
            if (saveData != null)
            {
                PopulateRelicPools(saveData.SelectedClass);

                // Sorting by the saved index and adding one by one reproduces the saved indices
                // through _orderCounter when the counter starts at 0 and the saved indices had no
                // gaps.
                List<RelicSaveObject> orderedRelicList = saveData.Relics.OrderBy(x => x.OrderOfAcquisition).ToList();
                for (int loop = 0; loop < orderedRelicList.Count; loop++)
                {
                    foreach(var rel in globalRelics.relics)
                    {
                        if((int)rel.effect == orderedRelicList[loop].RelicEffect)
                        {
                            LoadRelicFromSaveFile(rel);
                        }
                    }
                }

                List<Relic> startingRelics = new List<Relic>();
                // Working lists are rebuilt in global-set order from saved membership; a relic
                // found in several saved pools goes only to the first matching one.
                foreach (var rel in globalRelics.relics)
                {
                    if (saveData.CommonRelicPool.RelicEffects.Contains((int)rel.effect))
                    {
                        _availableCommonRelics.Add(rel);
                    }
                    else if (saveData.RareRelicPool.RelicEffects.Contains((int)rel.effect))
                    {
                        _availableRareRelics.Add(rel);
                    }
                    else if (saveData.BossRelicPool.RelicEffects.Contains((int)rel.effect))
                    {
                        _availableBossRelics.Add(rel);
                    }

                    // Starting relics are matched independently of pool membership.
                    if (saveData.StartingRelics.Contains((int)rel.effect))
                    {
                        startingRelics.Add(rel);
                    }
                }

                // Appends class-aware entries to the All* lists, which the Find calls below search
                // to turn saved effect ids back into queue entries; Find returns the first match,
                // and an id with no match yields a default entry.
                PopulateAllRelicsForQueues();
                AllCommonRelicsRandomQueue.Clear();
                AllRareRelicsRandomQueue.Clear();
                AllBossRelicsRandomQueue.Clear();

                // Queues are refilled in saved head-to-tail order, so seeded draws continue where
                // the run was saved.
                for (int i = 0; i < saveData.CommonRelicQueue.RelicEffects.Length; i++)
                {
                    AllCommonRelicsRandomQueue.Enqueue(AllCommonRelics.Find(x => (int)x.relic.effect == saveData.CommonRelicQueue.RelicEffects[i]));
                }

                for (int i = 0; i < saveData.RareRelicQueue.RelicEffects.Length; i++)
                {
                    AllRareRelicsRandomQueue.Enqueue(AllRareRelics.Find(x => (int)x.relic.effect == saveData.RareRelicQueue.RelicEffects[i]));
                }

                for (int i = 0; i < saveData.BossRelicQueue.RelicEffects.Length; i++)
                {
                    AllBossRelicsRandomQueue.Enqueue(AllBossRelics.Find(x => (int)x.relic.effect == saveData.BossRelicQueue.RelicEffects[i]));
                }

                // Replaces StaticGameData.StartingRelics with the set read from the save.
                StaticGameData.StartingRelics = startingRelics.ToArray();

                LoadRelicCountdownsFromSaveFile(saveData.RelicCountdowns);
            }
        }
        #endregion
        /// <summary>
        /// Computes floor(DeckSize × 0.01 × 100), about one point per orb, e.g. 20 for a 20-orb
        /// deck, subject to float rounding before the floor.
        /// </summary>
        public static int GetDeckSizeHealValue()
        {
            return Mathf.FloorToInt(DeckManager.DeckSize * ADDITIONAL_END_BATTLE_HEAL_PER_ORB * 100);
        }
        
        /// <summary>
        /// Uses each acquisition index as the array slot, so indices must be exactly 0..n-1 with
        /// every indexed effect still owned; RemoveRelic(Relic) keeps them that way.
        /// </summary>
        public Relic[] GetOrderedListOfOwnedRelics()
        {
            var ret = new Relic[_orderOfRelicsObtained.Count];
            foreach (var rel in _orderOfRelicsObtained.Keys)
            {
                var index = _orderOfRelicsObtained[rel];
                ret[index] = _ownedRelics[rel];
            }
            return ret;
        }

        /// <summary>
        /// Merges remaining countdowns and remaining per-run uses into one list;
        /// LoadRelicCountdownsFromSaveFile separates them again using the static tables.
        /// </summary>
        private List<RelicCountdownStatus> CreateRelicCountdownsForSave()
        {
            List<RelicCountdownStatus> ret = new List<RelicCountdownStatus>();
            foreach (var rel in _relicRemainingCountdowns)
            {
                RelicCountdownStatus currentStatus = new RelicCountdownStatus((int)rel.Key, rel.Value);
                ret.Add(currentStatus);
            }

            foreach (var rel in _relicRemainingUsesPerRun)
            {
                RelicCountdownStatus currentStatus = new RelicCountdownStatus((int)rel.Key, rel.Value);
                ret.Add(currentStatus);
            }

            return ret;
        }

        #region Relic Loadouts
        /// <summary>
        /// Sets up available relics based on class
        /// </summary>
        /// <param name="cl"></param>
        public void PopulateRelicPools(Class cl)
        {
            // Rebuilds what depends on the class: pools by final rarity, the All* lists and the
            // class overrides, but not the working lists or queues, which SetupInternalRelicPools
            // or LoadRelicData fill afterwards.
            CommonRelicPool.Clear();
            RareRelicPool.Clear();
            BossRelicPool.Clear();
            RareScenarioRelicPool.Clear();
            UnavailableRelicPool.Clear();

            AllCommonRelics.Clear();
            AllRareRelics.Clear();
            AllBossRelics.Clear();

            // The class is stored before the loadout lookup, so it is set even when no loadout
            // matches and the method returns with empty pools. The loop keeps the last matching
            // loadout.
            _selectedClass = cl;
            ClassLoadoutData classLoadoutData = null;
            foreach (var classLoadout in _classLoadouts) 
            {
                if (classLoadout.Class == cl)
                    classLoadoutData = classLoadout.Loadout;
            }

            if (classLoadoutData == null)
            {
                Debug.LogError("Missing class loadout in loadout data!");
                return;
            }


            foreach (var r in globalRelics.relics)
            {
                RelicRarity rarity = GetFinalRarityForRelic(r, classLoadoutData);

                // Rarity values not listed here put the relic in no pool.
                switch(rarity)
                {
                    case RelicRarity.COMMON:
                        CommonRelicPool.Add(r);
                        break;
                    case RelicRarity.RARE:
                        RareRelicPool.Add(r);
                        break;
                    case RelicRarity.BOSS:
                        BossRelicPool.Add(r);
                        break;
                    case RelicRarity.NONE:
                        RareScenarioRelicPool.Add(r);
                        break;
                    case RelicRarity.UNAVAILABLE:
                        UnavailableRelicPool.Add(r);
                        break;
                }
            }

            // Override relics missing from the global set reach the pools only through
            // AddClassSpecificRelicsToPools; the All* lists are built from the global set alone.
            PopulateAllRelicsForQueues();
            AddClassSpecificRelicsToPools(classLoadoutData);
        }

        /// <summary>
        /// For each global relic, records its rarity for every loadout class, taking the first
        /// override set containing it or else its global rarity, and files one entry in each rarity
        /// list some class uses. Example: a globally RARE relic overridden to COMMON for one class
        /// lands in both AllCommonRelics and AllRareRelics, sharing one map, and CheckIfRelicValid
        /// accepts each entry only for classes with that rarity. NONE and UNAVAILABLE get no list,
        /// and nothing is cleared here.
        /// </summary>
        private void PopulateAllRelicsForQueues()
        {
            foreach(var relic in _globalRelics.relics)
            {
                Dictionary<Class, RelicRarity> classRarity = new Dictionary<Class, RelicRarity>();
                List<RelicRarity> relicRaritys = new List<RelicRarity>();
                foreach (var classLoadout in _classLoadouts)
                {
                    if (classLoadout.Loadout.CommonRelicOverrides != null && classLoadout.Loadout.CommonRelicOverrides.relics.Contains(relic))
                    {
                        classRarity[classLoadout.Class] = RelicRarity.COMMON;

                        if (!relicRaritys.Contains(RelicRarity.COMMON))
                        {
                            relicRaritys.Add(RelicRarity.COMMON);
                        }
                    }
                    else if (classLoadout.Loadout.RareRelicOverrides != null && classLoadout.Loadout.RareRelicOverrides.relics.Contains(relic))
                    {
                        classRarity[classLoadout.Class] = RelicRarity.RARE;

                        if (!relicRaritys.Contains(RelicRarity.RARE))
                        {
                            relicRaritys.Add(RelicRarity.RARE);
                        }
                    }
                    else if (classLoadout.Loadout.BossRelicOverrides != null && classLoadout.Loadout.BossRelicOverrides.relics.Contains(relic))
                    {
                        classRarity[classLoadout.Class] = RelicRarity.BOSS;

                        if (!relicRaritys.Contains(RelicRarity.BOSS))
                        {
                            relicRaritys.Add(RelicRarity.BOSS);
                        }
                    }
                    else if (classLoadout.Loadout.UnavailableRelicOverrides != null && classLoadout.Loadout.UnavailableRelicOverrides.relics.Contains(relic))
                    {
                        classRarity[classLoadout.Class] = RelicRarity.UNAVAILABLE;

                        if (!relicRaritys.Contains(RelicRarity.UNAVAILABLE))
                        {
                            relicRaritys.Add(RelicRarity.UNAVAILABLE);
                        }
                    }
                    else if(classLoadout.Loadout.RareScenarioRelicOverrides != null && classLoadout.Loadout.RareScenarioRelicOverrides.relics.Contains(relic))
                    {
                        classRarity[classLoadout.Class] = RelicRarity.NONE;

                        if (!relicRaritys.Contains(RelicRarity.NONE))
                        {
                            relicRaritys.Add(RelicRarity.NONE);
                        }
                    }
                    else
                    {
                        // A class with no override for this relic uses its global rarity.
                        classRarity[classLoadout.Class] = relic.globalRarity;

                        if(!relicRaritys.Contains(relic.globalRarity))
                        {
                            relicRaritys.Add(relic.globalRarity);
                        }
                    }
                }

                foreach(var rarity in relicRaritys)
                {
                    switch(rarity)
                    {
                        case RelicRarity.COMMON:
                            AllCommonRelics.Add(new RelicClassRarityOverrides(relic, classRarity));
                            break;
                        case RelicRarity.RARE:
                            AllRareRelics.Add(new RelicClassRarityOverrides(relic, classRarity));
                            break;
                        case RelicRarity.BOSS:
                            AllBossRelics.Add(new RelicClassRarityOverrides(relic, classRarity));
                            break;
                        case RelicRarity.NONE:
                            break;
                        case RelicRarity.UNAVAILABLE:
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Class overrides win over the global rarity, checked in the order common, rare, boss,
        /// rare scenario, unavailable; a relic in several override sets takes the first.
        /// </summary>
        private RelicRarity GetFinalRarityForRelic(Relic r, ClassLoadoutData classLoadout)
        {
            if (classLoadout.CommonRelicOverrides != null && classLoadout.CommonRelicOverrides.relics.Contains(r))
            {
                return RelicRarity.COMMON;
            }
            else if (classLoadout.RareRelicOverrides != null && classLoadout.RareRelicOverrides.relics.Contains(r))
            {
                return RelicRarity.RARE;
            }
            else if (classLoadout.BossRelicOverrides != null && classLoadout.BossRelicOverrides.relics.Contains(r))
            {
                return RelicRarity.BOSS;
            }
            else if (classLoadout.RareScenarioRelicOverrides != null && classLoadout.RareScenarioRelicOverrides.relics.Contains(r))
            {
                return RelicRarity.NONE;
            }
            else if (classLoadout.UnavailableRelicOverrides != null && classLoadout.UnavailableRelicOverrides.relics.Contains(r))
            {
                return RelicRarity.UNAVAILABLE;
            }
            else
            {
                return r.globalRarity;
            }
        }

        /// <summary>
        /// Adds override relics to the matching pool unless already present, which brings in
        /// override relics absent from the global set; unavailable overrides are not pooled here.
        /// </summary>
        private void AddClassSpecificRelicsToPools(ClassLoadoutData classLoadoutData)
        {
            if (classLoadoutData.CommonRelicOverrides != null)
            {
                AddRelicOverridesToPool(classLoadoutData.CommonRelicOverrides.relics, CommonRelicPool);
            }

            if (classLoadoutData.RareRelicOverrides != null)
            {
                AddRelicOverridesToPool(classLoadoutData.RareRelicOverrides.relics, RareRelicPool);
            }

            if (classLoadoutData.BossRelicOverrides != null)
            {
                AddRelicOverridesToPool(classLoadoutData.BossRelicOverrides.relics, BossRelicPool);
            }

            if (classLoadoutData.RareScenarioRelicOverrides != null)
            {
                AddRelicOverridesToPool(classLoadoutData.RareScenarioRelicOverrides.relics, RareScenarioRelicPool);
            }
        }

        private static void AddRelicOverridesToPool(List<Relic> overrideList, List<Relic> pool)
        {
            foreach (var relic in overrideList)
            {
                if (!pool.Contains(relic))
                {
                    pool.Add(relic);
                }
            }
        }
        #endregion
        #region Relic Deck Order
        /// <summary>
        /// Shuffles the All* lists in place and builds new queue objects from them, so seeded draws
        /// follow this shuffled order until reseeded; the previous queue instances are replaced,
        /// not cleared.
        /// </summary>
        private void SeedRelicDeckOrder()
        {
            AllCommonRelics.Shuffle();
            AllRareRelics.Shuffle();
            AllBossRelics.Shuffle();

            AllCommonRelicsRandomQueue = new Queue<RelicClassRarityOverrides>(AllCommonRelics);
            AllRareRelicsRandomQueue = new Queue<RelicClassRarityOverrides>(AllRareRelics);
            AllBossRelicsRandomQueue = new Queue<RelicClassRarityOverrides>(AllBossRelics);
        }
        #endregion
    }
}
