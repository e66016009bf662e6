/*
 * Runs one act's node map as a single object that persists across scene loads. On a new map it
 * copies and shuffles the battle and scenario pools, tops up elite, treasure and shop nodes,
 * optionally pre-rolls seeded data for each node, and saves. On continue it rebuilds the same
 * pools, queues and position from the run save. Returning from a room scene triggers
 * OnSceneLoaded, which picks the next node from the previous node's children, generates its map
 * data and plays the fade, camera pan and walk. Selecting a node goes through ResolveNode and
 * NodeSelected to LoadSceneFromMapData, which puts the chosen data in StaticGameData and loads the
 * matching scene.
 */
using DG;
using DG.Tweening;
using Map.MinimapView;
using NaughtyAttributes;
using Peglin.Achievements;
using Peglin.ClassSystem;
using System;
using System.Collections;
using System.Collections.Generic;
using Loading;
using Data;
using Data.Scenarios;
using Stats;
using UnityEngine;
using Seeding;
using JetBrains.Annotations;
using PeglinUI;
using PeglinUtils;
using Relics;
using Saving;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Worldmap;
using Battle;
using Battle.Enemies;
using Cruciball;
using I2.Loc;
using Scenarios;
using ToolBox.Serialization;
using static PeglinUtils.ListExtensions;

namespace Map
{
    /// <summary>
    /// Handles the map, most importantly the currently visible nodes and their whereabouts
    /// </summary>
    public class MapController : MonoBehaviour
    {
        
        /// <summary>
        /// Shared asset references. The map reads class, starting gold, relics and deck from these,
        /// and writes health and secret-seed state back to them when a save is loaded.
        /// </summary>
        [Header("Scriptable Object Vars")]
        [SerializeField] private CruciballManager _cruciballManager;
        [SerializeField] private DeckManager _deckManager;
        [SerializeField] private RelicManager _relicManager;
        [SerializeField] private MapDataTreasure _treasureMapData;
        [SerializeField] private MapDataShop _shopMapData;
        [SerializeField] private LoadMapData _loadMapData;
        /// <summary>
        /// Current health. Start resets it together with max health when max health reads 0, and
        /// LoadPlayerData overwrites both from the run save.
        /// </summary>
        [SerializeField] private FloatVariable _playerHealth;
        [SerializeField] private FloatVariable _playerMaxHealth;
        [SerializeField] private SecretSeedManager _secretSeedManager;
        
        [Header("Debug parameters")]
        [SerializeField] public Class debugClass;

        [Header("AnimationParams")]
        public RuntimeAnimatorController[] animationControllers;

        public AnimationCurve walkCurve;
        /// <summary>
        /// Suffixes appended to RemainingNodesSaveData.REMAINING_NODES_SAVE_KEY when loading, and
        /// passed as the key argument when saving. Load and save must use the same constant for
        /// each pool, or a continued run restores the wrong pool or none.
        /// </summary>
        private readonly static string EASY_BATTLES_SAVE_KEY = "EasyBattles";
        private readonly static string RANDOM_BATTLES_SAVE_KEY = "RandomBattles";
        private readonly static string SCENARIOS_SAVE_KEY = "Scenarios";
        private readonly static string VISITED_SCENARIOS_SAVE_KEY = "VisitedScenarios";
        private readonly static string SEEDED_VISITED_SCENARIOS_SAVE_KEY = "SeededVisitedScenarios";

        [Header("SceneNames")]
        readonly PeglinSceneLoader.Scene battleSceneName = PeglinSceneLoader.Scene.BATTLE;
        readonly PeglinSceneLoader.Scene textScenarioName = PeglinSceneLoader.Scene.TEXT_SCENARIO;
        readonly PeglinSceneLoader.Scene treasureScenarioName = PeglinSceneLoader.Scene.TREASURE;
        readonly PeglinSceneLoader.Scene pegMinigameScenarioName = PeglinSceneLoader.Scene.PEG_MINIGAME;
        readonly PeglinSceneLoader.Scene shopScenarioName = PeglinSceneLoader.Scene.SHOP_SCENARIO;

        /// <summary>
        /// The scene of this map. It is written to StaticGameData.activeMapScene and
        /// battleVictorySceneOverride so scenario-launched battles come back here, and it is saved
        /// as an int in the map save data.
        /// </summary>
        public PeglinSceneLoader.Scene thisScene = PeglinSceneLoader.Scene.FOREST_MAP;
        /// <summary>
        /// Scene loaded by ProceedAfterBattle when the act ends. If it equals FINAL_WIN_SCENE, the
        /// run is treated as won before loading.
        /// </summary>
        public PeglinSceneLoader.Scene nextScene = PeglinSceneLoader.Scene.FOREST_WIN;
        /// <summary>
        /// Act number, recorded as defeatedOnLevel when the player's health runs out.
        /// </summary>
        public int Act = 1;

        public string mapNameLocKey = "";

        /// <summary>
        /// Singleton set in Awake. Because MapController is a Unity object, a destroyed instance
        /// compares equal to null, so the next map's Awake can claim the slot.
        /// </summary>
        public static MapController instance = null;

        [Header("Backgrounds and Pegboard Frame")]
        public BackgroundData[] backgroundData;
        public GameObject[] battlePegboardFrame;
        public GameObject[] scenarioPegboardFrame;
        public GameObject[] pegMinigamePegboardFrame;

        /// <summary>
        /// Rooms entered on the current background and which entry of backgroundData is in use.
        /// GetBackground advances both, and both are saved and restored with the map data.
        /// </summary>
        private int currentRoomCount = 0;
        private int backgroundIndex = 0;

        /// <summary>
        /// Rooms entered on this map, increased in NodeSelected and reported through
        /// OnNodeSelectionEvent and the run stats on loss.
        /// </summary>
        private int floorCount = 0;

        // Parameters for the animating of the goblin moving
        [Header("Parameters")]
        public float prePanWaitTime = 1;
        /// <summary>
        /// Upper bound for the first-load camera pan. PrePanWait scales it by how far the player is
        /// from the camera, with a floor of 20 percent.
        /// </summary>
        public float initialCameraPanTime = 8;
        public float preWalkWaitTime = 1.25f;
        public float postWalkWaitTime = 1f;
        public float nextLineColorTime = 1f;
        public float walkTime = 1f;
        public float fadeInTime = 0.4f;
        public float fadeOutTime = 0.8f;
        /// <summary>
        /// Overwritten from the CameraFollowPoint's yOffset on first load, so the opening pan ends
        /// where the follow camera would sit.
        /// </summary>
        private float _cameraYOffset = 0.5f;

        [Header("Mapgen Params")]
        [Tooltip("This number includes the treasure nodes that are on the map by default.")]
        public int minTreasureNodes = 2;
        /// <summary>
        /// Minimum counts enforced by PostProcessMap. Nodes flagged fixed or final are excluded
        /// from the counts and from conversion, and the top-up is skipped entirely if the three
        /// minimums add up to more than the node count.
        /// </summary>
        public int minEliteNodes = 2;
        public int minShopNodes = 2;

        /// <summary>
        /// Compared against EASY_BATTLES_PER_AREA in ChooseRandomBattle. It is saved and loaded, so
        /// a continued run does not hand out the easy battles again.
        /// </summary>
        private int _numEasyBattles = 0; // Tracks num easy battles for the area

        /// <summary>
        /// Only set to true inside this class, when a map scene loads and when a node is selected.
        /// </summary>
        [HideInInspector] public bool inputBlocked = false;

        /// <summary>
        /// Shuffled copies of the pools that the seeded checks rotate through when a pre-rolled
        /// pick is no longer valid. They are saved as name arrays in queue order, so a continued
        /// seeded run resumes the same sequence.
        /// </summary>
        private Queue<MapDataBattle> _easyBattlesRandomQueue = new Queue<MapDataBattle>();
        private Queue<MapDataBattle> _regularBattlesRandomQueue = new Queue<MapDataBattle>();
        private Queue<MapDataScenario> _scenariosRandomQueue = new Queue<MapDataScenario>();
        /// <summary>
        /// Names of scenarios handed out through the seeded path. CheckAndUpdateSeededScenario
        /// skips these unless repeats are allowed, and they are saved under their own key so they
        /// carry over between maps.
        /// </summary>
        private List<string> _seededVisitedScenarioNames = new List<string>();
        /// <summary>
        /// Number of battles at the start of each map that are drawn from the easy pool, while it
        /// still has entries.
        /// </summary>
        private readonly int EASY_BATTLES_PER_AREA = 2;

        public const int MAX_ORBS_PER_BATTLE = 5;

        #region Map Nodes

        /// <summary>
        /// Scene compared against nextScene to decide that the whole run was won, and the fallback
        /// destination in ProceedAfterBattle.
        /// </summary>
        private PeglinSceneLoader.Scene FINAL_WIN_SCENE = PeglinSceneLoader.Scene.MINES_WIN;
        private const string FINAL_SCENE_NAME = "FinalWinScene";

        // Start node
        public MapNode rootNode;

        // The boss node of the map
        public MapNode bossNode
        {
            // Linear scan of the breadth-first node array that returns the first BOSS node, or
            // null if the map has none.
            get
            {
                foreach (var node in _nodes)
                {
                    if (node.RoomType == RoomType.BOSS)
                    {
                        return node;
                    }
                }

                return null;
            }
        }

       // Used when loading the map data for reverting during a battle scene
        private MapNode _nextNode;

        // Tracked when we change rooms, so we can fade out lines that weren't used
        private MapNode _previousNode;
        #endregion

        #region Container Constructions
        [Header("Scenario Data")]
        [SerializeField]
        private List<MapDataBattle> _potentialEasyBattles;

        [SerializeField]
        private List<MapDataBattle> _potentialRandomBattles;

        [SerializeField] private List<MapDataBattle> _potentialEliteBattles;

        /// <summary>
        /// Elite battle that name lookups fall back to when a name is missing from the elite list.
        /// GetSeededRandomBattleOfType adds it to the candidates only on request.
        /// </summary>
        [SerializeField] private MapDataBattle _mimicBatteData;

        [SerializeField]
        private List<MapDataScenario> _potentialRandomScenarios;

        /// <summary>
        /// Scenarios entered on the random path. It is saved under VISITED_SCENARIOS_SAVE_KEY and
        /// used to strip those scenarios from the remaining pool when the next map loads.
        /// </summary>
        [SerializeField] private List<MapDataScenario> _visitedScenarios;

        [SerializeField] private List<MapDataPegMinigame> _potentialPegMinigameScenarios;

        /// <summary>
        /// When true, AttemptGetTextScenario leaves chosen scenarios in the remaining pool and the
        /// seeded path ignores the visited-name list.
        /// </summary>
        public bool allowRepeatScenarios = false;

        // First one is remaining, second one is original 
        private List<MapDataBattle> _remainingEasyBattles; // Battle(s) that are chosen when battle node is chosen
        private List<MapDataBattle>
            _remainingRandomBattles; // Battle(s) that are chosen when we aren't below "threshold" from above
        private List<MapDataScenario>
            _remainingRandomScenarios; // Scenarios pulled from a pool until empty, then restocked
        /// <summary>
        /// Full pool copies that are never consumed. They serve name lookups in
        /// LoadMapDataByNameFromAllData and seeded random picks. On a new map they are shuffled; on
        /// continue they are plain copies.
        /// </summary>
        private List<MapDataBattle> _allEasyBattles;

        private List<MapDataBattle> _allRandomBattles;

        private List<MapDataScenario> _allRandomScenarios;
        #endregion

        #region Initial Scene Setup

        private GameObject _player;
        private Vector3 _playerInitialPosition;
        private Vector3 _playerDefaultScale;

        private CameraFollowPoint _cameraFollowPoint;
        /// <summary>
        /// True until the first intro fade has run. It gates the long camera pan and makes
        /// OnSceneLoaded skip its return-to-map work, because Start already does it.
        /// </summary>
        private bool _firstLoad = true;

        /// <summary>
        /// All nodes reachable from rootNode in breadth-first order. Every per-node loop here walks
        /// this array.
        /// </summary>
        private MapNode[] _nodes;

        private string _activeMapScene;

        private string _mapName;

        public int ShopRemovedOrbCount;

        /// <summary>
        /// Per-combat tallies keyed by enemy localization key, filled by the Enemy events.
        /// SaveBestiary adds them into the enemy data table and clears them.
        /// </summary>
        private Dictionary<string, int> _enemiesKilledDuringCombat = new Dictionary<string, int>();
        private Dictionary<string, int> _enemiesWithLootDropDuringCombat = new Dictionary<string, int>();
        private Dictionary<string, int> _enemiesWithCardDropDuringCombat = new Dictionary<string, int>();

        #endregion

