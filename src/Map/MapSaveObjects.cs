/*
 * Holds the run-scoped save records of the map layer. Each is a SaveObjectData subclass whose Name
 * property gives the key it is stored under. MapControllerSaveData captures the controller's
 * progress counters, battle and scenario name queues, seed and generator state in one constructor
 * call and exposes them only through getters, so each save builds a new snapshot rather than
 * editing an old one. RemainingNodesSaveData stores one named list of map names together with its
 * MapDataType, and CurrentRunStatsSaveData wraps a RunStats snapshot. Every constructor passes
 * true and DataSerializer.SaveType.RUN to the base class.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using ToolBox.Serialization;
using Relics;

namespace Map
{
    /// <summary>
    /// A class to handle the save data object of the map controller.
    /// </summary>
    public class MapControllerSaveData : SaveObjectData
    {
        #region Static Values

        /// <summary>
        /// Name returns this constant, so every MapControllerSaveData instance reports the same
        /// Name whatever its contents.
        /// </summary>
        public static readonly string MAP_CONTROLLER_SAVE_KEY = "MapController";
        public static readonly string STARTING_NODE = "START";
        

        #endregion

        #region Fields

        /// <summary>
        /// Each field is private and marked SerializeField so Unity-style serialization can reach
        /// it while callers get read-only properties; the constructor assigns every field once and
        /// nothing else in the class changes them.
        /// </summary>
        [SerializeField]
        private int _scene;

        [SerializeField]
        private string _previousNodeName;

        [SerializeField]
        private int _chosenNextNodeIndex;

        [SerializeField]
        private string _secretTunnelOverrideNodeName;

        [SerializeField]
        private int _backgroundIndex;

        [SerializeField]
        private int _currentRoomCount;

        [SerializeField]
        private int _bombChestsOpened;

        [SerializeField]
        private int _numEasyBattles;

        [SerializeField]
        private bool _achievementsOn;

        [SerializeField]
        private int _floorCount;

        [SerializeField]
        private int _goldAmount;

        [SerializeField]
        private int _totalFloorCount;

        [SerializeField]
        private int _shopOrbRemovedCount;

        /// <summary>
        /// Queues of battle and scenario names kept as plain string arrays; the constructor stores
        /// whatever array it is given, including null, without checking it.
        /// </summary>
        [SerializeField]
        private string[] _easyBattleNamesQueue;

        [SerializeField]
        private string[] _regularBattleNamesQueue;

        [SerializeField]
        private string[] _scenarioNamesQueue;

        [SerializeField]
        private string _seed;

        /// <summary>
        /// A full UnityEngine.Random.State rather than a single number, so assigning it back to
        /// UnityEngine.Random.state resumes the exact sequence it was taken from.
        /// </summary>
        [SerializeField]
        private UnityEngine.Random.State _nextMapSeedState;

        #endregion

        #region Properties
        public override string Name { get => MAP_CONTROLLER_SAVE_KEY; }

        public int Scene => _scene;

        public string PreviousNodeName => _previousNodeName;

        public int ChosenNextNodeIndex => _chosenNextNodeIndex;

        public string SecretTunnelOverrideNodeName => _secretTunnelOverrideNodeName;

        public int BackgroundIndex => _backgroundIndex;

        public int CurrentRoomCount => _currentRoomCount;

        public int BombChestsOpened => _bombChestsOpened;

        public int NumEasyBattles => _numEasyBattles;

        public bool AchievementsOn => _achievementsOn;

        public int FloorCount => _floorCount;

        public int GoldAmount => _goldAmount;

        public int TotalFloorCount => _totalFloorCount;

        public int ShopOrbRemovedCount => _shopOrbRemovedCount;

        public string[] EasyBattleNamesQueue => _easyBattleNamesQueue;

        public string[] RegularBattleNamesQueue => _regularBattleNamesQueue;

        public string[] ScenarioNamesQueue => _scenarioNamesQueue;

        public string Seed => _seed;

        public UnityEngine.Random.State NextMapSeedState => _nextMapSeedState;

        #endregion

        /// <summary>
        /// All values are positional, and several neighbouring parameters share a type (runs of
        /// ints and of string arrays), so swapping two arguments still compiles and stores the
        /// values under the wrong fields.
        /// </summary>
        public MapControllerSaveData(int scene, string previousNodeName, int chosenNextNodeIndex, string secretTunnelOverrideNodeName, int backgroundIndex, int currentRoomCount, int bombChestsOpened, int numEasyBattles, bool achievementsOn, int floorCount, int goldAmount, int totalFloorCount, int shopOrbRemovedCount, string[] easyBattleNamesQueue, string[] regularBattleNamesQueue, string[] scenarioNamesQueue, string seed, UnityEngine.Random.State nextMapSeedState) : base(true, DataSerializer.SaveType.RUN)
        {
            _scene = scene;
            _previousNodeName = previousNodeName;
            _chosenNextNodeIndex = chosenNextNodeIndex;
            _secretTunnelOverrideNodeName = secretTunnelOverrideNodeName;
            _backgroundIndex = backgroundIndex;
            _currentRoomCount = currentRoomCount;
            _bombChestsOpened = bombChestsOpened;
            _numEasyBattles = numEasyBattles;
            _achievementsOn = achievementsOn;
            _floorCount = floorCount;
            _goldAmount = goldAmount;
            _totalFloorCount = totalFloorCount;
            _shopOrbRemovedCount = shopOrbRemovedCount;
            _easyBattleNamesQueue = easyBattleNamesQueue;
            _regularBattleNamesQueue = regularBattleNamesQueue;
            _scenarioNamesQueue = scenarioNamesQueue;
            _seed = seed;
            _nextMapSeedState = nextMapSeedState;
        }
    }

    /// <summary>
    /// A class to handle the save data object of the a remaining nodes List.
    /// </summary>
    public class RemainingNodesSaveData : SaveObjectData
    {
        #region Static Values

        /// <summary>
        /// Only a prefix: Name appends _nodeListName, so a list named Forest is stored under
        /// RemainingNodes_Forest.
        /// </summary>
        public static readonly string REMAINING_NODES_SAVE_KEY = "RemainingNodes_";


        #endregion
        #region Fields

        [SerializeField]
        private string _nodeListName;

        [SerializeField]
        private List<string> _mapNameList;

        /// <summary>
        /// Kept next to the name list so the record says which MapDataType its names belong to.
        /// </summary>
        [SerializeField]
        private MapDataType _mapType;

        #endregion
        #region Properties

        /// <summary>
        /// Two instances with the same node list name report the same Name; a null _nodeListName
        /// yields the bare prefix, because C# string concatenation treats null as empty.
        /// </summary>
        public override string Name { get => REMAINING_NODES_SAVE_KEY + _nodeListName; }
        public string NodeListName => _nodeListName;

        public List<string> MapNameList => _mapNameList;

        public MapDataType MapType => _mapType;

        #endregion

        public RemainingNodesSaveData(string nodeListName, List<string> mapNameList, MapDataType mapType) : base(true, DataSerializer.SaveType.RUN)
        {
            this._nodeListName = nodeListName;
            this._mapNameList = mapNameList;
            this._mapType = mapType;
        }
    }

    /// <summary>
    /// A class to handle the save data of the total runs current stats. This is stuff like achievements, monster buff data, and stuff.
    /// </summary>
    public class CurrentRunStatsSaveData : SaveObjectData
    {
        #region Static Values

        public static readonly string KEY = "CurrentRunStats";

        #endregion
        #region Fields
        [SerializeField]
        private Stats.RunStats.RunStatsSaveData _runStatsSaveData;
        #endregion
        #region Properties
        public override string Name { get => KEY; }
        /// <summary>
        /// Unlike the other records, this snapshot has a public setter, so a caller can replace it
        /// after construction and before it is written.
        /// </summary>
        public Stats.RunStats.RunStatsSaveData runStatsSaveData
        {
            get 
            { 
                return _runStatsSaveData; 
            }
            set 
            { 
                _runStatsSaveData = value; 
            }
        }
        #endregion
        /// <summary>
        /// Converts runStats into its RunStatsSaveData form at construction time, going through the
        /// property setter above.
        /// </summary>
        public CurrentRunStatsSaveData(Stats.RunStats runStats) : base(true, DataSerializer.SaveType.RUN)
        {
            runStatsSaveData = new Stats.RunStats.RunStatsSaveData(runStats);
        }
    }
}
