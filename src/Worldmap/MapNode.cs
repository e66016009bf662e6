/*
 * Represents one world-map node: its room type, its progress state and the map data chosen for it,
 * plus the icon and lines that show it. SetActiveState sets this node's state and, when recursive,
 * pushes derived states down through the child nodes, then redraws lines and, unless hidden,
 * settles the room type and icon. Icon and line colours follow MapController.instance.Act, except
 * while the map preview is open. ActivateNode hands a NEXT node to the parent MapController, and
 * SaveNode and LoadNode keep the node in the run save under its game object name.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using Map;
using DG.Tweening;
using ToolBox.Serialization;
using NaughtyAttributes;



namespace Worldmap
{
    public class MapNode : MonoBehaviour
    {
        /// <summary>
        /// Parent controller found in Awake; used for map data lookups, scenario prerequisite
        /// checks and resolving the node, while act lookups go through MapController.instance
        /// instead.
        /// </summary>
        private MapController _mapController;
        /// <summary>
        /// Current progress state; for non-boss nodes its integer value also indexes _stateColours.
        /// </summary>
        private RoomState _roomStatus = RoomState.UPCOMING;
        private SpriteRenderer _rend;

        [Tooltip("Just used to prevent the first few rows from spawning minibosses.")]
        [SerializeField] private bool _canBeMiniboss = true;
        public bool canBeMiniboss
        {
            get
            {
                return _canBeMiniboss;
            }
            set 
            { 
                _canBeMiniboss = value;
            }
        } 

        /// <summary>
        /// Set in the inspector, rolled by GenerateRoomType or restored by LoadNode; its integer
        /// value minus one selects the entry of _icons.
        /// </summary>
        public RoomType RoomType;

        /// <summary>
        /// Order matters: index 0 gets the left line, index 1 the middle line when there are three
        /// children, and the last entry the right line.
        /// </summary>
        [Tooltip("Left, Right or Left, Middle, Right")]
        [SerializeField] MapNode[] _childNodes;

        /// <summary>
        /// When non-empty, Awake marks the node SPECIFIED and GenerateMapData picks from it; for
        /// boss nodes the entries are read as battle data.
        /// </summary>
        [Tooltip("If empty, will be randomly selected")]
        [SerializeField] MapData[] _potentialMapData;

        [Tooltip("Needs to correspond to the number of States in RoomState")]
        [SerializeField] Color[] _stateColours;

        /* Icons */
        [SerializeField] GameObject[] _icons;

        /// <summary>
        /// Sprite of the icon last activated by GenerateIcon; null before the first call.
        /// </summary>
        private Sprite _activeIcon;
        public Sprite activeIcon
        {
            get
            {
                // Boss nodes show their chosen boss's icon, so this reads _selectedBossIndex,
                // which GenerateIcon chooses or LoadNode restores.
                if (RoomType == RoomType.BOSS && potentialMapData.Length > 0)
                {
                    Data.MapDataBattle mapDataBattle = potentialMapData[_selectedBossIndex] as Data.MapDataBattle;
                    if (mapDataBattle != null && mapDataBattle.mapIconOverride != null)
                    {
                        return mapDataBattle.mapIconOverride;
                    }
                }
                return _activeIcon;
            }
        }

        [SerializeField] private SpriteRenderer _iconBackgroundRenderer;
        [Header("Forest")]
        [SerializeField] private Sprite _forestIconBackgroundPlain;
        [SerializeField] private Sprite _forestIconBackgroundMiniboss;
        [SerializeField] private Sprite _forestIconBackgroundBoss;
        [SerializeField] private Color _forestNodeIconColor;
        [SerializeField] private Color _forestNodeMinibossIconColor;
        [SerializeField] private Color _forestNodeBossIconColor = Color.white;
        [SerializeField] private Color _forestLineColor;

        [Header("Castle")]
        [SerializeField] private Sprite _castleIconBackgroundPlain;
        [SerializeField] private Sprite _castleIconBackgroundMiniboss;
        [SerializeField] private Sprite _castleIconBackgroundBoss;
        [SerializeField] private Color _castleNodeIconColor;
        [SerializeField] private Color _castleNodeMinibossIconColor;
        [SerializeField] private Color _castleNodeBossIconColor = Color.white;
        [SerializeField] private Color _castleLineColor;

        [Header("Mines")]
        [SerializeField] private Sprite _minesIconBackgroundPlain;
        [SerializeField] private Sprite _minesIconBackgroundMiniboss;
        [SerializeField] private Sprite _minesIconBackgroundBoss;
        [SerializeField] private Color _minesNodeIconColor;
        [SerializeField] private Color _minesNodeMinibossIconColor;
        [SerializeField] private Color _minesNodeBossIconColor = Color.white;
        [SerializeField] private Color _minesLineColor;


        /* Prefab/Map Generation fields */
        public bool isFinalNode = false; //false is default
        public bool isFixedNode = false;
        public MapNode secretTunnelConnection = null;

        private MapData _mapData;
        private MapDataType _mapDataType;
        /// <summary>
        /// Not serialized, so both must be assigned before LoadNode, which passes them to the
        /// restored seeded data.
        /// </summary>
        [System.NonSerialized] public Relics.RelicManager relicManager;
        [System.NonSerialized] public DeckManager deckManager;
        /// <summary>
        /// SaveNode skips nodes where this is null, and LoadNode replaces it with a new object of
        /// the type matching the saved data.
        /// </summary>
        public SeededMapNodeData seededNodeData;

        [Header("Prefab/Generic Fields")]
        public float lineOffset = 0.9f;

        [SerializeField] Color _unavailableColor = Color.grey;
        /// <summary>
        /// Alpha given to line end colours in DrawLinesToChildren; nothing here changes it from 1.
        /// </summary>
        float _endColorAlpha = 1f;

        [Space(10)]
        [SerializeField] private LineRenderer _leftRenderer;
        [SerializeField] private LineRenderer _middleRenderer;
        [SerializeField] private LineRenderer _rightRenderer;

        private bool _displayIconFrame = true;

        /// <summary>
        /// -1 means no boss chosen yet; GenerateIcon picks one the first time a boss icon is built,
        /// and it is saved so a reload keeps the same boss.
        /// </summary>
        private int _selectedBossIndex = -1;
        public MapNode[] ChildNodes
        {
            get { return _childNodes; }
        }

        /// <summary>
        /// Last child whatever the count; with a single child it is the same node as the left
        /// child.
        /// </summary>
        public MapNode RightChild
        {
            get { return _childNodes[_childNodes.Length-1]; }
        }

        public MapData MapData
        {
            get { return _mapData; }
            set { _mapData = value; }
        }

        public MapDataType MapDataType
        {
            get { return _mapDataType; }
            set { _mapDataType = value; }
        }

        public MapData[] potentialMapData
        {
            get { return _potentialMapData; }
        }

        /// <summary>
        /// Inspector button that logs this node's seeded data.
        /// </summary>
        [Button]
        private void PrintSeededData()
        {
            if (seededNodeData != null)
            {
                seededNodeData.PrintSeededData();
            }
            else
            {
                Debug.Log("No save data.");
            }
        }

        #region Initialization

        void Awake()
        {
            // The sprite renderer found here is the node frame that SetActiveState shows, hides
            // and tints.
            _rend = GetComponent<SpriteRenderer>();
            _mapController = GetComponentInParent<MapController>();

            DebugHideSprite debugHideSprite = GetComponent<DebugHideSprite>();
            // An enabled DebugHideSprite keeps the frame hidden in every later SetActiveState.
            if (debugHideSprite != null && debugHideSprite.enabled) _displayIconFrame = false;

            // A hand-set candidate list marks the node SPECIFIED from the start, before any map
            // data is generated.
            if (potentialMapData != null && potentialMapData.Length > 0)
            {
                _mapDataType = MapDataType.SPECIFIED;
            }
        }

        #endregion

        #region State Functionality

        private bool _isPreviewingMap = false;
        private void OnEnable()
        {
            // Subscribing here and unsubscribing in OnDisable stops disabled or destroyed nodes
            // from receiving preview toggles and scene loads.
            Map.MinimapView.MapPreviewOpenClose.onMapPreviewToggled += ToggleIsPreviewingMap;
            SceneManager.sceneLoaded += OnSceneLoaded;
        }

        private void OnDisable()
        {
            Map.MinimapView.MapPreviewOpenClose.onMapPreviewToggled -= ToggleIsPreviewingMap;
            SceneManager.sceneLoaded -= OnSceneLoaded;
        }

        /// <summary>
        /// A newly loaded scene does not start in preview mode, so a node left previewing is
        /// switched back and redrawn.
        /// </summary>
        private void OnSceneLoaded(Scene scene, LoadSceneMode mode)
        {
            if (_isPreviewingMap == true)
            {
                ToggleIsPreviewingMap(false);
            }
        }

        private void ToggleIsPreviewingMap(bool isOpen)
        {
            // Redraws only on an actual change, since both icon and line colours read
            // _isPreviewingMap.
            if (_isPreviewingMap != isOpen)
            {
                _isPreviewingMap = isOpen;
                GenerateIcon();
                DrawLinesToChildren();
            }
        }

        /// <summary>
        /// activeData becomes this node's state; with recursive, children get a derived state and
        /// pass it on. Example: NEXT sets children to UPCOMING, which sets grandchildren to
        /// FUTURE_CHILDREN, and FUTURE_CHILDREN repeats down to the leaves. TRAVERSED sets children
        /// to UNAVAILABLE, which has no case, so the recursion stops there. setIcon is forwarded
        /// down the chain.
        /// </summary>
        public void SetActiveState(RoomState activeData, bool recursive=true, bool setIcon=true)
        {
            _roomStatus = activeData;

		    // Boss nodes keep their frame settings; only the HIDDEN case below changes their
		    // renderer.
		    if (RoomType != RoomType.BOSS)
            {
                _rend.enabled = _displayIconFrame;
    		    _rend.color = _stateColours[(int)_roomStatus];
            }

            switch (_roomStatus)
            {
                // Hidden nodes show neither frame nor icon, and their room type is not rolled.
                case RoomState.HIDDEN:
                    setIcon = false;
                    _rend.enabled = false;
                    break;

                case RoomState.TRAVERSED:
                    if (recursive)
                    {
                        //hide previous
                        foreach (MapNode node in ChildNodes)
                        {
                            node.SetActiveState(RoomState.UNAVAILABLE, recursive, setIcon);
                        }
                    }
                    break;

                case RoomState.UPCOMING:
                case RoomState.FUTURE_CHILDREN:
                    if (recursive)
                    {
                        foreach (MapNode node in ChildNodes)
                        {
                            node.SetActiveState(RoomState.FUTURE_CHILDREN, recursive, setIcon);
                        }
                    }
                    break;

                case RoomState.NEXT:
                    if (recursive)
                    {
                        foreach (MapNode node in ChildNodes)
                        {
                            node.SetActiveState(RoomState.UPCOMING, recursive, setIcon);
                        }
                    }
                    break;
            }

            // Lines are redrawn after the state changes because their colours depend on whether
            // this node is NEXT or PREVIOUS.
            DrawLinesToChildren();

            if (setIcon)
            {
                // An UNKNOWN node gets its type from GenerateRoomType before the icon is built.
                if (RoomType == RoomType.UNKNOWN) GenerateRoomType();
                GenerateIcon();
            }
        }

        #endregion

        #region Visual Functionality

        /// <summary>
        /// Shows only the entry of _icons that matches RoomType, tints it for the act and sets the
        /// frame background. Example: a RoomType whose value is 3 activates _icons[2] and hides
        /// every other entry.
        /// </summary>
        public void GenerateIcon()
        {
            Color color = GetNodeColorByAct(RoomType);

            int iconSelectedIndex = (int)this.RoomType - 1; // -1 for UNKNOWN == 0 index which doesn't exist
            for (int i = 0; i < _icons.Length; i++)
            {
                if (i == iconSelectedIndex)
                {
                    _icons[i].SetActive(true);
                    _activeIcon = _icons[iconSelectedIndex].GetComponent<SpriteRenderer>().sprite;
                }
                else
                {
                    _icons[i].SetActive(false);
                }
            }

            _iconBackgroundRenderer.sprite = GetNodeBackgroundByAct(RoomType);
            // In act 3 the background is drawn only inside a sprite mask; other acts ignore masks.
            _iconBackgroundRenderer.maskInteraction = MapController.instance.Act == 3 ? //mines
                SpriteMaskInteraction.VisibleInsideMask : SpriteMaskInteraction.None;


            _icons[iconSelectedIndex].GetComponent<SpriteRenderer>().color = color;

            // The boss is chosen once at random from potentialMapData, and its battle data's icon
            // replaces the default boss sprite; GenerateMapData later uses the same index.
            if (this.RoomType == RoomType.BOSS)
            {
                if (_selectedBossIndex == -1)
                {
                    _selectedBossIndex = UnityEngine.Random.Range(0, potentialMapData.Length);
                }

                Data.MapDataBattle mapDataBattle = potentialMapData[_selectedBossIndex] as Data.MapDataBattle;
                _icons[iconSelectedIndex].GetComponent<SpriteRenderer>().sprite = mapDataBattle.mapIconOverride;
            }
        }

        /// <summary>
        /// While previewing, icons are white except minibosses, which get the same dark red
        /// GetColorForNodeType uses (0.6235 is 159/255). Otherwise acts 1, 2 and 3 choose the
        /// forest, castle or mines colours, each with separate miniboss and boss colours; any other
        /// act gives white.
        /// </summary>
        private Color GetNodeColorByAct(RoomType roomType)
        {
            if (_isPreviewingMap == true)
            {
                if (roomType == RoomType.MINI_BOSS)
                {
                    return new Color(0.6235f, 0.1294f, 0.1215f);
                }

                return Color.white;
            }

            switch (MapController.instance.Act)
            {
                case 1:

                    switch (roomType)
                    {
                        case RoomType.MINI_BOSS:
                            return _forestNodeMinibossIconColor;
                        case RoomType.BOSS:
                            return _forestNodeBossIconColor;
                        default:
                            return _forestNodeIconColor;
                    }

                case 2:

                    switch (roomType)
                    {
                        case RoomType.MINI_BOSS:
                            return _castleNodeMinibossIconColor;
                        case RoomType.BOSS:
                            return _castleNodeBossIconColor;
                        default:
                            return _castleNodeIconColor;
                    }
                case 3:

                    switch (roomType)
                    {
                        case RoomType.MINI_BOSS:
                            return _minesNodeMinibossIconColor;
                        case RoomType.BOSS:
                            return _minesNodeBossIconColor;
                        default:
                            return _minesNodeIconColor;
                    }

                default:
                    return Color.white;
            }
        }


        /// <summary>
        /// Same act and room type choice as GetNodeColorByAct, for the frame sprite; previewing or
        /// an act outside 1 to 3 returns null and clears the background.
        /// </summary>
        private Sprite GetNodeBackgroundByAct(RoomType roomType)
        {
            if (_isPreviewingMap == true)
            {
                return null;
            }

            switch (MapController.instance.Act)
            {
                case 1:

                    switch (roomType)
                    {
                        case RoomType.MINI_BOSS:
                            return _forestIconBackgroundMiniboss;
                        case RoomType.BOSS:
                            return _forestIconBackgroundBoss;
                        default:
                            return _forestIconBackgroundPlain;
                    }

                case 2:

                    switch (roomType)
                    {
                        case RoomType.MINI_BOSS:
                            return _castleIconBackgroundMiniboss;
                        case RoomType.BOSS:
                            return _castleIconBackgroundBoss;
                        default:
                            return _castleIconBackgroundPlain;
                    }

                case 3:

                    switch (roomType)
                    {
                        case RoomType.MINI_BOSS:
                            return _minesIconBackgroundMiniboss;
                        case RoomType.BOSS:
                            return _minesIconBackgroundBoss;
                        default:
                            return _minesIconBackgroundPlain;
                    }

                default:
                    return null;
            }
        }

        /// <summary>
        /// One Random.value roll is checked against rising thresholds: below 0.34 UNKNOWN, below
        /// 0.435 SCENARIO, below 0.55 MINI_BOSS, up to 0.895 BATTLE, up to 0.925 TREASURE, up to
        /// 0.975 STORE, and above that PEG_MINIGAME.
        /// </summary>
        public void GenerateRoomType()
        {
            float rand = UnityEngine.Random.value;
            if (rand < 0.34f)
            {
                RoomType = RoomType.UNKNOWN;
            }
            else if (rand < 0.435f)
            {
                RoomType = RoomType.SCENARIO;
            }
            else if (rand < 0.55f && _canBeMiniboss)
            {
                // Reached only when _canBeMiniboss is true; otherwise a roll such as 0.5 falls
                // through to BATTLE.
                RoomType = RoomType.MINI_BOSS;
            }
            else if (rand <= 0.895f)
            {
                RoomType = RoomType.BATTLE;
            }
            else if (rand <= 0.925f)
            {
                RoomType = RoomType.TREASURE;
            }
            else if (rand <= 0.975f && _canBeMiniboss)
            {
                // Like the miniboss band, this needs _canBeMiniboss; otherwise a roll such as 0.95
                // falls through to PEG_MINIGAME.
                RoomType = RoomType.STORE;
            }
            else
            {
                RoomType = RoomType.PEG_MINIGAME;
            }
        }

        #endregion

        #region Line Renderer

        /// <summary>
        /// Up to three lines: left to child 0, middle to child 1 only with three or more children,
        /// right to the last child with two or more. Each starts lineOffset below this node, 0.05
        /// toward negative z, and ends lineOffset above the child. Lines take the act's plain
        /// colour unless this node is NEXT or PREVIOUS and not previewing, when they fade from this
        /// node's type colour to the child's. Nothing here turns a line off; HideLines does that.
        /// </summary>
        void DrawLinesToChildren()
        {
            // A node without children draws nothing.
            if (_childNodes == null || _childNodes.Length == 0) return;

            Vector3 startPos = this.transform.position + Vector3.back * 0.05f + Vector3.down * lineOffset;
            Vector3 endPos = _childNodes[0].transform.position + Vector3.up * lineOffset;
            Color color = GetColorForNodeType(_childNodes[0].RoomType);
            color.a = _endColorAlpha;

            _leftRenderer.gameObject.SetActive(true);
            _leftRenderer.SetPosition(0, startPos);
            _leftRenderer.SetPosition(1, endPos);

            _leftRenderer.startColor = GetUnavailableLineColorByAct();
            _leftRenderer.endColor = GetUnavailableLineColorByAct();

            if (_roomStatus == RoomState.NEXT || _roomStatus == RoomState.PREVIOUS)
            {
                // The left line gets type colours only with two or more children; a lone child
                // keeps the plain act colour.
                if (_childNodes.Length > 1 && !_isPreviewingMap)
                {
                    _leftRenderer.startColor = GetColorForNodeType(RoomType);
                    _leftRenderer.endColor = color;
                }
            }

            // With three children, child 1 gets the middle line; the right line always goes to
            // the last child.
            int i = _childNodes.Length - 1;

            if (ChildNodes.Length > 2)
            {
                endPos = _childNodes[1].transform.position + Vector3.up * lineOffset;
                _middleRenderer.gameObject.SetActive(true);

                _middleRenderer.SetPosition(0, startPos);
                _middleRenderer.SetPosition(1, endPos);

                _middleRenderer.startColor = GetUnavailableLineColorByAct();
                _middleRenderer.endColor = GetUnavailableLineColorByAct();
                if (_roomStatus == RoomState.NEXT || _roomStatus == RoomState.PREVIOUS)
                {
                    if (!_isPreviewingMap)
                    {
                        _middleRenderer.startColor = GetColorForNodeType(RoomType);

                        Color middleColor = GetColorForNodeType(_childNodes[1].RoomType);
                        middleColor.a = _endColorAlpha;
                        _middleRenderer.endColor = middleColor;
                    }
                }
            }

            if (ChildNodes.Length > 1)
            {
                endPos = _childNodes[i].transform.position + Vector3.up * lineOffset;
                _rightRenderer.gameObject.SetActive(true);

                _rightRenderer.SetPosition(0, startPos);
                _rightRenderer.SetPosition(1, endPos);

                _rightRenderer.startColor = GetUnavailableLineColorByAct();
                _rightRenderer.endColor = GetUnavailableLineColorByAct();
                if (_roomStatus == RoomState.NEXT || _roomStatus == RoomState.PREVIOUS)
                {
                    if (!_isPreviewingMap)
                    {
                        _rightRenderer.startColor = GetColorForNodeType(RoomType);

                        color = GetColorForNodeType(_childNodes[i].RoomType);
                        color.a = _endColorAlpha;
                        _rightRenderer.endColor = color;
                    }
                }
            }
        }

        /// <summary>
        /// Fades the end colour of the line leading to child index toward that child's type colour
        /// over animTime with DOTween. Index 1 uses the right line when there are exactly two
        /// children, as DrawLinesToChildren does; indices other than 0, 1 and 2 do nothing.
        /// </summary>
        public void AnimateNextLine(int index, float animTime)
        {
            Color color = GetColorForNodeType(_childNodes[index].RoomType);

            switch (index)
            {
                case 0:
                    DOTween.To(()=> _leftRenderer.endColor, x => _leftRenderer.endColor = x, color, animTime);
                    break;
                case 1:
                    if(_childNodes.Length == 2)
                    {
                        DOTween.To(()=> _rightRenderer.endColor, x=> _rightRenderer.endColor = x, color, animTime);
                    }
                    else
                    {
                        DOTween.To(() => _middleRenderer.endColor, x => _middleRenderer.endColor = x, color, animTime);
                    }
                    break;
                case 2:
                    DOTween.To(() => _rightRenderer.endColor, x => _rightRenderer.endColor = x, color, animTime);
                    break;

                default:
                    break;
            }
        }

        /// <summary>
        /// Deactivates all three lines; DrawLinesToChildren reactivates the ones it uses.
        /// </summary>
        void HideLines()
        {
            _leftRenderer.gameObject.SetActive(false);
            _middleRenderer.gameObject.SetActive(false);
            _rightRenderer.gameObject.SetActive(false);
        }

        #endregion

        #region MapData

        /// <summary>
        /// The act's line colour for acts 1 to 3; _unavailableColor while previewing or for any
        /// other act.
        /// </summary>
        private Color GetUnavailableLineColorByAct()
        {
            if (_isPreviewingMap == true)
            {
                return _unavailableColor;
            }

            switch (MapController.instance.Act)
            {
                case 1:

                    return _forestLineColor;

                case 2:

                    return _castleLineColor;

                case 3:

                    return _minesLineColor;

                default:

                    return _unavailableColor;
            }
        }

        /// <summary>
        /// Map data is chosen only once; later calls keep what is set, including data restored by
        /// LoadNode. Boss nodes take the entry at _selectedBossIndex, so GenerateIcon must have
        /// chosen it first. Other nodes with candidates pick one at random, and an empty or missing
        /// list leaves the choice to MapController.GenerateRandomMapData.
        /// </summary>
        public void GenerateMapData()
        {
            if (_mapData != null) return;

            if (potentialMapData != null && potentialMapData.Length > 0)
            {
                if (this.RoomType == RoomType.BOSS)
                {
                    _mapData = potentialMapData[_selectedBossIndex];
                }
                else
                {
                    _mapData = potentialMapData[UnityEngine.Random.Range(0, potentialMapData.Length)];
                    Data.Scenarios.MapDataScenario scenario = _mapData as Data.Scenarios.MapDataScenario;
                    if (scenario != null)
                    {
                        // Scenario picks are passed to the controller so it can check their
                        // prerequisites for this node.
                        _mapController.CheckDebugScenerioPreReqs(this, scenario);
                    }
                }
                _mapDataType = MapDataType.SPECIFIED;
            }
            else
            {
                _mapController.GenerateRandomMapData(this);
            }
        }

        /// <summary>
        /// Clears loadNextScene first so it ends up true only for a boss; battles, minibosses and
        /// UNKNOWN nodes with a battle data type set the victory scene override to this map scene.
        /// Only a NEXT node is then handed to ResolveNode; any other state just logs.
        /// </summary>
        public void ActivateNode()
        {
            StaticGameData.loadNextScene = false;

            if (this.RoomType == RoomType.BOSS)
            {
                StaticGameData.loadNextScene = true;
            }
            else if(RoomType == RoomType.BATTLE || RoomType == RoomType.MINI_BOSS || 
                (RoomType == RoomType.UNKNOWN && IsMapDataBattleType(MapDataType)))
            {
                StaticGameData.battleVictorySceneOverride = _mapController.thisScene;
            }

            if (_roomStatus == RoomState.NEXT)
            {
                _mapController.ResolveNode(this);
            }
            else
            {
                Debug.Log("Room Not Available: " + _roomStatus);
            }
        }

        #endregion

        #region Save Data
        
        /// <summary>
        /// Fixed colour per room type for line gradients; SCENARIO, STORE and PEG_MINIGAME fall to
        /// white like UNKNOWN, and miniboss and boss share one dark red.
        /// </summary>
        public static Color GetColorForNodeType(RoomType roomType)
        {
            switch (roomType)
            {
                case RoomType.UNKNOWN:
                    return Color.white;
                case RoomType.TREASURE:
                    return Color.yellow;
                case RoomType.BATTLE:
                    return Color.red;
                case RoomType.MINI_BOSS:
                    return new Color(159f/255f, 33f/255f,31f/255f);
                case RoomType.BOSS:
                    return new Color(159f/255f, 33f/255f,31f/255f);
                default:
                    return Color.white;
            }
        }

        /// <summary>
        /// Stores type, state, map data name, data type, boss index and seeded data under this game
        /// object's name; a node without seeded data is not saved, and missing map data is stored
        /// as a null name.
        /// </summary>
        public void SaveNode()
        {
            if (seededNodeData == null) return;

            SeededMapNodeSaveData seededNodeSaveData = seededNodeData.GetSaveData();

            MapNodeSaveData _saveData = new MapNodeSaveData(this.gameObject.name, 
                this.RoomType, 
                _roomStatus, 
                _mapData?.name,
                _mapDataType,
                _selectedBossIndex,
                seededNodeSaveData);
            _saveData.Save();
        }

        /// <summary>
        /// Restores what SaveNode wrote, using the same game object name as the key, so node names
        /// must be unique in the scene.
        /// </summary>
        public void LoadNode()
        {
            if (DataSerializer.HasKey(this.gameObject.name, DataSerializer.SaveType.RUN))
            {
                
                MapNodeSaveData _saveData = (MapNodeSaveData)DataSerializer.Load<SaveObjectData>(this.gameObject.name, DataSerializer.SaveType.RUN);

                if(_saveData == null)
                {
                    Debug.LogError("Null mapdata");
                }

                this.RoomType = _saveData.RoomType;
                _roomStatus = _saveData.RoomStatus;
                _mapDataType = _saveData.MapDataType;
                InitializeSeededDataBySaveDataType(_saveData.seededNodeSaveData);

                //seeded data
                
                
                if (potentialMapData.Length > 0)
                {
                    // The saved name is matched against the candidate list; if names repeat, the
                    // last match wins, and with no match _mapData keeps its current value.
                    for (int i = 0; i < potentialMapData.Length; i++)
                    {
                        if (potentialMapData[i].name == _saveData.MapDataName)
                        {
                            _mapData = potentialMapData[i];
                            
                        }
                    }
                }
                else if (_saveData.MapDataName != null && _mapDataType != MapDataType.SPECIFIED)
                {
                    // Without a candidate list, the controller looks the data up by saved name and
                    // data type.
                    _mapData = _mapController.GetMapDataByName(_saveData.MapDataName, _mapDataType);
                }

                // Restoring the boss index keeps activeIcon, GenerateIcon and GenerateMapData on
                // the same boss after a reload.
                _selectedBossIndex = _saveData.SelectedBossIndex;

                // Non-recursive because every node restores its own saved state; a recursive call
                // would overwrite its children's restored states.
                SetActiveState(_roomStatus, false, true);

            }
        }

        /// <summary>
        /// True for the three battle data types; ActivateNode uses it for UNKNOWN nodes.
        /// </summary>
        public static bool IsMapDataBattleType(MapDataType type)
        {
            return type == MapDataType.EASY_BATTLE || 
                    type == MapDataType.RANDOM_BATTLE || 
                    type == MapDataType.ELITE_BATTLE;
        }

        /// <summary>
        /// Creates the runtime seeded object matching the subtype of the saved data, then fills it
        /// from the save using the deck manager, relic manager and controller.
        /// </summary>
        void InitializeSeededDataBySaveDataType(SeededMapNodeSaveData seededNodeSaveData)
        {
            if (seededNodeSaveData is SeededTreasureNodeSaveData)
            {
                seededNodeData = new SeededTreasureNodeData();
            } else if(seededNodeSaveData is SeededShopNodeSaveData)
            {
                seededNodeData = new SeededShopNodeData();
            }
            else if(seededNodeSaveData is SeededBattleNodeSaveData)
            {
                seededNodeData = new SeededBattleNodeData();
            }
            else if(seededNodeSaveData is SeededTextScenarioNodeSaveData)
            {
                seededNodeData = new SeededTextScenarioNodeData();
            }
            else if(seededNodeSaveData is SeededUnknownNodeSaveData)
            {
                seededNodeData = new SeededUnknownNodeData();
            }
            else if(seededNodeSaveData is SeededPegMinigameNodeSaveData)
            {
                seededNodeData = new SeededPegMinigameNodeData();
            }
            else
            {
                Debug.LogError("Deeded data type does not exist.");
            }

            seededNodeData.LoadSaveData(seededNodeSaveData, deckManager, relicManager, _mapController);
        }

        #endregion
    }
}