        /// <summary>
        /// Raised with the current background index when the player returns to the map from a room
        /// scene.
        /// </summary>
        public delegate void MapReturnEvent(int backgroundIndex);
        public static MapReturnEvent OnMapReturnEvent;

        /// <summary>
        /// Raised with the translated map name, floor count and cruciball level on start, on
        /// continue, on every scene load and on every node selection.
        /// </summary>
        public delegate void NodeSelectionEvent(string mapName, int floor, int cruciballLevel);
        public static NodeSelectionEvent OnNodeSelectionEvent;

        /// <summary>
        /// Editor button that logs every seeded queue. The print helpers rotate each queue a full
        /// turn, so logging leaves the draw order unchanged.
        /// </summary>
        [Button]
        void PrintSeededQueues()
        {
            Debug.Log("Relic Queues");
            PrintRelicQueue("\tCurrentCommonRelicsQueue", _relicManager.CurrentCommonRelicsQueue);
            PrintRelicQueue("\tCurrentRareRelicsQueue", _relicManager.CurrentRareRelicsQueue);
            PrintRelicQueue("\tCurrentBossRelicsQueue", _relicManager.CurrentBossRelicsQueue);

            Debug.Log("Orb Queues");
            PrintQueue("\tCurrentCommonOrbQueue", _deckManager.CurrentCommonOrbQueue);
            PrintQueue("\tCurrentUncommonOrbQueue", _deckManager.CurrentUncommonOrbQueue);
            PrintQueue("\tCurrentRareOrbQueue", _deckManager.CurrentRareOrbQueue);

            Debug.Log("MapData Queues");
            PrintQueue("\tCurrentEasyBattlesRandomQueue", _easyBattlesRandomQueue);
            PrintQueue("\tCurrentRegularBattlesRandomQueue", _regularBattlesRandomQueue);
            PrintQueue("\tCurrentScenariosRandomQueue", _scenariosRandomQueue);

            if (_secretSeedManager.currentSecretSeed != null)
            {
                CustomPoolsSecretSeed customPoolsSeed =
                    _secretSeedManager.currentSecretSeed as CustomPoolsSecretSeed;
                if (customPoolsSeed)
                {
                    PrintQueue("\tSecret Seed commonOrbQueue", customPoolsSeed.commonOrbQueue);
                    PrintQueue("\tSecret Seed uncommonOrbQueue", customPoolsSeed.uncommonOrbQueue);
                    PrintQueue("\tSecret Seed rareOrbQueue", customPoolsSeed.rareOrbQueue);
                
                    PrintRelicQueue("\tSecret Seed commonRelicQueue", customPoolsSeed.commonRelicQueue);
                    PrintRelicQueue("\tSecret Seed rareRelicQueue", customPoolsSeed.rareRelicQueue);
                    PrintRelicQueue("\tSecret Seed bossRelicQueue", customPoolsSeed.bossRelicQueue);
                }
            }
        }

        /// <summary>
        /// Dequeues and re-enqueues exactly Count items. The count stays fixed during the loop, so
        /// the queue ends in its original order. For example, [A,B,C] logs "A, B, C, " and is left
        /// as [A,B,C].
        /// </summary>
        void PrintQueue<T>(string queueName, Queue<T> queueToPrint)
        {
            string listString = queueName + ": ";
            for (int i = 0; i < queueToPrint.Count; i++)
            {
                T item = queueToPrint.Dequeue();
                queueToPrint.Enqueue(item);
                listString += item.ToString() + ", ";
            }

            Debug.Log(listString);
        }

        /// <summary>
        /// Same full-rotation walk as PrintQueue, but it logs the relic field of each override
        /// entry.
        /// </summary>
        void PrintRelicQueue(string queueName, Queue<RelicManager.RelicClassRarityOverrides> queueToPrint)
        {
            string listString = queueName + ": ";
            for (int i = 0; i < queueToPrint.Count; i++)
            {
                var item = queueToPrint.Dequeue();
                queueToPrint.Enqueue(item);
                listString += item.relic + ", ";
            }

            Debug.Log(listString);
        }

        /// <summary>
        /// Keeps one map alive across scenes. The first instance registers itself, persists, caches
        /// the player's start position and scale, sets the class animator and injects the managers
        /// into each node. A later copy hands control back to the existing instance.
        /// </summary>
        private void Awake()
        {
            // If there's already an existing map, deactivate the created map and destroy it
            if (instance != null)
            {
                // A second map created by reloading the scene is deactivated at once, so it never
                // subscribes to the save and scene events, and thrown away. The surviving map's
                // first child, which was hidden on entering a room scene, is shown again.
                instance.transform.GetChild(0).gameObject.SetActive(true);
                gameObject.SetActive(false);
                Destroy(gameObject);
            }
            else
            {
                instance = this;
                DontDestroyOnLoad(this);
                _player = GameObject.FindGameObjectWithTag("Player");
                // The start position is the reference distance for the first-load pan in
                // PrePanWait, and the default scale is restored after a secret-tunnel move.
                _playerInitialPosition = _player.transform.position;
                _playerDefaultScale = _player.transform.localScale;

                // Index guard: the class enum is used as an index into animationControllers, so it
                // must be no larger than Length - 1. Otherwise a warning is logged and the
                // animator is left as it is.
                if (animationControllers != null && animationControllers.Length - 1 >= (int)_cruciballManager.currentClass)
                {
                    _player.GetComponent<Animator>().runtimeAnimatorController = animationControllers[(int)_cruciballManager.currentClass];
                }
                else
                {
                    Debug.LogWarning("Animator data does not match the class selected in MapController");
                }

                // Nodes are ordered before the managers are injected, so anything that relies on
                // node order sees the same sequence on every run.
                _nodes = GetSortedMapNodesArray();

                foreach (var node in _nodes)
                {
                    node.relicManager = _relicManager;
                    node.deckManager = _deckManager;
                }

                // cache locals as these should remain the same for the life of this current level
                _mapName = LocalizationManager.GetTranslation(mapNameLocKey);
            }

            // These checks only log. A missing asset will still fail later at the first Value
            // access.
            if(_playerHealth == null)
            {
                Debug.LogError("MapController::Player health ScriptableObject is null");
            }

            if(_playerMaxHealth == null)
            {
                Debug.LogError("MapController::Player max health ScriptableObject is null");
            }

            _activeMapScene = SceneManager.GetActiveScene().name;
        }

        /// <summary>
        /// Starts at top of tree and works through it breadth first, adding each node to a list
        /// This should allow animation frame assignments on other scripts to be consistent between debug and normal runs
        /// </summary>
        /// <returns>Array of nodes sorted via breadth first search</returns>
        private MapNode[] GetSortedMapNodesArray()
        {
            List<MapNode> list = new List<MapNode>();
            Queue<MapNode> queue = new Queue<MapNode>();

            queue.Enqueue(rootNode);

            while (queue.Count > 0)
            {
                MapNode node = queue.Dequeue();
                if (node == null)
                {
                    continue;
                }

                foreach (var child in node.ChildNodes)
                {
                    if (!queue.Contains(child))
                    {
                        queue.Enqueue(child);
                    }
                }

                if (!list.Contains(node))
                {
                    list.Add(node);
                }
            }

            return list.ToArray();
        }

        /********************************* Scene Callbacks ********************************/
        #region Scene Callbacks
        private void OnEnable()
        {
            SceneManager.sceneLoaded += OnSceneLoaded;
            SaveManager.OnSaveRequested += SaveData;
            PlayerHealthController.OnHealthDepleted += RecordRunStatsOnLoss;
            Enemy.OnEnemyKilled += OnEnemyKilled;
            Enemy.OnEnemyCardDropped += OnEnemyCardDropped;
            Enemy.OnEnemyLootDropped += OnEnemyLootDropped;
        }

        /// <summary>
        /// A card drop also counts as a kill. For example, two card drops from the same key leave
        /// killed and card-drop counts of 2 each. TryAdd inserts 1 the first time and the index
        /// increment handles later calls.
        /// </summary>
        private void OnEnemyCardDropped(string locKey)
        {
            OnEnemyKilled(locKey);
            if (!_enemiesWithCardDropDuringCombat.TryAdd(locKey, 1))
            {
                _enemiesWithCardDropDuringCombat[locKey]++;
            }
        }

        /// <summary>
        /// Same pattern as card drops: the kill is counted, then the loot-drop tally for that key.
        /// </summary>
        private void OnEnemyLootDropped(string locKey)
        {
            OnEnemyKilled(locKey);
            if (!_enemiesWithLootDropDuringCombat.TryAdd(locKey, 1))
            {
                _enemiesWithLootDropDuringCombat[locKey]++;
            }
        }

        private void OnEnemyKilled(string locKey)
        {
            if (!_enemiesKilledDuringCombat.TryAdd(locKey, 1))
            {
                _enemiesKilledDuringCombat[locKey]++;
            }
        }
        
        /// <summary>
        /// Builds or restores the map. A new game, or arriving with neither load flag set,
        /// generates fresh data. ContinueGame rebuilds from the run save, and if that save is
        /// missing it falls back to a clock-seeded fresh map. All paths then choose the next node,
        /// save unless continuing, and start the intro fade.
        /// </summary>
        private void Start()
        {
            _cameraFollowPoint = GetComponent<CameraFollowPoint>();
            // Neither flag set is the only case that also strips scenarios recorded as visited in
            // the run save before building the new map.
            bool canvasConditions = !_loadMapData.NewGame && !_loadMapData.ContinueGame;
            // If the player is starting a new game, create the map data
            if (_loadMapData.NewGame || canvasConditions)
            {
                if (StaticGameData.seedSet)
                {
                    // Restores the random state carried over from the last map, so a seeded run
                    // generates this map identically. The state is then checked against producing
                    // only zeros.
                    UnityEngine.Random.state = StaticGameData.nextMapSeedState;
                    CheckAndFixRandomState();
                }

                _firstLoad = true;
                CreateMapDataLists();
                // Marks the root as the next node. Without it, a fresh map has no node the player
                // can enter.
                rootNode.SetActiveState(RoomState.NEXT, true, true);
                ChestScenarioController.bombChestsOpened = 0;

                // Top-up runs before the relic and secret-seed room changes and before
                // SeedMapContents. Seeding last means the pre-rolled data matches each node's
                // final room type.
                PostProcessMap();

                if (_relicManager.AttemptUseRelic(RelicEffect.ONLY_MINIBOSSES))
                {
                    foreach (var node in _nodes)
                    {
                        if (node.RoomType != RoomType.BOSS)
                        {
                            node.RoomType = RoomType.MINI_BOSS;
                            node.GenerateIcon();
                        }
                    }
                }

                ChangeMapSecretSeed secretSeed = _secretSeedManager.currentSecretSeed as ChangeMapSecretSeed;
                if (secretSeed != null)
                {
                    secretSeed.ChangeMap(this, _nodes);
                }

                if (StaticGameData.seedSet)
                {
                    SeedMapContents();
                }

                // A max health of 0 is treated as unset, and both health values are reset to their
                // defaults.
                if (_playerMaxHealth.Value == 0)
                {
                    _playerHealth.Reset();
                    _playerMaxHealth.Reset();
                }

                if (canvasConditions)
                {
                    RemoveVisitedScenariosFromPreviousMaps();
                }
                
                if (_loadMapData.NewGame)
                {
                    Currency.CurrencyManager.Instance.ClearGold();
                    Currency.CurrencyManager.Instance.AddGold(_cruciballManager.GetStartingGold(), true);

                    // run has started, reset it and begin tracking
                    StaticGameData.totalFloorCount = 0;
                    StaticGameData.StoreNumberOfOrbsRemoved = 0;
                }

                // Floor 1 is reported for a fresh map. The continue path reports the saved floor
                // instead.
                OnNodeSelectionEvent?.Invoke(_mapName, 1, _cruciballManager.currentCruciballLevel);
            }
            // Otherwise, continue a game via the saved map data
            else if (_loadMapData.ContinueGame)
            {
                MapControllerSaveData mapData = (MapControllerSaveData)DataSerializer.Load<SaveObjectData>(MapControllerSaveData.MAP_CONTROLLER_SAVE_KEY, DataSerializer.SaveType.RUN);
                if (mapData != null)
                {
                    // The random state is taken from the save first, so anything saved later in
                    // this path writes the same state back.
                    StaticGameData.nextMapSeedState = mapData.NextMapSeedState;
                    RebuildDataFromMapControllerSave(mapData);
                    
                    // Run stats are rebuilt from their own save only when a stats object already
                    // exists, and the run timer is then restarted.
                    if (StaticGameData.CurrentRunStats != null)
                    {
                        StaticGameData.CurrentRunStats = LoadRunStats();
                        StaticGameData.CurrentRunStats.StartRunTimer();
                    }

                    SaveManager.RequestLoad();

                    // Forward input refresh to each node to resync input on menu close
                    foreach (var node in _nodes)
                    {
                        // Each node restores its own state after the load request has gone out.
                        node.LoadNode();
                    }
                }
                // This means data was corrupt so we reset to top of map
                else
                {
                    Debug.LogError(
                        "MapController::Start(): Attempted to load saved data but there was none. Starting the scene from the top.");

                    // Fallback when the save is missing: reseed from the clock, rebuild the pools
                    // and restart at the root. Unlike the new-game path, the node top-up, relic
                    // changes and seeding are not run here.
                    UnityEngine.Random.InitState((int) DateTime.Now.Ticks);
                    StaticGameData.nextMapSeedState = UnityEngine.Random.state;
                    CreateMapDataLists();
                    rootNode.SetActiveState(RoomState.NEXT, true, true);
                    _firstLoad = true;
                }
            }

            SetUpPreviousAndNextNodes();

            if (StaticGameData.CurrentRunStats != null)
            {
                StaticGameData.CurrentRunStats.cruciballLevel = _cruciballManager.currentCruciballLevel;
                StaticGameData.CurrentRunStats.selectedClass = _cruciballManager.currentClass;
            }

            // On non-continue paths each node is saved, and the random state is recorded after all
            // generation so the next map continues the sequence from here. The save is then
            // requested.
            if (!_loadMapData.ContinueGame)
            {
                // Save map data from start
                foreach (var node in _nodes)
                {
                    node.SaveNode();
                }
                
                StaticGameData.nextMapSeedState = UnityEngine.Random.state;
                SaveManager.RequestSave();
            }
            
            IntroFade();

            // Clearing both flags makes a later Start on another map take the neither-flag branch.
            _loadMapData.NewGame = false;
            _loadMapData.ContinueGame = false;
        }

        /// <summary>
        /// For some reason between Day and Ball demos, Random.value is giving us 0s regularly. This is making the game odd because our
        /// pre-game check in getting a seed is in fact to avoid it giving out 0s				
        /// I don't have a reproduction, but it seems to be happening on continue grabbing our random state
        /// </summary>
        public static void CheckAndFixRandomState()
        {
            UnityEngine.Random.State stateToCheck = UnityEngine.Random.state;

            bool isDegenerateState = true;
            int numberToCheck = 200;

            // Check if we just get zeros
            for (int j = 0; j < numberToCheck; j++)
            {
                float rand = UnityEngine.Random.value;
                if (rand > 1E-05)
                {
                    isDegenerateState = false;
                    break;
                }
            }

            if (isDegenerateState)
            {
                Debug.LogError("Random number generator only giving zeros. Reseting the random state.");
                UnityEngine.Random.InitState((int) DateTime.Now.Ticks);
            }
            else
            {
                UnityEngine.Random.state = stateToCheck;
            }
        }
        #endregion

        /********************************* Setup/Loading ********************************/
        #region Setup and Loading
        private void RemoveVisitedScenariosFromPreviousMaps()
        {
            RemainingNodesSaveData visitedScenariosSaveData = (RemainingNodesSaveData)DataSerializer.Load<SaveObjectData>(RemainingNodesSaveData.REMAINING_NODES_SAVE_KEY + VISITED_SCENARIOS_SAVE_KEY, DataSerializer.SaveType.RUN);
            // This can be null when continuing or starting a save
            if (visitedScenariosSaveData == null)
            {
                // With no visited save, the visited list starts empty and the seeded visited names
                // are left as they were.
                _visitedScenarios = new List<MapDataScenario>();
            }
            else
            {
                _visitedScenarios = FindMapsAndPopulate(_potentialRandomScenarios, visitedScenariosSaveData.MapNameList);

                List<MapDataScenario> _mapDatasToRemove = new();
                foreach (var mapDataScenario in _remainingRandomScenarios)
                {
                    if (_visitedScenarios.Contains(mapDataScenario))
                    {
                        _mapDatasToRemove.Add(mapDataScenario);
                    }
                }
                foreach (var mapDataScenario in _mapDatasToRemove)
                {
                    _remainingRandomScenarios.Remove(mapDataScenario);
                }

                RemainingNodesSaveData seededVisitedScenariosSaveData = (RemainingNodesSaveData)DataSerializer.Load<SaveObjectData>(RemainingNodesSaveData.REMAINING_NODES_SAVE_KEY + SEEDED_VISITED_SCENARIOS_SAVE_KEY, DataSerializer.SaveType.RUN);
                if (seededVisitedScenariosSaveData != null)
                {
                    _seededVisitedScenarioNames = seededVisitedScenariosSaveData.MapNameList;
                }
            }
        }

        /// <summary>
        /// Restore order matters. LoadMapControllerData rebuilds the queues and full pools before
        /// RebuildScenarioData rebuilds the remaining pools. The animator is reassigned after
        /// LoadCruciballData because Awake set it from the class held before the save was read.
        /// </summary>
        private void RebuildDataFromMapControllerSave(MapControllerSaveData mapControllerSaveData)
        {
            LoadMapControllerData(mapControllerSaveData);
            _relicManager.LoadRelicData();

            PlayerHealthController.PlayerStatsSaveData playerStatSaveData = (PlayerHealthController.PlayerStatsSaveData)DataSerializer.Load<SaveObjectData>(PlayerHealthController.PlayerStatsSaveData.KEY, DataSerializer.SaveType.RUN);
            LoadPlayerData(playerStatSaveData);
            
            RebuildScenarioData();
            _deckManager.LoadDeckData();
            _cruciballManager.LoadCruciballData();
            _secretSeedManager.LoadSecretSeedData();

            if (animationControllers != null && animationControllers.Length - 1 >= (int)_cruciballManager.currentClass)
            {
                _player.GetComponent<Animator>().runtimeAnimatorController = animationControllers[(int)_cruciballManager.currentClass];
            }
            else
            {
                Debug.LogWarning("Animator data does not match the class selected in MapController");
            }

            floorCount = mapControllerSaveData.FloorCount;
            StaticGameData.totalFloorCount = mapControllerSaveData.TotalFloorCount;

            OnNodeSelectionEvent?.Invoke(_mapName, floorCount, _cruciballManager.currentCruciballLevel);
        }

        /// <summary>
        /// A missing stats entry yields a fresh RunStats with a warning, so the continue path still
        /// gets a stats object.
        /// </summary>
        private RunStats LoadRunStats()
        {
            var data = (CurrentRunStatsSaveData) DataSerializer.Load<SaveObjectData>(
                CurrentRunStatsSaveData.KEY, DataSerializer.SaveType.RUN);
            if (data == null)
            {
                Debug.LogWarning("No runstats save data found for run, creating new one from scratch...");
                return new RunStats();
            }

            return new RunStats(data.runStatsSaveData);
        }

        /// <summary>
        /// Loads the easy-battle, random-battle and scenario remaining pools under their suffixed
        /// keys. Any of the three may be null, and the loader handles each independently.
        /// </summary>
        private void RebuildScenarioData()
        {
            RemainingNodesSaveData easyBattlesSaveData =
                (RemainingNodesSaveData)DataSerializer.Load<SaveObjectData>(RemainingNodesSaveData.REMAINING_NODES_SAVE_KEY + EASY_BATTLES_SAVE_KEY,
                    DataSerializer.SaveType.RUN);
            RemainingNodesSaveData randomBattlesSaveData =
                (RemainingNodesSaveData)DataSerializer.Load<SaveObjectData>(
                    RemainingNodesSaveData.REMAINING_NODES_SAVE_KEY + RANDOM_BATTLES_SAVE_KEY, DataSerializer.SaveType.RUN);
            RemainingNodesSaveData scenarioSaveData =
                (RemainingNodesSaveData)DataSerializer.Load<SaveObjectData>(RemainingNodesSaveData.REMAINING_NODES_SAVE_KEY + SCENARIOS_SAVE_KEY, DataSerializer.SaveType.RUN);
            // Save data could be null for the data we are loading in here
            LoadRemaningScenarios(new RemainingNodesSaveData[] {easyBattlesSaveData, randomBattlesSaveData, scenarioSaveData});
            // We need to do this here because we populate the _remainingRandomScenarios here
            RemoveVisitedScenariosFromPreviousMaps();
        }
        
        /// <summary>
        /// Called after a new game is started by the player, populates the map data lists
        /// </summary>
        private void CreateMapDataLists()
        {
            _remainingEasyBattles = new List<MapDataBattle>(_potentialEasyBattles);
            _remainingRandomBattles = new List<MapDataBattle>(_potentialRandomBattles);
            _remainingRandomScenarios = new List<MapDataScenario>(_potentialRandomScenarios);

            _allEasyBattles = new List<MapDataBattle>(_potentialEasyBattles.ToArray());
            _allEasyBattles.Shuffle();
            _easyBattlesRandomQueue = new Queue<MapDataBattle>(_allEasyBattles);

            _allRandomBattles = new List<MapDataBattle>(_potentialRandomBattles.ToArray());
            _allRandomBattles.Shuffle();
            _regularBattlesRandomQueue = new Queue<MapDataBattle>(_allRandomBattles);

            _allRandomScenarios = new List<MapDataScenario>(_potentialRandomScenarios.ToArray());
            _allRandomScenarios.Shuffle();
            _scenariosRandomQueue = new Queue<MapDataScenario>(_allRandomScenarios);
        }
        /// <summary>
        /// Set's remaining map data constituents (Scenarios and Battles) to their saved counterparts
        /// </summary>
        /// <param name="maps"> Names of mapdatas that are unvisited </param>
        /// <param name="type"> Type of map remaining (battle, scenario, etc) </param>
        private void PopulateRemainingMapDataFromSave(List<string> maps, MapDataType type)
        {
            switch (type)
            {
                case MapDataType.EASY_BATTLE:
                    _remainingEasyBattles = FindMapsAndPopulate(_potentialEasyBattles, maps);
                    break;
                case MapDataType.RANDOM_BATTLE:
                    _remainingRandomBattles = FindMapsAndPopulate(_potentialRandomBattles, maps);
                    break;
                case MapDataType.RANDOM_SCENARIO:
                    _remainingRandomScenarios = FindMapsAndPopulate(_potentialRandomScenarios, maps);
                    
                    PrintRemainingScenarios();
                    
                    break;
                default:
                    Debug.LogError($"Requested populate {type} but we don't have any lists for that");
                    break;
            }
        }

        /// <summary>
        /// Finds and populates data from mapDataList via names of mapNames
        /// </summary>
        /// <param name="mapDataList"> Scriptable Objects of MapData </param>
        /// <param name="mapNames"> Names of the Mapdata we hope are inside our current collection </param>
        /// <typeparam name="T"> The type of MapData, must be a valid across mapdata (battle or scenario) </typeparam>
        /// <returns></returns>
        private List<T> FindMapsAndPopulate<T>(List<T> mapDataList, List<string> mapNames) where T : MapData
        {
            List<T> mapDatasToReturn = new List<T>();
            foreach (var name in mapNames)
            {
                foreach (var mapData in mapDataList)
                {
                    if (mapData.name == name)
                    {
                        mapDatasToReturn.Add(mapData);
                    }
                }
            }

            return mapDatasToReturn;
        }
        
        /// <summary>
        /// Just a function for getting all names out of a list of mapdatas, used in saving all data
        /// </summary>
        private List<string> GetMapNames<T>(List<T> mapDataList) where T : MapData
        {
            List<string> mapDataNames = new List<string>();
            foreach (var data in mapDataList)
            {
                mapDataNames.Add(data.name);
            }

            return mapDataNames;
        }

        #endregion

        /********************************* Scene Loading and Map to Battle/Scenario ********************************/
        #region Scene Loading and Map to Battle/Scenario

        private void OnSceneLoaded(Scene scene, LoadSceneMode mode)
        {
            if (scene.isLoaded)
            {
                // Called when loaded into the map scene
                if (scene.name.Contains("Map"))
                {
                    inputBlocked = true;

                    // we don't want to run this logic the first time as it is called explicitly at the
                    // end of Start() so guard against duplicates
                    if (!_firstLoad)
                    {

                        // Cleared on return so ProceedAfterBattle does not treat a later battle as
                        // the end of the act unless this flag is set again.
                        StaticGameData.loadNextScene = false;

                        GetComponent<MapPreviewOpenClose>()?.CloseMapUI();

                        if (backgroundData != null)
                        {
                            OnMapReturnEvent?.Invoke(backgroundIndex);
                        }

                        Vector3 playerPosition = _player.transform.position;

                        // Keeps the camera's own depth and moves only x and y onto the player, so
                        // the follow script resumes from the player's position.
                        playerPosition.z = Camera.main.transform.position.z;
                        Camera.main.transform.position = playerPosition;
                        _cameraFollowPoint.enabled = true;

                        SetUpPreviousAndNextNodes();
                        IntroFade();
                        // The save is requested first, then nodes store their state, then the run
                        // is written, so the run save includes the nodes updated by
                        // SetUpPreviousAndNextNodes.
                        SaveManager.RequestSave();

                        foreach (var node in _nodes)
                        {
                            node.SaveNode();
                        }
                        
                        SaveManager.SaveRun();
                    }
                }
                // Called when loading into a battle/scenario
                else
                {
                    // Turn off the canvas of the map for collision/camera stuffs
                    gameObject.transform.GetChild(0).gameObject.SetActive(false);
                    _cameraFollowPoint.enabled = false;
                }

                OnNodeSelectionEvent?.Invoke(_mapName, floorCount, _cruciballManager.currentCruciballLevel);
            }
        }

        /// <summary>
        /// Result of a PlayerHealthController.OnHealthDepleted being invoked
        /// Adds meta stats about the result of the run if one exists
        /// </summary>
        private void RecordRunStatsOnLoss()
        {
            if (StaticGameData.CurrentRunStats != null)
            {
                StaticGameData.CurrentRunStats.defeatedOnLevel = Act;
                StaticGameData.CurrentRunStats.defeatedOnRoom = floorCount;
            }
        }

        /// <summary>
        /// Called after a battle/scenario node is selected so we can set up the correct states for use next time the
        /// map is in scene
        /// </summary>
        private void SetUpPreviousAndNextNodes()
        {
            // Only if we have data, otherwise it should be the root node
            if (_previousNode != null)
            {
                if (StaticGameData.specificNodeOverride == null)
                {
                    // This is in a min statement because once you reach a boss node, you can no longer change your node choice
                    int nextChosenIndex = Mathf.Min(_previousNode.ChildNodes.Length - 1, StaticGameData.chosenNextNodeIndex);
                    _nextNode = _previousNode.ChildNodes[nextChosenIndex];
                }
                // Force node to destination even with dissonance malus so goblins can unearth lost gems in the earth
                else
                {
                    _nextNode = StaticGameData.specificNodeOverride;
                }
                
                _previousNode.SetActiveState(RoomState.PREVIOUS, true, false);
                _nextNode.SetActiveState(RoomState.NEXT, true, false);
                
                _nextNode.GenerateMapData();
            }
            else
            {
                rootNode.GenerateMapData();
            }
        }

        #endregion

        /********************************* Initial Fading ********************************/
        #region Initial Fading
        /// <summary>
        /// Called after the player returns to the map, reverses the fade animation
        /// </summary>
        private void IntroFade()
        {
            if (_previousNode != null)
            {
                _player.transform.position =
                    _previousNode.transform.position; // Set player here so we don't see him beamed from 0,0
            }

            Image fadePanel = GameObject.FindGameObjectWithTag("Curtain").GetComponent<Image>();
            
            // This is false on continue or new game
            if (fadePanel == null)
            {
                IntroCameraPan();
            }
            else
            {
                PauseMenu.PauseBlock = true;
                // The curtain fades from opaque to clear over fadeInTime, and the pan starts in
                // the tween's completion callback.
                fadePanel.DOFade(0, fadeInTime).From(1f).onComplete += IntroCameraPan;
            }
        }

        /// <summary>
        /// Releases the pause block. The first load runs the long camera pan once and clears
        /// _firstLoad. Later returns go straight to the line animation and walk.
        /// </summary>
        private void IntroCameraPan()
        {
            PauseMenu.PauseBlock = false;

            if (_firstLoad)
            {
                _firstLoad = false;

                _cameraFollowPoint.enabled = false;
                _cameraYOffset = _cameraFollowPoint.yOffset;
                StartCoroutine(PrePanWait());
            }
            else
            {
                PostFadeInit();
            }
        }

        /// <summary>
        /// Pan time scales with the remaining distance. For example, with initialCameraPanTime 8,
        /// camera y 0, initial player y 20 and target y 10.5 (after the offset), the ratio is 10.5
        /// / 20 = 0.525, giving 4.2 seconds. A target below the camera clamps the distance to 0,
        /// and the 0.2 floor gives 1.6 seconds.
        /// </summary>
        IEnumerator PrePanWait()
        {
            yield return new WaitForSeconds(prePanWaitTime);

            Vector3 playerPosition = _player.transform.position;
            playerPosition.y += _cameraYOffset;
            playerPosition.z = Camera.main.transform.position.z;

            float cameraYPOS = Camera.main.transform.position.y;
            float startingDist = _playerInitialPosition.y - cameraYPOS;
            float playerDist = playerPosition.y - cameraYPOS;
            if (playerDist < 0)
            {
                playerDist = 0;
            }

            float dynamicPanTime = initialCameraPanTime * Mathf.Max(0.2f, (playerDist / startingDist));
            Camera.main.transform.DOMove(playerPosition, dynamicPanTime)
                .SetEase(Ease.InOutSine).onComplete +=
                PostFadeInit;
        }

        /// <summary>
        /// Highlights the chosen line only when the previous node actually branched, clamping the
        /// index as in SetUpPreviousAndNextNodes. At the root, the walk target is set to rootNode.
        /// </summary>
        private void PostFadeInit()
        {
            if (_previousNode != null)
            {
                if (_previousNode.ChildNodes.Length > 1)
                {
                    // This is in a min statement because once you reach a boss node, you can no longer change your node choice
                    int nextChosenIndex =
                        Mathf.Min(_previousNode.ChildNodes.Length - 1, StaticGameData.chosenNextNodeIndex);
                    _previousNode.AnimateNextLine(nextChosenIndex, nextLineColorTime);
                }
            }
            else
            {
                _nextNode = rootNode;
            }

            GetComponent<CameraFollowPoint>().enabled = true;

            StartCoroutine(StartGoblinWalk());
        }

        /// <summary>
        /// After a pause, a forced destination shrinks the player to zero and then moves it. A
        /// normal move faces the sprite toward the target, sets the moving animation and walks
        /// along walkCurve. Both end in WalkFinished.
        /// </summary>
        private IEnumerator StartGoblinWalk()
        {
            yield return new WaitForSeconds(preWalkWaitTime);

            if (StaticGameData.specificNodeOverride != null)
            {
                _player.transform.DOScale(Vector3.zero, 0.3f).onComplete += SecretTunnelMovement;
            }
            else
            {
                _player.GetComponent<SpriteRenderer>().flipX =
                    _nextNode.transform.position.x < _player.transform.position.x;
                _player.GetComponent<Animator>().SetBool("moving", true);

                _player.transform.DOMove(_nextNode.transform.position, walkTime).SetEase(walkCurve).onComplete +=
                    WalkFinished;
            }
        }

        /// <summary>
        /// Moves while the player is scaled to zero, so the jump between non-adjacent nodes is not
        /// seen.
        /// </summary>
        private void SecretTunnelMovement()
        {
            _player.transform.DOMove(_nextNode.transform.position, walkTime).onComplete += WalkFinished;
        }

        /// <summary>
        /// Restores scale and clears the override after a tunnel move, so the next return uses
        /// normal child selection. The reached node is then activated.
        /// </summary>
        private void WalkFinished()
        {
            if (StaticGameData.specificNodeOverride != null)
            {
                _player.transform.DOScale(_playerDefaultScale, 0.3f);
                StaticGameData.specificNodeOverride = null;
            }

            _nextNode.ActivateNode();
        }

        #endregion

        /********************************* Node selection ********************************/
        #region Node Selection

        /// <summary>
        /// "Resolve" called by a mapnode upon being selected, does some cleanup/logic and then delegates to the NodeSelected
        /// coroutine
        /// </summary>
        /// <param name="node">Node being selected</param>
        public void ResolveNode(MapNode node)
        {
            MapDataScenario dataScenario = node.MapData as MapDataScenario;
            
            // Do random init (needs remaining pool of valid things in deck for init)
            if (dataScenario != null)
            {
                // I'd like this to happen after the player begins the scenario (aka InitScenario) but we don't have
                // an alert for that so this is fine for now
                dataScenario.Init(_deckManager);
            }

            // So we can use it to generate map data once we get there
            StaticGameData.seededNodeData = node.seededNodeData;

            StartCoroutine(NodeSelected(node));
        }

        /// <summary>
        /// Counts the floor, waits, fades the curtain to black over fadeOutTime, then marks the old
        /// node traversed, records the new one as previous and loads its scene. For example, with
        /// fadeOutTime 0.8 the alpha is 0.5 at 0.4 seconds.
        /// </summary>
        IEnumerator NodeSelected(MapNode node)
        {
            floorCount++;
            StaticGameData.totalFloorCount++;
            OnNodeSelectionEvent?.Invoke(LocalizationManager.GetTranslation(mapNameLocKey), floorCount,
                _cruciballManager.currentCruciballLevel);

            _player.GetComponent<Animator>().SetBool("moving", false);
            yield return new WaitForSeconds(postWalkWaitTime);

            Image fadePanel = GameObject.FindGameObjectWithTag("Curtain").GetComponent<Image>();
            inputBlocked = true;

            float elapsed = 0f;

            Color initialColor = fadePanel.color;
            initialColor.a = 0;

            Color finalColor = fadePanel.color;
            finalColor.a = 1;

            fadePanel.color = initialColor;
            fadePanel.enabled = true;

            // Blocked pause because we are moving to a new room
            PauseMenu.PauseBlock = true;

            // Alpha follows elapsed / fadeOutTime each frame. Pausing stays blocked until the loop
            // ends.
            while (elapsed <= fadeOutTime)
            {
                // transition from the initial color to fully black (overlay), over the duration of the fadeoutTime
                fadePanel.color = Color.Lerp(initialColor, finalColor, elapsed / fadeOutTime);

                elapsed += Time.deltaTime;
                yield return WaitObjectAllocator.waitForEndOfFrame;
            }

            PauseMenu.PauseBlock = false;

            // delayed the lerp so the traversal happens *after* we've moved down the tree
            if (_previousNode != null)
            {
                _previousNode.SetActiveState(RoomState.TRAVERSED, true, false);
            }

            // Must be set before LoadSceneFromMapData, which reads _previousNode as the current
            // node and checks its room type for the boss case.
            _previousNode = node;
            LoadSceneFromMapData(node.MapData);

            if (StaticGameData.CurrentRunStats != null)
            {
                StaticGameData.CurrentRunStats.visitedRooms.Enqueue(node.RoomType);
            }
        }

        /// <summary>
        /// For loading data that already exists previously (e.g. Unknown nodes from the constructor)
        /// </summary>
        /// <param name="mapDataName"> string name of data to find </param>
        /// <param name="type"> type of mapdata we want </param>
        /// <returns> Found mapdata or null </returns>
        public MapData GetMapDataByName(string mapDataName, MapDataType type)
        {
            MapData outputData = null;
            switch (type)
            {
                case MapDataType.EASY_BATTLE:
                    outputData = _potentialEasyBattles.Find(x => x.name.Equals(mapDataName));
                    if (outputData != null)
                    {
                        // Leaving this hear to remind me that there's datat that shouldn't be removed from the list
                        // (mostly used for debug things)
                        if (!outputData.ignoreRemove)
                        {
                            _potentialEasyBattles.Remove(outputData as MapDataBattle);
                        }
                    }

                    break;
                case MapDataType.ELITE_BATTLE:
                    outputData = _potentialEliteBattles.Find(x => x.name.Equals(mapDataName));
                    if (outputData == null)
                    {
                        if (mapDataName == _mimicBatteData.name)
                        {
                            outputData = _mimicBatteData;
                        }
                    }
                    break;
                case MapDataType.RANDOM_BATTLE:
                    outputData = _potentialRandomBattles.Find(x => x.name.Equals(mapDataName));
                    if (outputData != null)
                    {
                        if (!outputData.ignoreRemove)
                        {
                            _potentialRandomBattles.Remove(outputData as MapDataBattle);
                        }
                    }

                    break;
                case MapDataType.RANDOM_SCENARIO:
                    outputData = _potentialRandomScenarios.Find(x => x.name.Equals(mapDataName));
                    if (outputData != null)
                    {
                        if (!allowRepeatScenarios || !outputData.ignoreRemove)
                        {
                            _potentialRandomScenarios.Remove(outputData as MapDataScenario);
                        }
                    }

                    break;
                case MapDataType.TREASURE:
                    _treasureMapData.background = GetBackgroundNoTick();
                    outputData = _treasureMapData;
                    break;
                case MapDataType.STORE:
                    _shopMapData.background = GetBackgroundNoTick();
                    outputData = _shopMapData;
                    break;
                case MapDataType.PEG_MINIGAME:
                    outputData = _potentialPegMinigameScenarios.Find(x => x.name.Equals(mapDataName));
                    break;
                default:
                    Debug.LogError("Unknown MapDataType when loading data!");
                    break;
            }

            if (outputData == null)
            {
                Debug.LogError("Did not find MapData by name: " + mapDataName);
            }
            return outputData;
        }

        /// <summary>
        /// When we know data might be removed but need it for other stuffs and don't want to set the initiailzed states
        /// (so it stays the same seeded)
        /// </summary>
        /// <param name="mapDataName"></param>
        /// <param name="type"></param>
        /// <returns></returns>
        public MapData LoadMapDataByNameFromAllData(string mapDataName, MapDataType type)
        {
            MapData outputData = null;
            switch (type)
            {
                case MapDataType.EASY_BATTLE:
                    outputData = _allEasyBattles.Find(x => x.name.Equals(mapDataName));
                    break;
                case MapDataType.ELITE_BATTLE:
                    outputData = _potentialEliteBattles.Find(x => x.name.Equals(mapDataName));
                    if (outputData == null)
                    {
                        if (mapDataName == _mimicBatteData.name)
                        {
                            outputData = _mimicBatteData;
                        }
                    }
                    break;
                case MapDataType.RANDOM_BATTLE:
                    outputData = _allRandomBattles.Find(x => x.name.Equals(mapDataName));
                    break;
                case MapDataType.RANDOM_SCENARIO:
                    outputData = _allRandomScenarios.Find(x => x.name.Equals(mapDataName));
                    break;
                default:
                    break;
            }
            if (outputData == null)
            {
                Debug.LogError("Did not find MapData by name: " + mapDataName);
            }
            return outputData;
        } 

        /// <summary>
        /// Fancy leg work to get the temple data into StaticGameData so we can go to it
        /// </summary>
        public void AssignTreasureDataToStatic()
        {
            _treasureMapData.background = GetBackgroundNoTick();
            _treasureMapData.pegboardFrame = scenarioPegboardFrame.GetFromLengthSafeIndex(backgroundIndex);
            StaticGameData.dataToLoad = _treasureMapData;
        }
        
        /// <summary>
        /// Loads a random scenario (adventure map node)
        /// </summary>
        /// <returns></returns>
        private (MapData, MapDataType) AttemptGetTextScenario(MapNode node)
        {
            MapData chosenScenario = null;

            //check for seeded scenario
            SeededTextScenarioNodeData textScenarioData = node.seededNodeData as SeededTextScenarioNodeData;

            //if undefined, check for unknown node data containing a scenario
            if (textScenarioData == null)
            {
                SeededUnknownNodeData unknownNodeData = node.seededNodeData as SeededUnknownNodeData;
                if (unknownNodeData != null)
                {
                    textScenarioData = unknownNodeData.textScenerioData;
                }
            }

            if (textScenarioData != null)
            {
                chosenScenario = CheckAndUpdateSeededScenario(textScenarioData.textScenario, node);
            }
            else
            {
                int timeoutVal = 0;
                int rollVal = UnityEngine.Random.Range(0, _remainingRandomScenarios.Count);

                // This is done so scenarios don't keep repeating in the case there's more than 1 scenario that has valid pre-reqs
                while (_remainingRandomScenarios.Count > timeoutVal)
                {
                    chosenScenario = _remainingRandomScenarios[rollVal];

                    MapDataScenario dataScenario = chosenScenario as MapDataScenario;
                    dataScenario.background = GetBackgroundNoTick(); // Assigned for Init possibility use
                    if (dataScenario != null)
                    {
                        if (dataScenario.ValidatePreReqs(this, _deckManager, _relicManager, node, _playerHealth.Value, _playerMaxHealth.Value))
                        {
                            // This should be okay to do after the pre-req check as only 1 scenario can active at once
                            dataScenario.Init(_deckManager);

                            // The pick leaves the pool only when repeats are off. The loop breaks
                            // right after removing it, so the index shift does not matter.
                            if (!allowRepeatScenarios)
                            {
                                _remainingRandomScenarios.Remove(dataScenario);
                                _visitedScenarios.Add(dataScenario);
                            }

                            Debug.Log("Adding " + dataScenario.name + " to visited scenarios");
                            
                            PrintRemainingScenarios();
                            
                            break;
                        }
                        else
                        {
                            Debug.Log("Prerequisite missed for " + dataScenario.name);
                        }
                    }

                    chosenScenario = null;
                    
                    // Basic for loops iterating for a requested amount of times
                    rollVal++;
                    timeoutVal++;

                    // Wrap the list around to start if we hit the end and there's still more scenarios
                    if (rollVal >= _remainingRandomScenarios.Count)
                    {
                        rollVal = 0;
                    }
                }
            }

            return (chosenScenario, MapDataType.RANDOM_SCENARIO);
        }
        
        /// <summary>
        /// Called by the node to verify that the debug selected scenario has valid prereqs
        /// </summary>
        /// <param name="node"></param>
        /// <param name="debugScenario"></param>
        public void CheckDebugScenerioPreReqs(MapNode node, MapDataScenario debugScenario)
        {
            if (debugScenario != null)
            {
                if (!debugScenario.ValidatePreReqs(this, _deckManager, _relicManager, node, _playerHealth.Value,
                    _playerMaxHealth.Value))
                {
                    Debug.LogError($"Debug prerequisite failed for {debugScenario.name} on {node}");
                }
            }
        }

        /// <summary>
        /// A seeded node converts its stored roll into an index over the peg minigame list.
        /// Otherwise it picks a random index. The result gets the current background and the
        /// bouncer prefab of the current background entry.
        /// </summary>
        private (MapData, MapDataType) GetPegMinigameScenario(MapNode node)
        {
            int pegminigameIndex = 0;
            SeededPegMinigameNodeData pegMinigameData = node.seededNodeData as SeededPegMinigameNodeData;
            if (pegMinigameData != null)
            {
                pegminigameIndex =
                    SeededMapNodeData.ConvertPercentageToListIndex(
                        pegMinigameData.pegMinigameChoiceRoll, _potentialPegMinigameScenarios.Count);
            }
            else
            {
                pegminigameIndex = UnityEngine.Random.Range(0, _potentialPegMinigameScenarios.Count);
            }

            MapDataPegMinigame pegMinigame = _potentialPegMinigameScenarios[pegminigameIndex];
            
            pegMinigame.background = GetBackgroundNoTick();
            pegMinigame.bouncerPrefab = backgroundData[backgroundIndex].BouncerPrefab;

            return (pegMinigame, MapDataType.PEG_MINIGAME);
        }

        /// <summary>
        /// Generates a low weight randomized node based on the type provided to the mapnode
        /// </summary>
        /// <param name="node"> Node being generated </param>
        public void GenerateRandomMapData(MapNode node)
        {
            MapData randomData;
            MapDataType typeToReturn;

            bool seededNodeDataNotEmpty = node.seededNodeData != null;

            switch (node.RoomType)
            {
                case RoomType.BATTLE:
                    //check if data contained within seeded map node is empty - if not, it's a seeded map and requires data retrieval
                    SeededBattleNodeData seededBattleData = null;
                    if (seededNodeDataNotEmpty)
                    {
                        seededBattleData = node.seededNodeData as SeededBattleNodeData;
                    }

                    var tuple = ChooseRandomBattle(seededBattleData);
                    randomData = tuple.Item1;
                    typeToReturn = tuple.Item2;
                    break;
                case RoomType.MINI_BOSS:
                    //same as above
                    SeededBattleNodeData seededminiBossData = null;
                    if (seededNodeDataNotEmpty)
                    {
                        seededminiBossData = node.seededNodeData as SeededBattleNodeData;
                    }

                    var tupleMiniboss = ChooseRandomMiniboss(seededminiBossData?.minibossBattle);
                    randomData = tupleMiniboss.Item1;
                    typeToReturn = tupleMiniboss.Item2;
                    break;
                case RoomType.SCENARIO:
                    var tupleScenario = AttemptGetTextScenario(node);
                    randomData = tupleScenario.Item1;
                    typeToReturn = tupleScenario.Item2;

                    if (randomData == null)
                    {
                        SeededTextScenarioNodeData textScenarioData = node.seededNodeData as SeededTextScenarioNodeData;
                        SeededUnknownNodeData unknownNodeData = null;
                        if (textScenarioData != null)
                        {
                            unknownNodeData = textScenarioData.unknownNodeData;
                        }

                        var tupleScenarioRandom = GetRandomScenario(node, unknownNodeData);
                        randomData = tupleScenarioRandom.Item1;
                        typeToReturn = tupleScenarioRandom.Item2;

                        SeededMapNodeData tempNodeData = tupleScenarioRandom.Item3;
                        node.seededNodeData = tempNodeData;
                    }
                    break;
                case RoomType.TREASURE:
                    _treasureMapData.background = GetBackgroundNoTick();
                    randomData = _treasureMapData;
                    typeToReturn = MapDataType.TREASURE;
                    break;
                case RoomType.STORE:
                    _shopMapData.background = GetBackgroundNoTick();
                    randomData = _shopMapData;
                    typeToReturn = MapDataType.STORE;
                    break;
                case RoomType.PEG_MINIGAME:
                    var tuplePegMinigameData = GetPegMinigameScenario(node);
                    randomData = tuplePegMinigameData.Item1;
                    typeToReturn = tuplePegMinigameData.Item2;
                    break;
                default:
                    SeededUnknownNodeData seededUnknownNodeData = node.seededNodeData as SeededUnknownNodeData;
                    var randomScenarioNode = GetRandomScenario(node, seededUnknownNodeData);
                    randomData = randomScenarioNode.Item1;
                    typeToReturn = randomScenarioNode.Item2;

                    SeededMapNodeData newSeededMapNode = randomScenarioNode.Item3;
                    node.seededNodeData = newSeededMapNode;

                    break;
            }

            if (randomData == null || typeToReturn == MapDataType.UNKNOWN)
            {
                Debug.LogError("Attempted to generate Unknown or bad map data type");
            }

            node.MapData = randomData;
            node.MapDataType = typeToReturn;
        }

        /// <summary>
        /// Weighted roll over treasure, scenario, shop, miniboss, then battle. The miniboss weight
        /// comes out of the other three equally. For example, with no relic and a miniboss weight
        /// of 0.03, the weights are 0.04, 0.54 and 0.01, so the cumulative thresholds are 0.04,
        /// 0.58, 0.59 and 0.62, and a roll of 0.7 becomes a battle.
        /// </summary>
        private (MapData, MapDataType, SeededMapNodeData) GetRandomScenario(MapNode node, SeededUnknownNodeData seededUnknownNodeData)
        {
            //check if data contained within seeded map node is empty - if not, it's a seeded map and requires data retrieval
            bool seededNodeDataNotEmpty = seededUnknownNodeData != null;

            //generate initial roll
            float rand = seededNodeDataNotEmpty ? seededUnknownNodeData.typeRoll : UnityEngine.Random.value;

            //increase relative chances of nodes based on relics
            float treasureNodeWeight = 0.05f;
            if (_relicManager.RelicEffectActive(RelicEffect.MORE_TREASURE_NODES))
            {
                treasureNodeWeight += 0.07f;
            }
            
            float scenarioNodeWeight = 0.55f;
            float shopNodeWeight = 0.02f;
            float minibossNodeWeight = node.canBeMiniboss ? _cruciballManager.GetUnknownMapEliteChance() : 0f;
            
            //increase weight of common nodes to reduce effect of adding miniboss weight
            treasureNodeWeight -= minibossNodeWeight / 3;
            scenarioNodeWeight -= minibossNodeWeight / 3;
            shopNodeWeight -= minibossNodeWeight / 3;

            //treasure
            if (rand < treasureNodeWeight)
            {
                _treasureMapData.background = GetBackgroundNoTick();

                SeededMapNodeData tempNodeData = null;
                if (seededNodeDataNotEmpty)
                {
                    tempNodeData = seededUnknownNodeData.treasureData;
                }

                return (_treasureMapData, MapDataType.TREASURE, tempNodeData);
            }

            //scenario
            if (rand < scenarioNodeWeight + treasureNodeWeight && _remainingRandomScenarios.Count > 0)
            {
                var tupleScenario = AttemptGetTextScenario(node);

                MapData scenarioReturnValue = tupleScenario.Item1;
                MapDataType scenarioReturnType = tupleScenario.Item2;

                if (scenarioReturnValue != null)
                {
                    SeededMapNodeData tempNodeData = null;
                    if (seededNodeDataNotEmpty)
                    {
                        tempNodeData = seededUnknownNodeData.textScenerioData;
                    }

                    return (scenarioReturnValue, scenarioReturnType, tempNodeData);
                }
            }

            //shop
            if (rand < shopNodeWeight + scenarioNodeWeight + treasureNodeWeight)
            {
                SeededMapNodeData tempNodeData = null;
                if (seededNodeDataNotEmpty)
                {
                    tempNodeData = seededUnknownNodeData.shopData;
                }

                return (_shopMapData, MapDataType.STORE, tempNodeData);
            }

            //miniboss
            if (rand < minibossNodeWeight + shopNodeWeight + scenarioNodeWeight + treasureNodeWeight)
            {
                //check seeded data
                MapDataBattle seededminibossData = null;
                SeededMapNodeData tempNodeData = null;
                if (seededNodeDataNotEmpty)
                {
                    seededminibossData = seededUnknownNodeData.minibossData.minibossBattle;
                    tempNodeData = seededUnknownNodeData.minibossData;
                }

                var minibossTuple = ChooseRandomMiniboss(seededminibossData);

                (MapData, MapDataType) tupleReturn = (minibossTuple.Item1, minibossTuple.Item2);
                return (tupleReturn.Item1, tupleReturn.Item2, tempNodeData);
            }

            //check seeded data

            SeededBattleNodeData seededBattleData = null;
            if (seededNodeDataNotEmpty)
            {

                seededBattleData = seededUnknownNodeData.battleData;
            }

            var battleTuple = ChooseRandomBattle(seededBattleData);
            (MapData, MapDataType) tupleData = (battleTuple.Item1, battleTuple.Item2);
            return (tupleData.Item1, tupleData.Item2, seededBattleData);
        }

        /// <summary>
        /// Chooses the random battle if the scenario wants the result to be a battle
        /// </summary>
        /// <returns> Data of the battle to float into </returns>
        private (MapDataBattle, MapDataType) ChooseRandomBattle(SeededBattleNodeData seededBattleData)
        {
            MapDataBattle battle = null;
            if (_numEasyBattles < EASY_BATTLES_PER_AREA && _remainingEasyBattles.Count > 0)
            {
                _numEasyBattles++;

                if (seededBattleData != null)
                {
                    battle = CheckAndUpdateSeededBattle(seededBattleData.easyBattle, MapDataType.EASY_BATTLE);
                }
                else
                {
                    battle = _remainingEasyBattles[UnityEngine.Random.Range(0, _remainingEasyBattles.Count)];
                }

                if (!battle.ignoreRemove)
                {
                    _remainingEasyBattles.Remove(battle);
                }

                battle.background =
                    GetBackground(); // Assigned here so we don't do it during tick for unused battle data

                return (battle, MapDataType.EASY_BATTLE);
            }
            else if (_remainingRandomBattles.Count > 0)
            {
                if (seededBattleData != null)
                {
                    battle = CheckAndUpdateSeededBattle(seededBattleData.regularBattle, MapDataType.RANDOM_BATTLE);
                }
                else
                {
                    battle = _remainingRandomBattles[UnityEngine.Random.Range(0, _remainingRandomBattles.Count)];
                }
                if (!battle.ignoreRemove)
                {
                    _remainingRandomBattles.Remove(battle);
                }

                battle.background =
                    GetBackground(); // Assigned here so we don't do it during tick for unused battle data
                return (battle, MapDataType.RANDOM_BATTLE);
            }

            // Fallback to miniboss
            if (seededBattleData != null)
            {
                return ChooseRandomMiniboss(seededBattleData.minibossBattle);

            }
            else
            {
                return ChooseRandomMiniboss(null);
            }
        }

        /// <summary>
        /// Chooses a random miniboss from the potential list without removing
        /// </summary>
        /// <returns> Data of the battle to float into </returns>
        private (MapDataBattle, MapDataType) ChooseRandomMiniboss(MapDataBattle seededMinibossChoice)
        {
            MapDataBattle battle;

            if (seededMinibossChoice != null)
            {
                battle = CheckAndUpdateSeededBattle(seededMinibossChoice, MapDataType.ELITE_BATTLE);
            }
            else
            {
                battle = _potentialEliteBattles[UnityEngine.Random.Range(0, _potentialEliteBattles.Count)];
            }

            battle.background = GetBackground();
            return (battle, MapDataType.ELITE_BATTLE);
        }

        /// <summary>
        /// Picks from the full pool with UnityEngine.Random without removing, so the result depends
        /// on the shared random state at the time of the call.
        /// </summary>
        public MapDataScenario GetSeededRandomScenario()
        {
            //grab one at random from all scenarios.  don't remove from list.
            return _allRandomScenarios[UnityEngine.Random.Range(0, _allRandomScenarios.Count)];
        }

        /// <summary>
        /// Keeps the pre-rolled scenario if it meets its prerequisites and, unless repeats are
        /// allowed, has not been handed out on the seeded path. Otherwise it takes queue entries in
        /// turn, rotating each to the back, up to the queue length. The last candidate taken is
        /// only checked for prerequisites, and null is returned if it fails them. The accepted name
        /// is then recorded.
        /// </summary>
        private MapDataScenario CheckAndUpdateSeededScenario(MapDataScenario scenario, MapNode node)
        {
            MapDataScenario chosenScenario = scenario;

            for (var i = 0; i < _scenariosRandomQueue.Count; i++)
            {
                if (chosenScenario != null &&
                    chosenScenario.ValidatePreReqs(this, _deckManager, _relicManager, node, _playerHealth.Value, _playerMaxHealth.Value) &&
                    (allowRepeatScenarios || !_seededVisitedScenarioNames.Contains(chosenScenario.name)))
                {
                    break;
                }

                chosenScenario = _scenariosRandomQueue.Dequeue();
                _scenariosRandomQueue.Enqueue(chosenScenario); //place it back in the list
            }

            if (!chosenScenario.ValidatePreReqs(this, _deckManager, _relicManager, node, _playerHealth.Value, _playerMaxHealth.Value))
            {
                return null;
            }

            _seededVisitedScenarioNames.Add(chosenScenario.name);
            return chosenScenario;
        }

        /// <summary>
        /// Random pick from the full easy or random pool, or from a copy of the elite pool so that
        /// adding the mimic does not change the source list.
        /// </summary>
        public MapDataBattle GetSeededRandomBattleOfType(MapDataType battleType, bool allowMimic = false)
        {
            List<MapDataBattle> list;
            if (battleType == MapDataType.EASY_BATTLE)
            {
                list = _allEasyBattles;
            }
            else if (battleType == MapDataType.RANDOM_BATTLE)
            {
                list = _allRandomBattles;
            }
            else if (battleType == MapDataType.ELITE_BATTLE)
            {
                list = new List<MapDataBattle>(_potentialEliteBattles.ToArray());
                if (allowMimic)
                {
                    list.Add(_mimicBatteData);
                }
            }
            else
            {
                Debug.LogError(nameof(MapController) + "." + nameof(GetSeededRandomBattleOfType) + "() called with invalid MapDataType: " +
                               battleType.ToString());
                list = new List<MapDataBattle>();
            }

            return list[UnityEngine.Random.Range(0, list.Count)];
        }

        /// <summary>
        /// For easy and random types, a pre-rolled battle counts as valid only while it is still in
        /// the remaining pool. Otherwise queue entries are taken in turn and rotated to the back
        /// until one is still remaining. Elite and boss choices pass through unchanged.
        /// </summary>
        private MapDataBattle CheckAndUpdateSeededBattle(MapDataBattle battle, MapDataType battleType)
        {
            var battlesList = _remainingEasyBattles;
            var battleQueue = _easyBattlesRandomQueue;
            if (battleType == MapDataType.EASY_BATTLE)
            {
                battlesList = _remainingEasyBattles;
                battleQueue = _easyBattlesRandomQueue;
            }
            else if (battleType == MapDataType.RANDOM_BATTLE)
            {
                battlesList = _remainingRandomBattles;
                battleQueue = _regularBattlesRandomQueue;
            }
            else if (battleType == MapDataType.ELITE_BATTLE)
            {
                return battle;
            }
            else if (battleType == MapDataType.BOSS)
            {
                return battle;
            }
            else
            {
                Debug.LogError(nameof(MapController) + "." + nameof(GetSeededRandomBattleOfType) + "() called with invalid MapDataType: " +
                               battleType.ToString());
                battlesList = new List<MapDataBattle>();
                battleQueue = new Queue<MapDataBattle>();
            }

            var chosenBattle = battle;

            for (var i = 0; i < battleQueue.Count; i++)
            {
                if (CheckIfBattleValid(chosenBattle, battlesList))
                {
                    break;
                }

                chosenBattle = battleQueue.Dequeue();
                battleQueue.Enqueue(chosenBattle); //place it back in the list
            }

            if (!CheckIfBattleValid(chosenBattle, battlesList))
            {
                Debug.LogError("Something has gone wrong when updating a seeded battle.");
            }

            return chosenBattle;
        }

        /// <summary>
        /// Validity is just membership in the remaining pool, so a battle already consumed on this
        /// map is rejected.
        /// </summary>
        private bool CheckIfBattleValid(MapDataBattle battle, List<MapDataBattle> remainingBattlesList)
        {
            return remainingBattlesList.Contains(battle);
        }

        /// <summary>
        /// Loads a random battle
        /// </summary>
        public void LoadBattleFromScenario(bool elite = false)
        {
            SeededBattleNodeData seededBattleData = new SeededBattleNodeData();
            if (!elite)
            {
                seededBattleData.GenerateData(_deckManager, _relicManager, this);
            }
            else
            {
                seededBattleData.GenerateMinibossData(_deckManager, _relicManager, this, false);
            }

            MapDataBattle dataBattle;
            if (!elite)
            {
                dataBattle = ChooseRandomBattle(seededBattleData).Item1; // Regular battle or easy battle
            }
            else
            {
                dataBattle = ChooseRandomMiniboss(seededBattleData.minibossBattle).Item1; // Miniboss la boss
            }

            StaticGameData.battleVictorySceneOverride = thisScene;
            StaticGameData.seededNodeData = seededBattleData;
            LoadSceneFromMapData(dataBattle);
        }

        /// <summary>
        /// Loads an actual true boss battle like an idiot
        /// </summary>
        public void LoadBossBattleFromScenario()
        {
            SeededBattleNodeData seededBattleData = new SeededBattleNodeData();
            seededBattleData.GenerateBossData(_deckManager, _relicManager, this);

            ScenarioBossFightData bossData = GetComponent<ScenarioBossFightData>();
            if (bossData == null)
            {
                Debug.LogWarning("No ScenarioBossFightData found on MapController when requested by a Scenario.");
                return;
            }

            StaticGameData.battleVictorySceneOverride = thisScene;
            StaticGameData.relicRarityOverride = RelicRarity.RARE;
            StaticGameData.seededNodeData = seededBattleData;
            LoadSceneFromMapData(bossData.availableBossFights[UnityEngine.Random.Range(0, bossData.availableBossFights.Count)]);
        }

        /// <summary>
        /// Loads a specific battle from a scenario
        /// </summary>
        /// <param name="battle"> A specific battle that should be loaded </param>
        public void LoadSpecificBattleFromScenario(MapDataBattle battle)
        {
            SeededBattleNodeData seededBattleData = new SeededBattleNodeData();
            seededBattleData.GenerateData(_deckManager, _relicManager, this);

            StaticGameData.battleVictorySceneOverride = thisScene;
            StaticGameData.seededNodeData = seededBattleData;
            LoadSceneFromMapData(battle);
        }

        /// <summary>
        /// Submits the data that was passed forward from all previous constructions to be setup as
        /// teh appropriate scene from datatype
        /// </summary>
        /// <param name="data"> MapData Input</param>
        private void LoadSceneFromMapData(MapData data)
        {
            StaticGameData.currentNode = _previousNode;
            if (data == null)
            {
                Debug.LogWarning("Data is null before load, something is wrong.");
                var tuple = ChooseRandomBattle(null);
                data = tuple.Item1;
            }

            StaticGameData.dataToLoad = data;
            StaticGameData.activeMapScene = thisScene;
            switch (StaticGameData.dataToLoad)
            {
                case MapDataBattle:
                    // Each load ticks the background counter through GetBackground, in addition to
                    // the tick made when a battle is chosen.
                    data.background = GetBackground();
                    data.pegboardFrame = battlePegboardFrame.GetFromLengthSafeIndex(backgroundIndex);
                    break;
                case MapDataPegMinigame:
                    data.background = GetBackground();
                    data.pegboardFrame = pegMinigamePegboardFrame.GetFromLengthSafeIndex(backgroundIndex);
                    break;
                default:
                    data.background = GetBackground();
                    data.pegboardFrame = scenarioPegboardFrame.GetFromLengthSafeIndex(backgroundIndex);
                    break;
            }

            // On a boss node the boss-reach counter in PlayerPrefs is incremented, and the data is
            // cast to MapDataBattle to record the boss type.
            if (StaticGameData.currentNode.RoomType == RoomType.BOSS)
            {
                StaticGameData.hasReachedBoss = true;
                int numTimesReachedBoss = PlayerPrefs.GetInt(GameInit.BOSS_STREAK_PREF_STRING);
                numTimesReachedBoss++;
                PlayerPrefs.SetInt(GameInit.BOSS_STREAK_PREF_STRING, numTimesReachedBoss);
                
                if (StaticGameData.CurrentRunStats != null)
                {
                    StaticGameData.CurrentRunStats.visitedBosses.Enqueue(
                        ((MapDataBattle) data).bossType);
                }
            }

            string sceneOverride = data.GetSceneOverride();
            // To override the scene type we do this
            if (sceneOverride != null && sceneOverride != "")
            {
                PeglinSceneLoader.Instance.LoadScene(battleSceneName);
                return;
            }
            
            SceneType sceneType = data.GetSceneType();
            switch (sceneType)
            {
                case SceneType.BATTLE:
                    PeglinSceneLoader.Instance.LoadScene(battleSceneName);
                    break;
                case SceneType.SCENARIO:
                    PeglinSceneLoader.Instance.LoadScene(textScenarioName);
                    break;
                case SceneType.TREASURE:
                    PeglinSceneLoader.Instance.LoadScene(treasureScenarioName);
                    break;
                case SceneType.PEG_MINIGAME:
                    PeglinSceneLoader.Instance.LoadScene(pegMinigameScenarioName);
                    break;
                case SceneType.STORE:
                    PeglinSceneLoader.Instance.LoadScene(shopScenarioName);
                    break;
                default:
                    // This can get hit by a custom secret seed
                    Debug.LogWarning("MAPDATA SCENETYPE NOT MAPPED IN MAP CONTROLLER! " + data.GetSceneType().ToString());
                    break;
            }
        }

        /// <summary>
        /// Returns the current background and advances the room counter. For example, with
        /// lengthOfRooms 3, calls one to three raise the count to 3, and the fourth resets it to 0
        /// and moves to the next background. The last background and entries with a length of 0 do
        /// not advance.
        /// </summary>
        private GameObject GetBackground()
        {
            if (backgroundData == null)
            {
                return null;
            }

            int numBackgroundRooms = backgroundData[backgroundIndex].lengthOfRooms;

            // Reset to 0 once we reach the max length for a background and we have more backgrounds to go
            if (numBackgroundRooms > 0 && currentRoomCount >= numBackgroundRooms &&
                backgroundIndex < backgroundData.Length - 1)
            {
                currentRoomCount = 0;
                backgroundIndex++;
            }
            else
            {
                currentRoomCount++;
            }

            return backgroundData[backgroundIndex].Background;
        }

        /// <summary>
        /// Same background as GetBackground without counting a room. It is used when data is only
        /// being prepared and may not be entered.
        /// </summary>
        private GameObject GetBackgroundNoTick()
        {
            if (backgroundData == null)
            {
                return null;
            }

            return backgroundData[backgroundIndex].Background;
        }
        #endregion

        /********************************* Saving ********************************/
        #region Saving


        private void SaveData()
        {
            SaveMapControllerData();
            SavePlayerData();
            SaveRemainingNodesData();
            SaveCurrentRunStats();
            SaveBestiary();

            _deckManager.SaveDeckData();
            _relicManager.SaveRelicData();
            _cruciballManager.SaveCruciballData();
            _secretSeedManager.SaveSecretSeedData();
            
            PersistentPlayerData.Instance.SavePersistentData(true);
            
            SaveManager.SaveRun();
        }

        /// <summary>
        /// Saves the previous node by GameObject name, or the starting-node marker at the root,
        /// plus the override target, counters, gold, seed, random state and queue orders. The
        /// arguments are positional and must follow the save data constructor's order.
        /// </summary>
        private void SaveMapControllerData()
        {
            string previousNodeName;
            if (_previousNode != null)
            {
                previousNodeName = _previousNode.gameObject.name;
            }
            else
            {
                previousNodeName = MapControllerSaveData.STARTING_NODE;
            }

            string secretTunnelOverrideNodeName = null;
            if (StaticGameData.specificNodeOverride != null)
            {
                secretTunnelOverrideNodeName = StaticGameData.specificNodeOverride.name;
            }

            string[] easyBattleNames = GetMapDataQueueSaveData(_easyBattlesRandomQueue);
            string[] regularBattleNames = GetMapDataQueueSaveData(_regularBattlesRandomQueue);
            string[] scenarioNames = GetMapDataQueueSaveData(_scenariosRandomQueue);

            MapControllerSaveData _mapControllerSaveData = new MapControllerSaveData((int)thisScene, previousNodeName, 
                StaticGameData.chosenNextNodeIndex, secretTunnelOverrideNodeName, backgroundIndex, currentRoomCount, 
                ChestScenarioController.bombChestsOpened, _numEasyBattles, AchievementManager.AchievementsOn,
                floorCount, Currency.CurrencyManager.Instance.GoldAmount, StaticGameData.totalFloorCount, 
                StaticGameData.StoreNumberOfOrbsRemoved, easyBattleNames, regularBattleNames, scenarioNames, 
                StaticGameData.currentSeed, StaticGameData.nextMapSeedState);
            _mapControllerSaveData.Save();
        }

        private void SavePlayerData()
        {
            PlayerHealthController.PlayerStatsSaveData saveData =
                new PlayerHealthController.PlayerStatsSaveData(_playerHealth.Value, _playerMaxHealth.Value);
            saveData.Save();
        }

        /// <summary>
        /// Writes each remaining pool and both visited lists under the same suffix constants that
        /// the load methods append to REMAINING_NODES_SAVE_KEY.
        /// </summary>
        private void SaveRemainingNodesData()
        {
            RemainingNodesSaveData easyBattlesSaveData =
                new RemainingNodesSaveData(EASY_BATTLES_SAVE_KEY, GetMapNames(_remainingEasyBattles), MapDataType.EASY_BATTLE);
            RemainingNodesSaveData randomBattlesSaveData =
                new RemainingNodesSaveData(RANDOM_BATTLES_SAVE_KEY, GetMapNames(_remainingRandomBattles), MapDataType.RANDOM_BATTLE);
            RemainingNodesSaveData scenarioSaveData =
                new RemainingNodesSaveData(SCENARIOS_SAVE_KEY, GetMapNames(_remainingRandomScenarios), MapDataType.RANDOM_SCENARIO);
            // Lets us properly remove the scenario once we hit the end of the act for next map
            RemainingNodesSaveData visitedScenariosSaveData =
                new RemainingNodesSaveData(VISITED_SCENARIOS_SAVE_KEY, GetMapNames(_visitedScenarios), MapDataType.RANDOM_SCENARIO);

            RemainingNodesSaveData seededVisitedScenariosSaveData =
                new RemainingNodesSaveData(SEEDED_VISITED_SCENARIOS_SAVE_KEY, _seededVisitedScenarioNames,
                    MapDataType.RANDOM_SCENARIO);

            easyBattlesSaveData.Save();
            randomBattlesSaveData.Save();
            scenarioSaveData.Save();
            visitedScenariosSaveData.Save();
            seededVisitedScenariosSaveData.Save();
        }

        /// <summary>
        /// Rotates the queue a full turn while copying it, so the names are listed front to back
        /// and the queue is left unchanged.
        /// </summary>
        private string[] GetMapDataQueueSaveData<T>(Queue<T> mapDataQueue) where T : MapData
        {
            List<T> queueList = new List<T>();
            for (int i = 0; i < mapDataQueue.Count; i++)
            {
                T data = mapDataQueue.Dequeue();
                mapDataQueue.Enqueue(data);
                queueList.Add(data);
            }
            
            return GetMapNames(queueList).ToArray();
        }

        private void SaveCurrentRunStats()
        {
            if (StaticGameData.CurrentRunStats == null)
            {
                return;
            }
            
            var runStats = new CurrentRunStatsSaveData(StaticGameData.CurrentRunStats);
            runStats.Save();
        }

        /// <summary>
        /// Adds the tallied kills, card drops and loot drops into the enemy data table. Keys
        /// missing from the table only log a warning. All tallies are then cleared, so each event
        /// is counted once even though both SaveData and ProceedAfterBattle call this.
        /// </summary>
        private void SaveBestiary()
        {
            Debug.Log("Updating bestiary with battle results");
            foreach (var pair in _enemiesKilledDuringCombat)
            {
                if (Loading.AssetLoading.Instance.EnemyDataTable.TryGetValue(pair.Key, out var enemyData))
                {
                    enemyData.Killed += pair.Value;
                }
                else
                {
                    Debug.LogWarning($"Did not find enemy for {pair.Key} in Enemy Data Table");
                }
            }

            foreach (var pair in _enemiesWithCardDropDuringCombat)
            {
                if (Loading.AssetLoading.Instance.EnemyDataTable.TryGetValue(pair.Key, out var enemyData))
                {
                    enemyData.CardDrop += pair.Value;
                }
                else
                {
                    Debug.LogWarning($"Did not find enemy for {pair.Key} in Enemy Data Table");
                }
            }

            foreach (var pair in _enemiesWithLootDropDuringCombat)
            {
                if (Loading.AssetLoading.Instance.EnemyDataTable.TryGetValue(pair.Key, out var enemyData))
                {
                    enemyData.LootDrop += pair.Value;
                }
                else
                {
                    Debug.LogWarning($"Did not find enemy for {pair.Key} in Enemy Data Table");
                }
            }

            _enemiesKilledDuringCombat.Clear();
            _enemiesWithCardDropDuringCombat.Clear();
            _enemiesWithLootDropDuringCombat.Clear();

            PersistentPlayerData.Instance.SaveBestiaryData();
        }
        #endregion

        /********************************* Loading ********************************/
        #region Loading
        private void LoadMapControllerData(MapControllerSaveData data)
        {
            if (data.PreviousNodeName == MapControllerSaveData.STARTING_NODE)
            {
                rootNode.SetActiveState(RoomState.NEXT, true, false);
                _firstLoad = true;
            }
            else
            {
                MapNode node = GameObject.Find(data.PreviousNodeName)?.GetComponent<MapNode>();
                if (node == null)
                {
                    Debug.LogError("We've tried to load a node called " + data.PreviousNodeName +
                                   " and failed. Starting from the top...");
                }
                else
                {
                    _previousNode = node;
                    StaticGameData.chosenNextNodeIndex = data.ChosenNextNodeIndex;
                    if (data.SecretTunnelOverrideNodeName != null)
                    {
                        StaticGameData.specificNodeOverride = GetNodeByName(data.SecretTunnelOverrideNodeName);
                    }
                }
            }

            backgroundIndex = data.BackgroundIndex;
            currentRoomCount = data.CurrentRoomCount;
            ChestScenarioController.bombChestsOpened = data.BombChestsOpened;
            _numEasyBattles = data.NumEasyBattles;
            AchievementManager.AchievementsOn = data.AchievementsOn;
            floorCount = data.FloorCount;
            
            Currency.CurrencyManager.Instance.ClearGold();
            Currency.CurrencyManager.Instance.AddGold(data.GoldAmount, true);
            
            StaticGameData.StoreNumberOfOrbsRemoved = data.ShopOrbRemovedCount;
            
            StaticGameData.currentSeed = data.Seed;

            _allEasyBattles = new List<MapDataBattle>(_potentialEasyBattles.ToArray());
            _allRandomBattles = new List<MapDataBattle>(_potentialRandomBattles.ToArray());
            _allRandomScenarios = new List<MapDataScenario>(_potentialRandomScenarios.ToArray());

            _easyBattlesRandomQueue.Clear();
            _regularBattlesRandomQueue.Clear();
            _scenariosRandomQueue.Clear();

            for (int i = 0; i < data.EasyBattleNamesQueue.Length; i++)
            {
                _easyBattlesRandomQueue.Enqueue(
                    _potentialEasyBattles.Find(x => x.name == data.EasyBattleNamesQueue[i])
                );
            }
            for (int i = 0; i < data.RegularBattleNamesQueue.Length; i++)
            {
                _regularBattlesRandomQueue.Enqueue(
                    _potentialRandomBattles.Find(x => x.name == data.RegularBattleNamesQueue[i])
                );
            }
            for (int i = 0; i < data.ScenarioNamesQueue.Length; i++)
            {
                _scenariosRandomQueue.Enqueue(
                    _potentialRandomScenarios.Find(x => x.name == data.ScenarioNamesQueue[i])
                );
            }
        }

        /// <summary>
        /// Sets remaining map data from all remaining nodes save data constuct
        /// Loops through each individual remaining node data (easy battle, random battle, scenario, etc)
        /// </summary>
        /// <param name="saveData"> array of remaining node saves </param>
        private void LoadRemaningScenarios(RemainingNodesSaveData[] saveData)
        {
            // A pool whose entry is missing stays whole, as on a new map.
            _remainingEasyBattles = new List<MapDataBattle>(_potentialEasyBattles);
            _remainingRandomBattles = new List<MapDataBattle>(_potentialRandomBattles);
            _remainingRandomScenarios = new List<MapDataScenario>(_potentialRandomScenarios);
            foreach (var data in saveData)
            {
                if (data != null)
                {
                    PopulateRemainingMapDataFromSave(data.MapNameList, data.MapType);
                }
            }
        }

        /// <summary>
        /// Max health is set before current health. A missing save only logs, and the assets keep
        /// their current values.
        /// </summary>
        private void LoadPlayerData(PlayerHealthController.PlayerStatsSaveData saveData)
        {
            if (saveData != null)
            {
                _playerMaxHealth.Set(saveData.PlayerMaxHealth);
                _playerHealth.Set(saveData.PlayerHealth);

                return;
            }

            Debug.LogWarning("Attempted to load player data and it was missing from our saves");
        }
        #endregion

        /********************************* Continuing Out of Scenes ********************************/
        #region Continuing Out of Scenes
        /// <summary>
        /// Called by whatever advances the exit button after a battle
        /// </summary>
        public void ProceedAfterBattle()
        {
            if (StaticGameData.loadNextScene)
            {
                SaveBestiary();

                if (nextScene == FINAL_WIN_SCENE)
                {
                    _cruciballManager.VictoryAchieved();

                    // if the run was won, invalidate the run so it doesn't keep growing in the current run stats
                    if (StaticGameData.CurrentRunStats != null)
                    {
                        StaticGameData.CurrentRunStats.hasWon = true;
                        StaticGameData.CurrentRunStats.finalHp = Mathf.RoundToInt(_playerHealth.Value);
                        StaticGameData.CurrentRunStats.maxHp = Mathf.RoundToInt(_playerMaxHealth.Value);
                        StaticGameData.CurrentRunStats.endDate = DateTime.Now;
                    }
                    
                    SaveManager.RequestDelete();

                    StaticGameData.dataToLoad = null;

                    CheckForUnlockableRelics();

                    PersistentPlayerData.Instance.SavePersistentData(true, true);
                }

                PeglinSceneLoader.Instance.LoadScene(nextScene);

                Destroy(gameObject);
            }
            else if (StaticGameData.battleVictorySceneOverride != 0)
            {
                PeglinSceneLoader.Instance.LoadScene(StaticGameData.battleVictorySceneOverride);
            }
            else
            {
                Debug.LogError("We reached a spot we weren't planning to on the MapController scene loading logic!");
                _cruciballManager.VictoryAchieved();
                PeglinSceneLoader.Instance.LoadScene(FINAL_WIN_SCENE);

                StaticGameData.dataToLoad = null;

                CheckForUnlockableRelics();

                PersistentPlayerData.Instance.SavePersistentData(true, false);
            }
        }

        /// <summary>
        /// With achievements on, unlocks the crit relic and relics earned by holding the listed
        /// relics or a specific orb at victory. Joke relic unlocks are checked whether or not
        /// achievements are on.
        /// </summary>
        private void CheckForUnlockableRelics()
        {
            if (AchievementManager.AchievementsOn)
            {
                if (!PersistentPlayerData.Instance.UnlockedRelics.Contains(RelicEffect.CRIT_PIT))
                {
                    PersistentPlayerData.Instance.UnlockedRelics.Add(RelicEffect.CRIT_PIT);
                }
                
                foreach (RelicEffect relicEffect in RelicManager.unlockableRelicsOnBeatingTheGame.Keys)
                {
                    if (_relicManager.RelicEffectActive(relicEffect))
                    {
                        PersistentPlayerData.Instance.SetRelicUnlocked(
                            RelicManager.unlockableRelicsOnBeatingTheGame[relicEffect]);
                    }
                }

                if (_relicManager.RelicEffectActive(RelicEffect.SPLASH_EFFECT_ON_TARGETED_ATTACKS))
                {
                    PersistentPlayerData.Instance.SetRelicUnlocked(RelicEffect.TARGETED_ATTACKS_HIT_ALL);
                }

                if (_deckManager.IsOrbInDeck("destroy_peg_orb"))
                {
                    PersistentPlayerData.Instance.SetRelicUnlocked(RelicEffect.ALL_ORBS_DELETE_PEGS);
                }
            }


            foreach (RelicEffect relicEffect in RelicManager.unlockableJokeRelics.Keys)
            {
                if (_relicManager.RelicEffectActive(relicEffect))
                {
                    PersistentPlayerData.Instance.SetRelicUnlocked(
                        RelicManager.unlockableJokeRelics[relicEffect]);
                }
            }
        }
        #endregion

        /********************************* Debugging Functions ********************************/
        #region Debug Functions

        private void OnDisable()
        {
            SceneManager.sceneLoaded -= OnSceneLoaded;
            SaveManager.OnSaveRequested -= SaveData;
            Enemy.OnEnemyKilled -= OnEnemyKilled;
            Enemy.OnEnemyLootDropped -= OnEnemyLootDropped;
            Enemy.OnEnemyCardDropped -= OnEnemyCardDropped;
        }

        /// <summary>
        /// Logs the remaining scenario names separated by semicolons, for debugging the pool after
        /// changes.
        /// </summary>
        private void PrintRemainingScenarios()
        {
            string nameList = "";
            for(int i = 0; i < _remainingRandomScenarios.Count; i++)
            {
                nameList += _remainingRandomScenarios[i].name + ";";
            }
            
            Debug.Log("Remaining scenarios: " + nameList);
        }

        /// <summary>
        /// Counts treasure, shop and miniboss nodes among the non-fixed, non-final nodes. A
        /// miniboss whose child is also a miniboss is rerolled with minibosses disallowed, and it
        /// is counted only if it is still a miniboss. Missing types are then topped up, without
        /// converting nodes that are already miniboss, treasure or shop.
        /// </summary>
        private void PostProcessMap()
        {
            if(minEliteNodes + minShopNodes + minTreasureNodes > _nodes.Length)
            {
                return;
            }

            int treasureNodeCount = 0;
            int eliteNodeCount = 0;
            int shopNodeCount = 0;

            foreach (var node in _nodes)
            {
                if (node.isFixedNode || node.isFinalNode)
                {
                    continue;
                }

                if(node.RoomType == RoomType.TREASURE)
                {
                    treasureNodeCount++;
                    continue;
                }

                if (node.RoomType == RoomType.STORE)
                {
                    shopNodeCount++;
                    continue;
                }

                if (node.RoomType == RoomType.MINI_BOSS)
                {
                    //loop through children nodes and see if they're also miniboss
                    //if so, replace this node
                    for (int i = 0; i < node.ChildNodes.Length; i++)
                    {
                        if (node.ChildNodes[i].RoomType == RoomType.MINI_BOSS)
                        {
                            node.canBeMiniboss = false;
                            node.GenerateRoomType();
                            node.GenerateIcon();
                            break;
                        }
                    }

                    if (node.RoomType == RoomType.MINI_BOSS)
                    {
                        eliteNodeCount++;
                    }
                }
            }

            var ignoreTypes = new List<RoomType>
            {
                RoomType.MINI_BOSS, RoomType.TREASURE, RoomType.STORE
            };

            GenerateMinNodeTypes(RoomType.MINI_BOSS, eliteNodeCount, minEliteNodes, ignoreTypes);
            GenerateMinNodeTypes(RoomType.TREASURE, treasureNodeCount, minTreasureNodes, ignoreTypes);
            GenerateMinNodeTypes(RoomType.STORE, shopNodeCount, minShopNodes, ignoreTypes);
        }

        /// <summary>
        /// Each round tries up to 15 random nodes and converts the first one without preset map
        /// data that is not fixed, final or of an ignored type, and, for minibosses, allowed to be
        /// one. The count rises each round even if no node is found, so the loop runs minNodes -
        /// generatedNodes rounds. For example, a minimum of 2 with 0 present runs two rounds.
        /// </summary>
        private void GenerateMinNodeTypes(RoomType type, int generatedNodes, int minNodes, List<RoomType> ignoreTypes)
        {
            while(generatedNodes < minNodes)
            {
                var node = _nodes[UnityEngine.Random.Range(0, _nodes.Length)];

                for (int i = 0; i < 15; i++)
                {
                    //we shouldn't need to check fixed vs final here, but just in case
                    if (node.potentialMapData.Length > 0 || node.isFixedNode || node.isFinalNode || ignoreTypes.Contains(node.RoomType))
                    {
                        node = _nodes[UnityEngine.Random.Range(0, _nodes.Length)];
                        continue;
                    }
                    
                    if (type == RoomType.MINI_BOSS && !node.canBeMiniboss)
                    {
                        node = _nodes[UnityEngine.Random.Range(0, _nodes.Length)];
                        continue;
                    }

                    //Found a node with no data, break
                    node.RoomType = type;
                    node.GenerateIcon();
                    break;
                }

                generatedNodes++;
            }
        }

        /// <summary>
        /// Linear search by GameObject name. Returns null if no node matches, which callers store
        /// directly as the override target.
        /// </summary>
        public MapNode GetNodeByName(string nodeName)
        {
            foreach (var node in _nodes)
            {
                if (node.gameObject.name == nodeName)
                {
                    return node;
                }
            }

            return null;
        }
        #endregion

        /********************************* Seeding Functions ********************************/
        #region Seeding Functions
        /// <summary>
        /// Returns an array of float from 0 to 1 equal to the number of rolls param.
        /// Used for seeding map contents.
        /// </summary>
        /// <param name="numberOfRolls"></param>
        /// <returns></returns>
        public static float[] GetMultipleSeededRolls(int numberOfRolls)
        {
            List<float> rolls = new List<float>();

            for(int i = 0; i < numberOfRolls; i++)
            {
                rolls.Add(UnityEngine.Random.value);
            }

            return rolls.ToArray();
        }

        /// <summary>
        /// Loops through nodes and seeds based on node type.
        /// We need to make sure this happens before whatever other seed behavior.
        /// </summary>
        private void SeedMapContents()
        {
            foreach (var node in _nodes)
            {

                switch (node.RoomType)
                {
                    case RoomType.TREASURE:
                        SeededTreasureNodeData seededTreasureData = new SeededTreasureNodeData();
                        seededTreasureData.GenerateData(_deckManager, _relicManager, this);

                        node.seededNodeData = seededTreasureData;
                        break;
                    case RoomType.STORE:
                        SeededShopNodeData seededShopData = new SeededShopNodeData();
                        seededShopData.GenerateData(_deckManager, _relicManager, this);

                        node.seededNodeData = seededShopData;
                        break;
                    case RoomType.BATTLE:
                        SeededBattleNodeData seededBattleData = new SeededBattleNodeData();
                        seededBattleData.GenerateData(_deckManager, _relicManager, this);

                        node.seededNodeData = seededBattleData;
                        break;
                    case RoomType.MINI_BOSS:
                        SeededBattleNodeData seededminiBossData = new SeededBattleNodeData();
                        seededminiBossData.GenerateMinibossData(_deckManager, _relicManager, this, false);

                        node.seededNodeData = seededminiBossData;
                        break;
                    case RoomType.BOSS:
                        SeededBattleNodeData seededBossData = new SeededBattleNodeData();
                        seededBossData.GenerateBossData(_deckManager, _relicManager, this);

                        node.seededNodeData = seededBossData;
                        break;
                    case RoomType.SCENARIO:
                        SeededTextScenarioNodeData seededTextScenerioData = new SeededTextScenarioNodeData();
                        seededTextScenerioData.GenerateData(_deckManager, _relicManager, this);

                        node.seededNodeData = seededTextScenerioData;
                        break;
                    case RoomType.UNKNOWN:
                        SeededUnknownNodeData seededRandomScenarioNode = new SeededUnknownNodeData();
                        seededRandomScenarioNode.GenerateData(_deckManager, _relicManager, this);

                        node.seededNodeData = seededRandomScenarioNode;
                        break;
                    case RoomType.PEG_MINIGAME:
                        SeededPegMinigameNodeData seededPegMinigameNodeData = new SeededPegMinigameNodeData();
                        seededPegMinigameNodeData.GenerateData(_deckManager, _relicManager, this);
                        
                        node.seededNodeData = seededPegMinigameNodeData;
                        break;
                    // NONE is only logged and the node gets no seeded data, so
                    // GenerateRandomMapData later falls back to a fresh random roll for it.
                    case RoomType.NONE:
                        //we shouldn't be running into this due to the postprocess node loop prior to this phase
                        Debug.LogError("Trying to seed a node that hasn't chosen it's type yet. Should never get here.");
                        break;
                    default:
                        break;
                }
            }
        }
        #endregion
    }
}
