/*
 * Runs a single battle as a state machine that Update advances once per frame through the static
 * _battleState: spawning enemies, waiting for the shot, counting peg hits, throwing bombs,
 * attacking, the enemy turn, end-of-turn cleanup and reloading. Awake builds the board, spawners
 * and enemy manager from map data or from the debug fields, and Start then sets up gold, bombs,
 * the shuffled deck and relic effects. Handlers subscribed in OnEnable and removed in OnDisable
 * collect each shot's results into _damageAmounts, _damageMultipliers, _damageBonus and the static
 * crit count. DoAttack hands that data to AttackManager and clears the per-shot parts. Static
 * events broadcast battle milestones to other components.
 */
using System.Collections;
using System.Collections.Generic;
using Battle;
using Battle.Attacks;
using Battle.Attacks.AttackBehaviours;
using Battle.Attacks.AttackModifications;
using Battle.Attacks.DamageModifiers;
using Battle.Enemies;
using Battle.Pachinko;
using Battle.Pachinko.BallBehaviours;
using Battle.EnemyBehaviours;
using Battle.Pachinko.Obstacles;
using Battle.PegBehaviour;
using Battle.StatusEffects;
using Peglin.Achievements;
using DG.Tweening;
using Map;
using Cruciball;
using Data;
using Loading.Pegboards;
using PeglinUI;
using PeglinUI.PostBattle;
using Relics;
using UI;
using UI.OrbDisplay;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;
using Random = UnityEngine.Random;

/// <summary>
/// Awake reads both of these components with GetComponent, so requiring them guarantees that those
/// lookups find something.
/// </summary>
[RequireComponent(typeof(AttackManager))]
[RequireComponent(typeof(EnemyManager))]
public class BattleController : MonoBehaviour
{
    /// <summary>
    /// A Vector2 stored in a Vector3, so z is 0. The whole offset places tossed bombs and the
    /// attack origin, while only its y raises the player position given to EnemyManager.
    /// </summary>
    [SerializeField] private Vector3 _playerTransformOffset = new Vector2(1f, 0.5f);
    
    /// <summary>
    /// Length in seconds of the scale-up tween in DrawBall and ArmNavigationBall. The ball is armed
    /// in the tween's completion callback, so this also delays when it can be fired.
    /// </summary>
    public static float BALL_DRAW_ANIM_TIME = 0.4f;
    /// <summary>
    /// Debug-only list of the instantiated debug pegboards, with _pegboardCount as the index of the
    /// visible one, which the N key cycles in Update.
    /// </summary>
    private List<GameObject> _pegboardInstances = new List<GameObject>();
    private int _pegboardCount = 0;
    
    [Header("Scene Elements")]
    [SerializeField] private CruciballManager _cruciballManager;
    [SerializeField] private DeckManager _deckManager;
    [SerializeField] private RelicManager _relicManager;
    [SerializeField] private GameObject _navigationOrb;
    [SerializeField] private Transform _playerTransform;
    [SerializeField] private PostBattleController _postBattleController;
    [SerializeField] private Transform _lastSlotSpawnLocation;
    [SerializeField] private StatusEffectData _statusEffectData;

    /// <summary>
    /// Counts entries in _damageAmounts, which also holds the extra basic pegs that relics grant,
    /// so it can exceed the number of pegs physically touched.
    /// </summary>
    public int NumPegsHit => _damageAmounts.Count;

    /// Bomb Stuff
    [SerializeField] private GameObject _tossableBombPrefab;
    [SerializeField] private GameObject _tossableRiggedBombPrefab;
    /// <summary>
    /// Bomb damage bases. GetBombDamage uses the cruciball pair in place of the base pair when
    /// DecreasedBombDamage is true.
    /// </summary>
    private float _baseBombDamage = 50f;
    private float _cruciballBombDamage = 40f;
    private float _baseRiggedBombDamage = 150f;
    private float _cruciballRiggedBombDamage = 100f;
    /// <summary>
    /// Screen shake per detonation is the enemy count times _baseBombDamage times this factor; the
    /// bomb damage actually dealt does not enter it.
    /// </summary>
    public float BombScreenshakeMod = 0.8f;
    [SerializeField] private AudioClip _discardOrbClip;

    [SerializeField] private EnemyInfoManager _enemyInfoManager;

    /// <summary>
    /// The state SPAWNING moves to once every spawner has finished. Other states set it before
    /// returning to SHOULD_SPAWN, so a spawn in the middle of a turn resumes where the turn left
    /// off.
    /// </summary>
    private BattleState _postSpawnBattleState = BattleState.AWAITING_SHOT;
    [SerializeField] private PredictionManager _predictionManager;
    /// End of Bomb Stuff

    // Delayed Death Peg Stuff
    private List<Peg> _delayedDeathPegs = new List<Peg>();

    // Pegboard Stuff
    private List<Peg> _allPegs = new List<Peg>();
    /// <summary>
    /// One multiplier per counted peg hit in the current shot. AttackManager receives a copy as an
    /// array, and DoAttack and navigation failure clear it.
    /// </summary>
    private List<float> _damageAmounts = new List<float>();
    /// <summary>
    /// Factors multiplied together by damageMultiplier. They survive DoAttack and are cleared only
    /// in DoEndOfTurnBattleCleanup.
    /// </summary>
    private List<float> _damageMultipliers = new List<float>();
    /// <summary>
    /// Enemies already handled by HandleEnemyDestruction. Entries are only added, never removed, so
    /// a repeat event for the same enemy is ignored for the rest of the battle.
    /// </summary>
    private List<Enemy> _destroyedEnemies = new List<Enemy>();
    private List<AssetReference> _referencesToUnload = new List<AssetReference>();
    /// <summary>
    /// One spawner per wave group, built in Awake. The spawn states wait on all of them, and
    /// victory needs every one of them to be out of spawns.
    /// </summary>
    private List<Spawner> _spawners = new List<Spawner>();

    // Unity Objects
    private AudioSource _audioSource;
    private EnemyManager _enemyManager;
    private AttackManager _attackManager;
    private TargetingManager _targetingManager;
    private DamageCountDisplay _damageCountDisplay;
    private PeglinBattleAnimationController _peglinAnimationController;
    private ScreenShaker _screenShaker;
    private PlayerHealthController _playerHealthController;

    private PlayerStatusEffectController _playerStatusEffectController;

    /// <summary>
    /// Bombs hit this shot and still to be thrown; OnBombDeath decrements them as each tossed bomb
    /// lands. The ThrownThisBattle counters only increase and are exposed read-only.
    /// </summary>
    private int _bombsToThrowRegular = 0;
    private int _bombsToThrowRigged = 0;
    private int _bombsThrownThisBattleRegular = 0;
    private int _bombsThrownThisBattleRigged = 0;

    // Misc Stuff
    private bool _forceEarlySpawn = false;
    /// <summary>
    /// Balls still in play for the current shot. ShotFired and ArmNavigationBallForShot set it to
    /// 1, each extra ball adds 1 and each destroyed ball subtracts 1; shot completion waits for
    /// zero or less.
    /// </summary>
    private int _remainingPachinkoBalls = 0;
    /// <summary>
    /// Copied from the peg layout in Awake; drawn orbs are instantiated here and the navigation orb
    /// starts here unless overridden.
    /// </summary>
    [HideInInspector] public Vector2 pachinkoBallSpawnLocation = Vector2.zero;

    /// <summary>
    /// Aim handed to the next drawn ball so the player's aim carries over between shots and
    /// discards.
    /// </summary>
    private Vector2 _previousAimVector = Vector2.zero;
    /// <summary>
    /// Aim before the aim-limiter rotation, which DrawBall and ArmNavigationBall pass back to the
    /// ball together with _currentAimLimiterRotation.
    /// </summary>
    private Vector2 _previousNonRotatedAimVector = new Vector2(0.5f, -0.5f);
    /// <summary>
    /// Randomly +1 or -1 in Awake, fixing which way the aim limiter turns for the whole battle.
    /// </summary>
    private float _aimLimiterRotationDirection = 1f;
    /// <summary>
    /// Aim-limiter angle in degrees, kept in the band from -45 to 45 by IncreaseAimLimiterRotation.
    /// </summary>
    private float _currentAimLimiterRotation;

    /// <summary>
    /// Aim of the last fired shot, given to a drawn orb's MultiballOnPrevFiredPath component as its
    /// multiball direction.
    /// </summary>
    private Vector2 _lastShotAimVector = Vector2.zero;
    /// <summary>
    /// Number of enemy turns to play without a player shot after a reload (1, or 2 when the
    /// cruciball grants an extra reload turn). The ATTACKING state decrements it.
    /// </summary>
    private int _skipPlayerTurnCount = 0;
    /// <summary>
    /// Marks a spawn triggered in the middle of a turn. In the code shown it is set and cleared but
    /// does not change which state follows.
    /// </summary>
    private bool _spawnAndAwaitShot = false;
    /// <summary>
    /// Set when a reset peg (or a crit acting as one) is hit. At end of turn it triggers a check
    /// that a reset peg still exists on the board.
    /// </summary>
    private bool _hitResetPegThisTurn = false;
    /// <summary>
    /// True while the ThrowAllBombs coroutine and its bombs are in progress, so THROW_BOMBS starts
    /// the coroutine only once.
    /// </summary>
    private bool _throwingBombs = false;
    /// <summary>
    /// Limits RemoveDamageReductionSlime to one run per shot; ShotFired sets it back to false.
    /// </summary>
    private bool _hasRemovedDamageReductionSlimeThisTurn;

    /// <summary>
    /// Number of reloads this battle, raised in RELOAD_EFFECTS. FREE_RELOAD is only attempted while
    /// it is still 0, and DealCheeseDamage scales with it.
    /// </summary>
    private int _reloadCount = 0;

    /// <summary>
    /// Modifiers gathered from orbs' NextAttackModifier components on attack or discard. DrawBall
    /// applies them to the next drawn orb and keeps those not flagged as one-time.
    /// </summary>
    private List<AttackModifier> _nextAttackModifiers = new List<AttackModifier>();

    /// <summary>
    /// Set when an enemy with a WinWhenDestroyed component dies. Every victory check treats it like
    /// all enemies being dead.
    /// </summary>
    private bool _victoryTriggeringEnemyKilled = false;

    /// <summary>
    /// Starts at float.MinValue and is overwritten in Awake from the layout. ArmNavigationBall
    /// treats any coordinate at or below -20 as having no override.
    /// </summary>
    private Vector2 _navOverride = new Vector2(float.MinValue, float.MinValue);

    /// <summary>
    /// Discards used since the last attack, reload or completed shot, compared against
    /// MaxDiscardedShots.
    /// </summary>
    public int NumShotsDiscarded = 0;

    // Pachinko Ball Stuff
    private float _pachinkoShotTimer = 0f;
    /// <summary>
    /// INFLIGHT_DAMAGE procs already granted for the current shot, compared with the elapsed flight
    /// time in whole 1.75-second steps.
    /// </summary>
    private int _inflightRelicProcCount = 0;
    private GameObject _activePachinkoBall;

    /// Persist Orb
    public static int currentBallPersistLevel = 0;
    /// <summary>
    /// True when the drawn orb is a bonus repeat of a persistent orb. RemoveOrbFromDeck skips
    /// removal for such repeats.
    /// </summary>
    private bool currentBallIsPersistBonusOrb = false;

    // Critical Pegs
    private static int _criticalHitCount = 0;
    /// <summary>
    /// Created in Awake with this controller. It owns peg and bomb state such as gold, crit and
    /// refresh pegs, and slime.
    /// </summary>
    private PegManager _pegManager;
    public Battle.PegBehaviour.PegLayoutAlternator pegLayoutAlternator;
    private PegLayoutLoader _pegLayoutLoader;
    /// <summary>
    /// While true, Update returns before the state machine and dead-enemy cleanup, freezing the
    /// battle. It is set for the mimic battle and cleared by TriggerVictoryWithNoRewards.
    /// </summary>
    [HideInInspector] public static bool preBattlePause = false;

    private GameObject _pegBoard;
    private GameObject _pegLayoutParent;
    public GameObject mimicTimeline;

    public PredictionManager PredictionManager { get => _predictionManager; protected set => _predictionManager = value; }

    public AttackManager attackManager => _attackManager;
    public static int criticalHitCount => _criticalHitCount;
    public static bool criticalActive => _criticalHitCount > 0;
    public PegLayout pegLayout => _pegLayout;
    public PlayerHealthController PlayerHealthController { get => _playerHealthController; protected set => _playerHealthController = value; }
    public int bombsThrownThisBattleRegular => _bombsThrownThisBattleRegular;
    public int bombsThrownThisBattleRigged => _bombsThrownThisBattleRigged;
    /// <summary>
    /// Flat damage bonus summed from peg buffs during a shot and passed with _damageAmounts;
    /// DoAttack resets it to 0.
    /// </summary>
    private int _damageBonus;

    [SerializeField] private PegLayout _pegLayout;
    /// <summary>
    /// Static so other code can read and set the state, for example AwaitingShotCompletion. Because
    /// it outlives the scene, Awake and OnEnable reset it to SHOULD_SPAWN.
    /// </summary>
    public static BattleState CurrentBattleState { get => _battleState; set => _battleState = value; }
    private static BattleState _battleState = BattleState.SHOULD_SPAWN;

    [Header("Unity Events")]
    public UnityEvent OnDeckShuffled;

    public GameObject activePachinkoBall => _activePachinkoBall;
    public PegManager pegManager => _pegManager;
    public List<float> damageAmounts => _damageAmounts;
    /// <summary>
    /// Product of every queued multiplier; an empty list gives 1. For example, entries 2 and 1.5
    /// give 3.
    /// </summary>
    public float damageMultiplier
    {
        get
        {
            float multiplier = 1f;

            if (_damageMultipliers != null && _damageMultipliers.Count > 0)
            {
                foreach (float mult in _damageMultipliers)
                {
                    multiplier *= mult;
                }
            }

            return multiplier;
        }
    }

    /// <summary>
    /// Starts at 1, NO_DISCARD subtracts 1 and ADDITIONAL_DISCARD adds 1. With only NO_DISCARD the
    /// limit is 0 and discards are refused; with both it stays 1.
    /// </summary>
    public int MaxDiscardedShots
    {
        get
        {
            int maxDiscard = 1;
            if (_relicManager != null)
            {
                if (_relicManager.RelicEffectActive(RelicEffect.NO_DISCARD))
                {
                    maxDiscard--;
                }
                if (_relicManager.RelicEffectActive(RelicEffect.ADDITIONAL_DISCARD))
                {
                    maxDiscard++;
                }
            }

            return maxDiscard;
        }
    }

    /// <summary>
    /// _hasSeededData is true when the current node's seeded data is battle data; Awake then takes
    /// the rainbow slime roll from it in place of Random.value.
    /// </summary>
    private bool _hasSeededData = false;
    private SeededBattleNodeData _seededBattleData;

    #region Debug
    [Header("Debug")]
    [SerializeField] private GameObject[] _debugPegBoards;
    [SerializeField] private GameObject _debugBackground;

    [SerializeField, Tooltip("Can be set manually for quickly testing specific spawns, but data isn't used when coming from the map.")]
    private WaveGroup[] _waveGroups;
    [SerializeField] private List<StarterSpawn> _starterSpawns;
    #endregion

    /// <summary>
    /// Runs before OnEnable and Start and prepares everything they rely on: pegboard, layout, enemy
    /// assets, spawners, enemy and targeting managers, and the list of pegs given to PegManager.
    /// </summary>
    private void Awake()
    {
        // These statics outlive the scene, so they are reset here for the new battle.
        BattleActive = true;
        preBattlePause = false;

        // The 'as' cast yields null when the node data is absent or of another type, which leaves
        // _hasSeededData false.
        _seededBattleData = StaticGameData.seededNodeData as SeededBattleNodeData;
        _postBattleController.seededBattleData = _seededBattleData;
        _hasSeededData = _seededBattleData != null;

        _battleState = BattleState.SHOULD_SPAWN;
        _aimLimiterRotationDirection = Random.value < 0.5f ? -1f : 1f;

        _audioSource = GetComponent<AudioSource>();
        _screenShaker = Camera.main.GetComponent<ScreenShaker>();
        _enemyManager = GetComponent<EnemyManager>();
        _pegManager = new PegManager(_relicManager, _cruciballManager, this);

        // Stays -1 when no map data is loaded; it is passed unchanged to EnemyManager.Initialize.
        int numSlots = -1;
        // Passed to EnemyManager.Initialize; boss-rarity battles and the mimic battle set it to
        // false.
        bool allowHeal = true;

        // Data pulled from map, assigned to appropriate variables
        if (StaticGameData.dataToLoad != null && StaticGameData.dataToLoad.GetSceneType() == SceneType.BATTLE)
        {
            MapDataBattle battleData = (MapDataBattle)StaticGameData.dataToLoad;
            _pegLayout = battleData.pegLayout;
            _waveGroups = battleData.waveGroups;
            _starterSpawns = battleData.starterSpawns;

            // Specific Pegboard Frame for current battle data
            _pegBoard = Instantiate(battleData.pegboardFrame);

            if (battleData.grantedRelicRarity == RelicRarity.BOSS)
            {
                allowHeal = false;
            }

            if (battleData.background != null)
            {
                Instantiate(battleData.background);
            }

            numSlots = battleData.NumberOfSlots;

            // If the data has battle doodads, instantiate them
            if (battleData.battleDoodads != null && battleData.battleDoodads.Length > 0)
            {
                foreach (GameObject doodad in battleData.battleDoodads)
                {
                    Instantiate(doodad, _pegBoard.transform);
                }
            }

            // Picks the mimic setup by comparing the asset name: the battle is paused, healing is
            // disallowed and the cutscene timeline dresses the scene as a chest.
            if (battleData.name == "MimicMinibossMapData")
            {
                preBattlePause = true;
                allowHeal = false;
                mimicTimeline.SetActive(true);
                mimicTimeline.GetComponent<MimicCutsceneController>().MakeBattleLookLikeChest();
            }
        }
        else // Debug Data without a saved map / seed
        {
            Debug.Log("No Static Data to load, loading defaults or debug info.");
            // The empty object is replaced by each debug board as it is instantiated, so _pegBoard
            // ends as the last one; only index 0 stays active. With an empty array the empty
            // object remains.
            _pegBoard = new GameObject();

            // Spawn in all the different prefabs in the array doing testing.
            for (int i = 0; i < _debugPegBoards.Length; i++)
            {
                _pegBoard = Instantiate(_debugPegBoards[i]);
                _pegboardInstances.Add(_pegBoard);
                if (i > 0)
                {
                    _pegBoard.SetActive(false);
                }
            }

            if (_debugBackground != null)
            {
                Instantiate(_debugBackground);
            }
        }

        // Must follow the assignment of _starterSpawns and _waveGroups above and precede spawner
        // creation below, so every enemy prefab is cached before anything tries to spawn.
        LoadEnemyAssets();

        // _pegLayout is the map data's layout, or the serialized one in debug mode.
        pachinkoBallSpawnLocation = _pegLayout.BallStartingPosition;
        _navOverride = new Vector2(_pegLayout.navXOverride, _pegLayout.navYOverride);

        // Replaces any serialized reference with the instance found in the scene.
        _enemyInfoManager = FindObjectOfType<EnemyInfoManager>();
        _enemyInfoManager.Initialize(_waveGroups);
        // Each wave group gets a spawner. Every group with a spawn point moves
        // _lastSlotSpawnLocation, so the last such group decides where it ends up before
        // EnemyManager.Initialize reads it.
        foreach (WaveGroup wave in _waveGroups)
        {
            _spawners.Add(SpawnerFactory.CreateSpawner(wave, _enemyManager, _statusEffectData, _relicManager, _enemyInfoManager));
            if (wave.spawnPoint != null)
            {
                _lastSlotSpawnLocation.position = wave.spawnPoint.GetComponent<Spawner>().SpawnPointPosition.position;
            }
        }

        _attackManager = GetComponent<AttackManager>();
        // These static counters carry over from earlier battles, so they are zeroed here.
        AttackManager.NumPegsHitThisBattle = 0;
        AttackManager.PreviousAttackDamage = 0;

        _targetingManager = GetComponent<TargetingManager>();
        Vector3 playerTransform = _playerTransform.position;
        _targetingManager.Initialize(_enemyManager, _relicManager, playerTransform);

        _damageCountDisplay = GetComponent<DamageCountDisplay>();
        _pegLayoutLoader = gameObject.AddComponent<PegLayoutLoader>();

        // A seeded battle replays its stored roll, so the rainbow slime outcome repeats for the
        // same seed.
        float rainbowSlimeRoll = (_hasSeededData) ? _seededBattleData.rainbowSlimeRoll : Random.value;

        _enemyManager.Initialize(playerTransform + Vector3.up * _playerTransformOffset.y, _lastSlotSpawnLocation.position, numSlots, _starterSpawns, _statusEffectData, _relicManager, rainbowSlimeRoll, allowHeal);
        // The layout is instantiated under this transform. Only RegularPeg and LongPeg instances
        // go into _allPegs; bombs, including inactive ones because of the true argument, are
        // passed to PegManager separately.
        _pegLayoutParent = _pegLayoutLoader.TryLoadPegLayout(_pegLayout.PegLayoutData, transform);
        RegularPeg[] regPegs = _pegLayoutParent.GetComponentsInChildren<RegularPeg>();
        LongPeg[] longPegs = _pegLayoutParent.GetComponentsInChildren<LongPeg>();

        _allPegs.AddRange(regPegs);
        _allPegs.AddRange(longPegs);

        _peglinAnimationController = FindObjectOfType<PeglinBattleAnimationController>();
        pegLayoutAlternator = FindObjectOfType<PegLayoutAlternator>();
        _pegManager.InitializePegs(_allPegs, _pegLayoutParent.GetComponentsInChildren<Bomb>(true));
    }

    /// <summary>
    /// Go through all the data for the enemies that exist in the initial data and assign them appropriately.
    /// </summary>
    private void LoadEnemyAssets()
    {
        // Every asset is loaded synchronously with WaitForCompletion, which blocks until the
        // prefab is available, and cached in the shared EnemyPrefabs dictionary under its runtime
        // key string.
        foreach (StarterSpawn starterSpawn in _starterSpawns)
        {
            string key = starterSpawn.spawnData.enemyAssetReference.RuntimeKey.ToString();
            // A key already in the dictionary is skipped, so each prefab is loaded once and reused
            // by later battles that share it.
            if (!Loading.AssetLoading.Instance.EnemyPrefabs.ContainsKey(key))
            {
                AsyncOperationHandle<GameObject> load = starterSpawn.spawnData.enemyAssetReference.LoadAssetAsync<GameObject>();
                GameObject obj = load.WaitForCompletion();
                Loading.AssetLoading.Instance.EnemyPrefabs.Add(key, obj);
            }
        }

        foreach (WaveGroup group in _waveGroups)
        {
            foreach (WaveData wave in group.waveData)
            {
                string key = wave.spawnData.enemyAssetReference.RuntimeKey.ToString();
                if (!Loading.AssetLoading.Instance.EnemyPrefabs.ContainsKey(key))
                {
                    AsyncOperationHandle<GameObject> load = wave.spawnData.enemyAssetReference.LoadAssetAsync<GameObject>();
                    GameObject obj = load.WaitForCompletion();
                    Loading.AssetLoading.Instance.EnemyPrefabs.Add(key, obj);
                }

                // Randomized variants of a wave entry are cached as well, so a variant picked at
                // spawn time is already loaded.
                if (wave.spawnData.randomizedAssets != null)
                {
                    foreach (AssetReferenceGameObject reference in wave.spawnData.randomizedAssets)
                    {
                        key = reference.RuntimeKey.ToString();
                        if (!Loading.AssetLoading.Instance.EnemyPrefabs.ContainsKey(key))
                        {
                            AsyncOperationHandle<GameObject> load = reference.LoadAssetAsync<GameObject>();
                            GameObject obj = load.WaitForCompletion();
                            Loading.AssetLoading.Instance.EnemyPrefabs.Add(key, obj);
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Runs as a coroutine. Yielding to the end of the frame first lets the Awake, OnEnable and
    /// Start of other scene objects finish before the player controllers and prediction manager are
    /// read.
    /// </summary>
    private IEnumerator Start()
    {
        yield return PeglinUtils.WaitObjectAllocator.waitForEndOfFrame;

        _predictionManager.Initialize(_pegLayoutParent, _pegBoard, _relicManager, false);
        
        _playerHealthController = _playerTransform.GetComponentInChildren<PlayerHealthController>();
        // Paired with the unsubscribe in OnDisable, which checks for null in case Start never
        // reached this line.
        _playerHealthController.OnPlayerSelfDamageHealthLost += HandlePlayerSelfDamageHealthLost;

        _playerStatusEffectController = _playerTransform.GetComponentInChildren<PlayerStatusEffectController>();

        _playerStatusEffectController.Init(this, _relicManager, _statusEffectData, _pegManager);


        yield return PeglinUtils.WaitObjectAllocator.waitForEndOfFrame;

        // The initial flag skips the refresh events and peg reset. The call still creates refresh
        // pegs and shuffles crit pegs so the starting outlines match.
        ResetField(true);

        /// Cruciball gears (and potential story) may alter this,
        /// as well as other relics
        int initialPegboardGold = 50;
        // The default of 50 applies when no map data is loaded, for example in debug battles.
        if (StaticGameData.dataToLoad != null)
        {
            MapDataBattle data = StaticGameData.dataToLoad as MapDataBattle;
            if (data != null)
            {
                initialPegboardGold = _cruciballManager.GetAvailableBattleGold(data.grantedRelicRarity)
                    + _cruciballManager.GetModifiedExternalGoldAdd(data.availableGoldModifier);
            }
        }

        // Worked example: base gold 50 with ADDITIONAL_BATTLE_GOLD gives goldToAdd 5.
        // DOUBLE_COINS_AND_PRICES then makes it 10 and the base 100, so coinsToSet is 110.
        int goldToAdd = 0;

        if (_relicManager.AttemptUseRelic(RelicEffect.ADDITIONAL_BATTLE_GOLD))
        {
            goldToAdd += 5;
        }

        if (_relicManager.AttemptUseRelic(RelicEffect.DOUBLE_COINS_AND_PRICES))
        {
            goldToAdd *= 2;
            initialPegboardGold *= 2;
        }

        int coinsToSet = initialPegboardGold + goldToAdd;

        bool coinScenarioChange = false;

        // A layout with custom coin components takes the whole total itself, and any such
        // component skips the normal per-peg application below.
        ICustomCoinPegLayout[] customPegLayout = _pegLayoutParent.GetComponentsInChildren<ICustomCoinPegLayout>();
        foreach (ICustomCoinPegLayout icustom in customPegLayout)
        {
            icustom.SetCoinsToAdd(coinsToSet);
            coinScenarioChange = true;
        }

        // Relic gold and base gold are applied in separate calls with different flags, relic gold
        // first and only when positive.
        if (!coinScenarioChange)
        {
            if (goldToAdd > 0)
            {
               _pegManager.ApplyGoldToPegs(goldToAdd, true);
            }

            _pegManager.ApplyGoldToPegs(initialPegboardGold, false);
        }

        if (_relicManager.AttemptUseRelic(RelicEffect.START_WITH_BALLWARK))
        {
            _playerStatusEffectController.ApplyStatusEffect(new StatusEffect(StatusEffectType.Ballwark, 6));
        }

        // Shows the starting multiplier of 1 before any pegs have been cleared.
        if(_relicManager.RelicEffectActive(RelicEffect.PEG_CLEAR_DAMAGE_SCALING))
        {
            UpdateBagOfOrangePegsText?.Invoke(1f);
        }

        // Battle relics are reset after gold is placed and before the starting-bomb relics are
        // attempted.
        _relicManager.ResetBattleRelics();
        _relicManager.UpdateHealthDependentRelics();

        CheckRelicsForStartingBombCount();

        // After the full shuffle every orb in the shuffled deck is initialised with the managers
        // and gets a random damage roll, so orb stats are ready before the first draw.
        _deckManager.ShuffleCompleteDeck(true);

        foreach (GameObject orb in _deckManager.shuffledDeck)
        {
            Attack attack = orb.GetComponent<Attack>();

            attack.Initialize(_playerTransform.position, _attackManager, _relicManager, _deckManager, _cruciballManager, _playerHealthController, _playerStatusEffectController);
            attack.SetRandomRolledDamage();
        }

        // Runs after the orbs are initialised, so the strength bonus applies to orbs that already
        // hold their managers.
        _playerStatusEffectController.ApplyStrengthBonus();

        if (_relicManager.AttemptUseRelic(RelicEffect.START_WITH_BALLWARK_FOR_ORBS_IN_DECK))
        {
            _playerStatusEffectController.ApplyStatusEffect(new StatusEffect(StatusEffectType.Ballwark, _deckManager.GetStartWithBallwarkAmount()));
        }

        OnBattleStarted?.Invoke();

        // Subscribed only while the relic is active; OnDisable unsubscribes under the same check.
        if (_relicManager.RelicEffectActive(RelicEffect.ADD_BALLUSION_WITH_SPAWNS))
        {
            Spawner.OnAdditionalEnemySpawned += OnAdditionalEnemySpawned;
        }
    }

    /// <summary>
    /// Handler for PegManager.AddGoldToPegsRequest; it forwards the request with the flag true and
    /// the coin effect's start position.
    /// </summary>
    private void ApplyGoldToPegs(int gold, Vector3 flyingCoinEffectStartPos = default)
    {
        _pegManager.ApplyGoldToPegs(gold, true, flyingCoinEffectStartPos);
    }

    /// <summary>
    /// ADDITIONAL_STARTING_BOMBS adds a fixed amount. DOUBLE_BOMBS_ON_MAP doubles that amount and
    /// adds one more per active bomb already on the board: with an extra amount of 2 and 3 board
    /// bombs, 7 pegs become bombs.
    /// </summary>
    private void CheckRelicsForStartingBombCount()
    {
        int regularBombsAdded = 0;
        int riggedBombsAdded = 0;

        if (_relicManager.AttemptUseRelic(RelicEffect.ADDITIONAL_STARTING_BOMBS))
        {
            regularBombsAdded += RelicManager.ADDITIONAL_BOMB_AMOUNT;
        }

        if (_relicManager.AttemptUseRelic(RelicEffect.DOUBLE_BOMBS_ON_MAP))
        {
            regularBombsAdded *= 2;
            // GetComponentsInChildren without the includeInactive argument counts only active
            // bombs.
            Bomb[] pegboardBombs = _pegLayoutParent.GetComponentsInChildren<Bomb>();
            regularBombsAdded += pegboardBombs.Length;
        }

        if (regularBombsAdded > 0)
        {
            _pegManager.ConvertPegsToBombs(regularBombsAdded);
        }

        if (riggedBombsAdded > 0)
        {
            _pegManager.ConvertPegsToBombs(riggedBombsAdded, true);
        }
    }

    /// <summary>
    /// Runs after Awake and before Start. Every static event subscribed here has a matching
    /// unsubscribe in OnDisable, because static delegates would otherwise keep this destroyed
    /// controller alive and keep calling it.
    /// </summary>
    private void OnEnable()
    {

        OnAdditionalBasicPegRequested += GrantAdditionalBasicPegSimple;

        PachinkoBall.OnPachinkoBallWallBounce += HandlePachinkoBallWallBounce;
        PachinkoBall.OnPachinkoBallBouncerBounce += HandlePachinkoBallBouncerBounce;
        PachinkoBall.OnShotFired += ShotFired;
        PachinkoBall.OnAdditionalPachinkoBallCreated += AdditionalPachinkoBallCreated;
        PachinkoBall.OnPachinkoBallDestroyed += HandlePachinkoBallDestroyed;
        PachinkoBall.OnPachinkoBallPermanentDestruction += RemoveOrbFromDeck;
        Peg.OnPegActivated += HandlePegActivated;
        Peg.OnPegMultihit += HandlePegMultihit;

        Peg.OnPegAdded += HandlePegAdded;
        PegCoinOverlay.OnCoinCollected += HandleCoinCollected;


        PlayerHealthController.OnHealthDepleted += EndBattle;
        Enemy.OnEnemyDestroyed += HandleEnemyDestruction;
        DeckInfoManager.onShuffleAnimComplete += HandleShuffleAnimComplete;
        OrbDiscardButton.OnOrbDiscardButtonClicked += AttemptOrbDiscard;
        ActivateCritOnPegHits.OnCritOnPegHitActivated += ActivateCrit;

        PegManager.AddGoldToPegsRequest += ApplyGoldToPegs;

        // Creates the checker objects at runtime, which is why they do not come from the scene.
        SpawnAchievementCheckers();

        // Sets the starting states again, since the static state may hold a value from an earlier
        // battle.
        _battleState = BattleState.SHOULD_SPAWN;
        _postSpawnBattleState = BattleState.AWAITING_SHOT;
    }

    private static void SpawnAchievementCheckers()
    {
        // creating these in the scene isn't an option because we need them to exist in the
        // release demo too.
        GameObject pegCountChecker = new GameObject("PegCountAchievementChecker");
        pegCountChecker.AddComponent<PegCountAchievementChecker>();

        // The slime bounce checker is created only while that achievement is still locked.
        if (!AchievementData.Achievements[AchievementData.AchievementId.MULTIPLE_SLIME_BOUNCES].Unlocked)
        {
            GameObject checker = new GameObject("SlimeHitsAchievementChecker");
            checker.AddComponent<Achievements.SlimeHitsAchievementChecker>();
        }
    }

    /// <summary>
    /// Clears statics that would otherwise leak into the next battle, and removes every
    /// subscription made in OnEnable and Start.
    /// </summary>
    private void OnDisable()
    {
        BattleActive = false;
        _criticalHitCount = 0;
        PegCoinOverlay.ongoingCoinCollections = 0;

        OnAdditionalBasicPegRequested -= GrantAdditionalBasicPegSimple;

        PachinkoBall.OnPachinkoBallWallBounce -= HandlePachinkoBallWallBounce;
        PachinkoBall.OnPachinkoBallBouncerBounce -= HandlePachinkoBallBouncerBounce;
        PachinkoBall.OnShotFired -= ShotFired;
        PachinkoBall.OnAdditionalPachinkoBallCreated -= AdditionalPachinkoBallCreated;
        PachinkoBall.OnPachinkoBallDestroyed -= HandlePachinkoBallDestroyed;
        PachinkoBall.OnPachinkoBallPermanentDestruction -= RemoveOrbFromDeck;
        Peg.OnPegActivated -= HandlePegActivated;
        Peg.OnPegMultihit -= HandlePegMultihit;

        Peg.OnPegAdded -= HandlePegAdded;
        PegCoinOverlay.OnCoinCollected -= HandleCoinCollected;

        PlayerHealthController.OnHealthDepleted -= EndBattle;

        // Start may not have run yet, so the controller reference can still be null here.
        if (_playerHealthController != null)
        {
            _playerHealthController.OnPlayerSelfDamageHealthLost -= HandlePlayerSelfDamageHealthLost;
        }

        // Mirrors the conditional subscription in Start; the same relic check decides whether to
        // unsubscribe.
        if (_relicManager.RelicEffectActive(RelicEffect.ADD_BALLUSION_WITH_SPAWNS))
        {
            Spawner.OnAdditionalEnemySpawned -= OnAdditionalEnemySpawned;
        }

        Enemy.OnEnemyDestroyed -= HandleEnemyDestruction;
        DeckInfoManager.onShuffleAnimComplete -= HandleShuffleAnimComplete;
        OrbDiscardButton.OnOrbDiscardButtonClicked -= AttemptOrbDiscard;
        ActivateCritOnPegHits.OnCritOnPegHitActivated -= ActivateCrit;

        PegManager.AddGoldToPegsRequest -= ApplyGoldToPegs;

        // Empties the battle deck and stops PegManager's event handling along with this
        // controller.
        _deckManager.battleDeck.Clear();
        _pegManager.UnsubscribeFromDelegates();
    }

    /// <summary>
    /// Each frame first handles debug board switching and the pause check, then runs one step of
    /// the battle state machine, then removes dead enemies when none are acting.
    /// </summary>
    private void Update()
    {
        if(Debug.isDebugBuild)
        {
            if(_pegboardInstances.Count > 1 && Input.GetKeyDown(KeyCode.N))
            {
                _pegboardInstances[_pegboardCount].SetActive(false);
                // Cycles the visible debug board with wrap-around: with 3 boards the index goes 0,
                // 1, 2 and back to 0.
                _pegboardCount = (_pegboardCount + 1) >= _pegboardInstances.Count ? 0 : _pegboardCount + 1;
                _pegboardInstances[_pegboardCount].SetActive(true);
            }
        }
        // While paused, neither the state machine nor the dead-enemy cleanup below runs.
        if(preBattlePause)
        {
            return;
        }

        switch (_battleState)
        {
            // Waits until no spawner is still counting down, then asks every spawner to spawn,
            // using the early-spawn flag once, and moves to SPAWNING.
            case BattleState.SHOULD_SPAWN:

                bool spawnCountingDown = false;

                foreach (Spawner spawner in _spawners)
                {
                    if (spawner.IsSpawning())
                    {
                        spawnCountingDown = true;
                        break;
                    }
                }

                if (spawnCountingDown == false)
                {
                    foreach (Spawner spawner in _spawners)
                    {
                        spawner.Spawn(_forceEarlySpawn);
                    }

                    if (_forceEarlySpawn)
                    {
                        _forceEarlySpawn = false;
                    }

                    _battleState = BattleState.SPAWNING;
                }
                break;
            // Once the spawners are done, targeting is re-enabled. Pending skipped turns go
            // straight to ATTACKING so the enemies act without a player shot; otherwise it checks
            // for victory or continues to _postSpawnBattleState.
            case BattleState.SPAWNING:

                bool spawnersActing = false;

                foreach (Spawner spawner in _spawners)
                {
                    if (spawner.IsSpawning())
                    {
                        spawnersActing = true;
                        break;
                    }
                }

                if (spawnersActing == false)
                {
                    _targetingManager.SetTargetingStatus(true, _attackManager.GetCurrentAttackTargetingType());

                    if (_skipPlayerTurnCount > 0)
                    {
                        _battleState = BattleState.ATTACKING;
                    }
                    else
                    {
                        // A heal attack does not trigger victory here, even with every enemy dead.
                        if(!_attackManager.isHeal && (_victoryTriggeringEnemyKilled || CheckIfAllEnemiesAreDead()))
                        {
                            TriggerVictory();
                            break;
                        }

                        // Stays in SPAWNING while the deck display's shuffle animation plays. Both
                        // branches below move to the same state; the first also clears the flag.
                        if(!(DeckInfoManager.available && DeckInfoManager.animating))
                        {
                            if (_spawnAndAwaitShot)
                            {
                                _battleState = _postSpawnBattleState;
                                _spawnAndAwaitShot = false;
                            }
                            else
                            {
                                _battleState = _postSpawnBattleState; 
                            }
                        }
                    }
                }

                break;
            // Ends the relic immunity and checks for victory every frame while the player aims.
            // Firing leaves this state through ShotFired.
            case BattleState.AWAITING_SHOT:
                _playerHealthController.EndRelicImmunity();
                if (_victoryTriggeringEnemyKilled || CheckIfAllEnemiesAreDead())
                {
                    TriggerVictory();
                }
                break;
            // Waits until every ball is gone and every multihit coroutine has finished, so delayed
            // peg activations are counted before the attack is chosen.
            case BattleState.AWAITING_SHOT_COMPLETION:

                if (_remainingPachinkoBalls <= 0 && _ongoingMultihitAnimations <= 0)
                {
                    bool enemiesDead = _victoryTriggeringEnemyKilled || CheckIfAllEnemiesAreDead();
                    if(!_attackManager.isHeal && enemiesDead)
                    {
                        TriggerVictory();
                    }
                    else if(_attackManager.isHeal && enemiesDead)
                    {
                        _battleState = BattleState.DO_ATTACK;
                    }
                    else
                    {
                        NumShotsDiscarded = 0;
                        _battleState = BattleState.PRE_ATTACK_SPAWN_CHECK;
                    }
                        
                }
                else
                {
                    // INFLIGHT_DAMAGE grants one basic peg for each full 1.75 seconds of flight:
                    // at 3.6 seconds floor(3.6 / 1.75) = 2, so two procs are granted by then in
                    // total.
                    _pachinkoShotTimer += Time.deltaTime;
                    if(_relicManager.RelicEffectActive(RelicEffect.INFLIGHT_DAMAGE)
                        && Mathf.Floor(_pachinkoShotTimer / 1.75f) > _inflightRelicProcCount)
                    {
                        _relicManager.AttemptUseRelic(RelicEffect.INFLIGHT_DAMAGE);
                        _inflightRelicProcCount++;
                        GrantAdditionalBasicPeg(Vector3.zero);
                    }
                    // If the field empties during the shot, a spawn runs and the flow returns to
                    // this state afterwards.
                    if (_enemyManager.EnemiesAnimating() == false && _enemyManager.Enemies.Count == 0)
                    {
                        _spawnAndAwaitShot = true;
                        _battleState = BattleState.SHOULD_SPAWN;
                        _postSpawnBattleState = BattleState.AWAITING_SHOT_COMPLETION;
                    }
                }
                break;
            // With no enemies left, it spawns first and continues to bombs or to the attack
            // afterwards; otherwise it goes there directly.
            case BattleState.PRE_ATTACK_SPAWN_CHECK:

                if (_enemyManager.EnemiesActing == false && _enemyManager.Enemies.Count == 0)
                {
                    if (_bombsToThrowRegular > 0 || _bombsToThrowRigged > 0)
                    {
                        _postSpawnBattleState = BattleState.THROW_BOMBS;
                    }
                    else
                    {
                        _postSpawnBattleState = BattleState.DO_ATTACK;
                    }
                    
                    _battleState = BattleState.SHOULD_SPAWN;
                }
                else
                {
                    if(_bombsToThrowRegular > 0 || _bombsToThrowRigged > 0)
                    {
                        _battleState = BattleState.THROW_BOMBS;
                    }
                    else
                    {
                        _battleState = BattleState.DO_ATTACK;
                    }
                }
                break;
            // Three steps: with nothing queued and no throw running it returns to shot completion;
            // otherwise it starts ThrowAllBombs once; then it waits until OnBombDeath has drained
            // both counters and enemies stop animating.
            case BattleState.THROW_BOMBS:

                if(_bombsToThrowRegular == 0 && _bombsToThrowRigged == 0 && !_throwingBombs)
                {
                    _battleState = BattleState.AWAITING_SHOT_COMPLETION;
                }
                else if(_throwingBombs == false)
                {
                    // Set before the coroutine starts, so the next frame lands in the waiting
                    // branch and does not start a second coroutine.
                    _throwingBombs = true;
                    StartCoroutine(ThrowAllBombs());
                }
                else if (_throwingBombs == true && _bombsToThrowRegular == 0 && _bombsToThrowRigged == 0 && !_enemyManager.EnemiesAnimating())
                {
                    // Back in shot completion, the now-empty bomb queue leads through
                    // PRE_ATTACK_SPAWN_CHECK to DO_ATTACK. If the bombs cleared the field, a spawn
                    // runs first and then leads to DO_ATTACK.
                    _throwingBombs = false;
                    if (_enemyManager.Enemies.Count > 0)
                    {
                        _battleState = BattleState.AWAITING_SHOT_COMPLETION;
                    }
                    else
                    {
                        _spawnAndAwaitShot = true;
                        _battleState = BattleState.SHOULD_SPAWN;
                        _postSpawnBattleState = BattleState.DO_ATTACK;
                    }
                }
                break;
            // Runs for one frame: attack, switch to ATTACKING, then replace the pending modifiers
            // with any ON_ATTACK modifier from the fired orb for later draws.
            case BattleState.DO_ATTACK:
                DoAttack();
                StartAttacking();
                _nextAttackModifiers.Clear();
                HandleNextAttackModifiers(AttackModifier.AttackModifierPhase.ON_ATTACK);
                break;
            // The count is raised before the relic check, so the first reload deals damage with a
            // count of 1.
            case BattleState.RELOAD_EFFECTS:
                _reloadCount++;
                if (_reloadCount > 0 && _relicManager.AttemptUseRelic(RelicEffect.DAMAGE_ENEMIES_ON_RELOAD))
                {
                    DealCheeseDamage();
                }
                _battleState = BattleState.RELOAD_CORE;
                break;

            // Waits for enemy animations to finish, then shuffles. Skipped turns go to ATTACKING
            // through a spawn step, an empty field spawns before awaiting the shot, and otherwise
            // the shot is awaited at once.
            case BattleState.RELOAD_CORE:
                if(!_enemyManager.EnemiesAnimating())
                {
                    ShuffleDeck();

                    if (_skipPlayerTurnCount > 0)
                    {
                        _postSpawnBattleState = BattleState.ATTACKING;
                        _battleState = BattleState.SHOULD_SPAWN;
                    }
                    else if (_enemyManager.Enemies.Count == 0)
                    {
                        _postSpawnBattleState = BattleState.AWAITING_SHOT;
                        _battleState = BattleState.SHOULD_SPAWN;
                    }
                    else
                    {
                        _targetingManager.SetTargetingStatus(true, _attackManager.GetCurrentAttackTargetingType());
                        _battleState = BattleState.AWAITING_SHOT;
                    }
                }
                
                break;

            // After the player attack and enemy animations finish, either victory triggers or one
            // skipped turn is used up and the enemies take their turns.
            case BattleState.ATTACKING:
                if (_attackManager.IsAttacking() == false && _enemyManager.EnemiesAnimating() == false)
                {
                    if(_victoryTriggeringEnemyKilled || CheckIfAllEnemiesAreDead())
                    {
                        TriggerVictory();
                    }
                    else
                    {
                        _skipPlayerTurnCount--;
                        _enemyManager.TakeTurns();
                        _battleState = BattleState.AWAITING_ENEMY_MOVEMENT;
                        OnPlayerAttackComplete?.Invoke();
                    }
                    
                }
                break;
            // After the enemy moves, poison slime damage is applied and enemy status effects tick.
            case BattleState.AWAITING_ENEMY_MOVEMENT:
                if (_enemyManager.EnemiesActing == false)
                {
                    if (_victoryTriggeringEnemyKilled || CheckIfAllEnemiesAreDead())
                    {
                        TriggerVictory();
                    }
                    else
                    {
                        _battleState = BattleState.AWAITING_STATUS_EFFECT_ANIMATIONS;
                        DoPoisonSlimeEffects();
                        _enemyManager.TickStatusEffects();
                    }
                }
                break;
            // Once status effect animations finish, each enemy runs its end-of-turn cleanup.
            case BattleState.AWAITING_STATUS_EFFECT_ANIMATIONS:
                if (_enemyManager.EnemiesActing == false)
                {
                    foreach (Enemy enemy in _enemyManager.Enemies)
                    {
                        enemy.DoEndOfTurnCleanup();
                    }
                    _battleState = BattleState.AWAITING_ENEMY_CLEANUP;
                }
                break;
            // Waits until every enemy reports finished cleanup and none are animating.
            case BattleState.AWAITING_ENEMY_CLEANUP:
                bool sfxFinished = true;
                foreach (Enemy enemy in _enemyManager.Enemies)
                {
                    if (!enemy.CleanupHasFinished)
                    {
                        sfxFinished = false;
                    }
                }

                if (sfxFinished && !_enemyManager.EnemiesAnimating())
                {
                    if (_victoryTriggeringEnemyKilled || CheckIfAllEnemiesAreDead())
                    {
                        TriggerVictory();
                    }

                    // Cleanup and the draw-or-reload choice still run after TriggerVictory.
                    // Victory sets AWAITING_POST_BATTLE_CONTROLLER, and DrawBall returns early in
                    // that state.
                    DoEndOfTurnBattleCleanup();

                    // With skipped turns still pending, no draw or reload happens here; the spawn
                    // step below leads back to the enemy turns through SPAWNING.
                    if (_skipPlayerTurnCount <= 0)
                    {
                        ChooseShuffleOrDrawAtEndOfTurn();
                    }

                    _spawnAndAwaitShot = false;
                    // Reloading, victory or a failed draw may have changed the state; only an
                    // unchanged state moves on to the spawn step and then to awaiting the next
                    // shot.
                    if (_battleState == BattleState.AWAITING_ENEMY_CLEANUP)
                    {
                        _postSpawnBattleState = BattleState.AWAITING_SHOT;
                        _battleState = BattleState.SHOULD_SPAWN;
                    }
                }
                break;
        }

        // Runs after the switch in every unpaused frame. If any active, idle enemy sits at exactly
        // 0 health, EnemyManager is asked to clean up the dead.
        if(!_enemyManager.EnemiesActing)
        {
            bool destroyEnemy = false;
            for (int i = 0; i < _enemyManager.Enemies.Count; i++)
            {
                Enemy enemy = _enemyManager.Enemies[i];
                if (!enemy.CurrentlyActing && enemy.CurrentHealth == 0f && enemy.gameObject.activeInHierarchy)
                {
                    destroyEnemy = true;
                    break;
                }
            }

            if(destroyEnemy)
            {
                _enemyManager.CleanupDeadEnemies();
            }
        }
    }

    /// <summary>
    /// Reads the active ball's NextAttackModifier. Since modifierPhase is a flag set, one modifier
    /// can match several phases, such as both attack and discard.
    /// </summary>
    private void HandleNextAttackModifiers(AttackModifier.AttackModifierPhase phase)
    {
        NextAttackModifier attackModifier = _activePachinkoBall.GetComponent<NextAttackModifier>();
        if (attackModifier != null && attackModifier.attackModifier.modifierPhase.HasFlag(phase))
        {
            attackModifier.UpdateAttackModifier();
            _nextAttackModifiers.Add(attackModifier.attackModifier);
        }
    }

    /// <summary>
    /// Called for each extra ball, for example from multiball, so shot completion waits for every
    /// ball to be destroyed.
    /// </summary>
    private void AdditionalPachinkoBallCreated()
    {
        _remainingPachinkoBalls++;

        // Unlocks the achievement once 16 or more balls are counted and the active orb's name
        // string is "multiball".
        if(_remainingPachinkoBalls >= 16 &&
            _activePachinkoBall.GetComponent<Attack>().locNameString == "multiball")
        {
            AchievementManager.Instance.UnlockAchievement(AchievementData.AchievementId.MULTIPLE_MULTIBALLS);
        }
    }

    /// <summary>
    /// Coin pickups during navigation are ignored. Otherwise each relic below is attempted once per
    /// coin.
    /// </summary>
    private void HandleCoinCollected(Vector3 position)
    {
        if (CurrentBattleState != BattleState.NAVIGATION)
        {
            if (_relicManager.AttemptUseRelic(RelicEffect.CONVERT_COIN_TO_DAMAGE))
            {
                // Deals the shot's current damage to the targeted enemy at once, without clearing
                // _damageAmounts.
                TargetingManager.OnDamageTargetedEnemy?.Invoke(_attackManager.GetCurrentDamage(_damageAmounts.ToArray(), damageMultiplier, _damageBonus, _criticalHitCount, false));
            }

            if (_relicManager.AttemptUseRelic(RelicEffect.COINS_TO_CRITS))
            {
                ActivateCrit();
            }

            if (_relicManager.AttemptUseRelic(RelicEffect.COINS_PROVIDE_BALLUSION))
            {
                _playerStatusEffectController.ApplyStatusEffect(new StatusEffect(StatusEffectType.Ballusion, 1));
            }
        }
    }

    /// <summary>
    /// Handler for PachinkoBall.OnShotFired. It sets up the shot's counters and state and applies
    /// every fire-time effect of the orb and the relics.
    /// </summary>
    private void ShotFired(Vector2 aimVector)
    {
        if (_battleState == BattleState.NAVIGATION)
        {
            return;
        }

        // Clears the queued damage-reduction slime and the per-shot flag, so the next arming can
        // remove slime once more.
        _pegManager.ResetQueuedDamageReductionSlime();
        _hasRemovedDamageReductionSlimeThisTurn = false;
        _playerHealthController.HideSelfDamagePreview();

        // MINIMUM_PEGS adds five basic pegs at multiplier 1 before any peg is hit.
        if (_relicManager.AttemptUseRelic(RelicEffect.MINIMUM_PEGS))
        {
            for (int i = 0; i < 5; i++)
            {
                AddPeg(1f);
            }
        }

        // A summoning circle orb records the extra multiball for the orb it summons; any other orb
        // gets its multiball level raised by 1.
        if(_relicManager.AttemptUseRelic(RelicEffect.MULTIBALL_EVERY_X_SHOTS))
        {
            SummoningCirclePachinkoBall summContainer = _activePachinkoBall.GetComponent<SummoningCirclePachinkoBall>();
            if (summContainer != null)
            {
                summContainer.addDuplicationStationMultiball = true;
            }
            else
            {
                activePachinkoBall.GetComponent<PachinkoBall>().multiballLevel++;
            }
        }

        // From here on Update waits in AWAITING_SHOT_COMPLETION and the peg handlers count hits.
        _battleState = BattleState.AWAITING_SHOT_COMPLETION;
        _previousAimVector = aimVector;

        // Storing a record of this vector for last orb effect
        _lastShotAimVector = aimVector;

        // Records the unrotated aim of this shot and advances the limiter angle for the next ball.
        if(_relicManager.RelicEffectActive(RelicEffect.AIM_LIMITER) || _relicManager.RelicEffectActive(RelicEffect.AIM_LIMITER_MULTIBALL))
        {
            PachinkoBall currBall = activePachinkoBall.GetComponent<PachinkoBall>();
            _previousNonRotatedAimVector = currBall.preRotatedAimVector;

            IncreaseAimLimiterRotation();
        }

        _pachinkoShotTimer = 0;
        _inflightRelicProcCount = 0;
        // Only the fired ball is counted here; extra balls add themselves through
        // AdditionalPachinkoBallCreated.
        _remainingPachinkoBalls = 1;
        

        Attack orb = _activePachinkoBall.GetComponent<Attack>();
        PersistentOrb orbData = _activePachinkoBall.GetComponent<PersistentOrb>();

        if (orb != null)
        {
            // Exhaust and destroy apply to an orb without persistence, one with a level of 0 or
            // less, or the first firing of a persistent orb (remaining = level - 1). Later bonus
            // firings of that orb skip this step.
            if (orbData == null || orbData.remainingPersistence == orbData.modifiedPersistLevel - 1 || orbData.modifiedPersistLevel <= 0)
            {
                if (orb.ExhaustOnFire)
                {
                    _deckManager.RemoveOrbFromBattleDeck(_activePachinkoBall);
                }
                else if (orb.DestroyOnFire)
                {
                    RemoveOrbFromDeck(_activePachinkoBall);
                }
            }
        }

        // Adjust Player Max HP if required
        AdjustMaxHPOnFire maxHpChange = _activePachinkoBall.GetComponent<AdjustMaxHPOnFire>();

        if (maxHpChange != null)
        {
            _playerHealthController.AdjustMaxHealth(maxHpChange.maxHPChange);
        }

        AttackDamagesSelf selfHarm = _activePachinkoBall.GetComponent<AttackDamagesSelf>();

        // A positive selfDamage hurts the player; a negative one heals by its absolute value, for
        // example -3 heals 3.
        if (selfHarm != null)
        {
            if (selfHarm.selfDamage > 0)
            {
                _playerHealthController.DealSelfDamage(selfHarm.selfDamage, selfHarm.blockable, PlayerHealthController.DamageSource.ORB_SELF);
            }
            else if (selfHarm.selfDamage < 0)
            {
                _playerHealthController.Heal(-1 * selfHarm.selfDamage);
            }
        }

        if (_activePachinkoBall.GetComponent<RefreshBoardOnFired>() != null)
        {
            ResetField();
        }

        // The crit text is drawn above the ball. The stacked flag is true only with more than one
        // crit and a successful CRITS_STACK attempt.
        if(_playerHealthController.playerHealthPercent <= RelicManager.GUARANTEED_CRIT_HEALTH_PERCENT
            && _relicManager.AttemptUseRelic(RelicEffect.LOW_HEALTH_GUARANTEED_CRIT))
        {
            ActivateCrit();
            _damageCountDisplay.DisplayCritText(_criticalHitCount, _activePachinkoBall.transform.position + Vector3.up * ADDITIONAL_PEG_TEXT_UP_AMOUNT,
                _criticalHitCount > 1 && _relicManager.AttemptUseRelic(RelicEffect.CRITS_STACK));
        }

        // The chance is 2% per Ballusion stack, so 10 stacks give 20%. The random roll comes
        // first, so the relic is attempted only when the roll succeeds.
        if (Random.value <= _playerStatusEffectController.EffectStrength(StatusEffectType.Ballusion) * .02f
            && _relicManager.AttemptUseRelic(RelicEffect.BALLUSION_GUARANTEED_CRIT))
        {
            ActivateCrit();
            _damageCountDisplay.DisplayCritText(_criticalHitCount, _activePachinkoBall.transform.position + Vector3.up * ADDITIONAL_PEG_TEXT_UP_AMOUNT,
                _criticalHitCount > 1 && _relicManager.AttemptUseRelic(RelicEffect.CRITS_STACK));
        }

        // Runs last, after every other fire-time effect has been applied to the orb.
        _deckManager.ModifyStatsOnFire(_activePachinkoBall);
    }

    /// <summary>
    /// Raises the shared crit count by one and announces it. With CRIT_DAMAGES_ENEMIES, all enemies
    /// take the orb's per-peg damage at the current crit count, multiplied by that count.
    /// </summary>
    private void ActivateCrit()
    {
        _criticalHitCount++;
        onCriticalHitActivated.Invoke();
        
        if(_relicManager.AttemptUseRelic(RelicEffect.CRIT_DAMAGES_ENEMIES) && _activePachinkoBall != null)
        {
            // Fetch the orb's damage and damage enemies with the damage as if its a peg with however many crits active
            Attack orbAttack = _activePachinkoBall.GetComponent<Attack>();
            SummoningCirclePachinkoBall summContainer = _activePachinkoBall.GetComponent<SummoningCirclePachinkoBall>();

            if (summContainer != null)
            {
                orbAttack = summContainer.copiedOrbsAttack;
            }

            // For example, with 2 crits and a per-peg damage of 4 at that count, every enemy takes
            // 8.
            Enemy.OnAllEnemiesDamaged?.Invoke((orbAttack.GetModifiedDamagePerPeg(_criticalHitCount) * _criticalHitCount));
        }

        // The achievement needs five or more crits at once with CRITS_STACK active.
        if(_criticalHitCount >= 5 && _relicManager.RelicEffectActive(RelicEffect.CRITS_STACK))
        {
            AchievementManager.Instance.UnlockAchievement(AchievementData.AchievementId.MULTIPLE_CRITS);
        }
    }

    /// <summary>
    /// Steps the limiter 8 degrees in the battle's direction and wraps by 90 to stay between -45
    /// and 45: 40 + 8 = 48 becomes -42, and -40 - 8 = -48 becomes 42.
    /// </summary>
    private void IncreaseAimLimiterRotation()
    {
        _currentAimLimiterRotation += (8f * _aimLimiterRotationDirection);

        if(_currentAimLimiterRotation >= 45f)
        {
            _currentAimLimiterRotation -= 90f;
        }
        else if(_currentAimLimiterRotation <= -45f)
        {
            _currentAimLimiterRotation += 90f;
        }
    }

    /// <summary>
    /// Handler for PachinkoBall.OnPachinkoBallPermanentDestruction, also called from ShotFired. It
    /// removes the active ball from both the battle deck and the deck itself.
    /// </summary>
    private void RemoveOrbFromDeck(GameObject orb)
    {
        Attack newOrbAttack = orb.GetComponent<Attack>();
        Attack currOrbAttack = _activePachinkoBall.GetComponent<Attack>();

        // Bonus orbs should always be guarenteed for removal, but for safety we'll have a failsafe and only do it
        // if its an equivalent orb (we theoretically only create bonus orbs if its equivalent to the initial orb).
        if (!currentBallIsPersistBonusOrb && Attack.IsEquivalent(newOrbAttack, currOrbAttack))
        {
            // The active ball is the one removed, not the passed object, which only serves for the
            // equivalence check.
            _deckManager.RemoveOrbFromBattleDeck(_activePachinkoBall);
            _deckManager.RemoveSpecifiedOrbFromDeck(_activePachinkoBall);
        }
    }

    /// <summary>
    /// Returns a count of pegs on the board that are not disabled and are of specified slime type.
    /// Also resolves buffs and debuffs of the slime, and returns a total sum from that.
    /// </summary>
    /// <param name="sType"></param>
    /// <param name="increaseCountByBuffAmount">Count increases by (int) buffAmount / increaseCountByBuffAmount. -1 to ignore.</param>
    /// <param name="increaseCountByDebuffAmount">Count increases by (int) buffAmount / -increaseCountByDebuffAmount. -1 to ignore.</param>
    /// <returns></returns>
    private int CountActiveSlimeOnBoard(Peg.SlimeType sType, int increaseCountByBuffAmount = -1, int increaseCountByDebuffAmount = -1)
    {
        // Worked example: with a buff divisor of 3, a peg with buff 7 counts 1 + 7/3 = 3. With a
        // debuff divisor of 2, a peg with buff -5 counts 1 + 2, because -5 / -2 = 2.5 truncates to
        // 2.
        int count = 0;
        foreach (Peg peg in _pegManager.allPegs)
        {
            if (!peg.IsDisabled() && peg.slimeType == sType)
            {
                count++;
                if(increaseCountByBuffAmount > 0 && peg.buffAmount > 0)
                {
                    count += (int)(peg.buffAmount / increaseCountByBuffAmount);
                }
                else if(increaseCountByDebuffAmount > 0 && peg.buffAmount < 0)
                {
                    count += (int)(peg.buffAmount / -increaseCountByDebuffAmount);
                }
            }
        }
        return count;
    }

    /// <summary>
    /// Adds POISON_SLIME_DAMAGE plus an adjusted buff for each enabled poison slime peg. A negative
    /// buff is multiplied by -2, so buff -3 adds 6 and buff 3 adds 3.
    /// </summary>
    private float CountPoisonSlimeDamage()
    {
        float damage = 0;
        foreach (Peg peg in _pegManager.allPegs)
        {
            if (!peg.IsDisabled() && peg.slimeType == Peg.SlimeType.PoisonSlime)
            {
                float buffAmount = peg.buffAmount >= 0 ? peg.buffAmount : peg.buffAmount * -2;
                damage += (Peg.POISON_SLIME_DAMAGE + buffAmount);
            }
        }
        return damage;
    }

    private void DoPoisonSlimeEffects()
    {
        float totalPoisonDamage = CountPoisonSlimeDamage();
        // The sum is sent to the targeted enemy through the static damage event, and only when
        // positive.
        if (totalPoisonDamage > 0)
        {
            TargetingManager.OnDamageTargetedEnemy?.Invoke(totalPoisonDamage);
        }
    }

    /// <summary>
    /// Returns the count of enabled damage-reduction slime pegs with buff bonuses, as a float; a
    /// count of 0 gives 0.
    /// </summary>
    public float GetDamageReductionFromSlimeAmount()
    {
        float count = CountActiveSlimeOnBoard(Peg.SlimeType.DamageReductionSlime,
            Peg.BUFF_PER_DAMAGE_REDUCTION_INCREASE,
            Peg.DEBUFF_PER_DAMAGE_REDUCTION_INCREASE);
        
        if(count > 0)
        {
            return count;
        }

        return 0f;
    }

    /// <summary>
    /// Counts enabled pegs still on the board (a LongPeg must also be unhit), divides by the size
    /// of the active layout, and lets RelicManager map that fraction to a damage multiplier.
    /// </summary>
    private float CalculateBagOfOrangePegsMutliplier()
    {
        int numPegsRemaining = 0;
        foreach(Peg peg in _pegManager.allPegs)
        {
            if(peg is LongPeg)
            {
                LongPeg longPeg = peg as LongPeg;
                if(!longPeg.IsDisabled() && !longPeg.hit)
                {
                    numPegsRemaining++;
                }
            }
            else if(!peg.IsDisabled()) 
            { 
                numPegsRemaining++; 
            }
        }
        
        // With a layout alternator, the inactive board's pegs minus its bombs are taken off the
        // total. For example, 100 pegs with an inactive board of 30 pegs and 5 bombs give 75, so
        // 30 remaining pegs yield 0.4.
        float maxProozones = _pegManager.allPegs.Count;


        if (pegLayoutAlternator != null)
        {
            if (pegLayoutAlternator.pegboardAActive)
            {
                maxProozones -= (pegLayoutAlternator.pegboardBPegs.Count - pegLayoutAlternator.pegboardBBombs.Count);
            }
            else
            {
                maxProozones -= (pegLayoutAlternator.pegboardAPegs.Count - pegLayoutAlternator.pegboardABombs.Count);
            }
        }
        
        return RelicManager.GetBagOfOrangePegsMultiplier((float)numPegsRemaining / maxProozones);
    }

    /// <summary>
    /// Resolves the shot: targeting is switched off, the current target (possibly null) is read,
    /// the optional scaling multiplier is added, and AttackManager gets the hits, combined
    /// multiplier, bonus and crits. The per-shot values are then cleared.
    /// </summary>
    private void DoAttack()
    {
        Enemy target = null;

        NumShotsDiscarded = 0;
        _targetingManager.SetTargetingStatus(false, _attackManager.GetCurrentAttackTargetingType());
        if (_targetingManager.currentTarget != null)
        {
            target = _targetingManager.currentTarget;
        }

        // The multiplier joins _damageMultipliers before the attack, so damageMultiplier includes
        // it. It stays in the list until end-of-turn cleanup.
        if (_relicManager.AttemptUseRelic(RelicEffect.PEG_CLEAR_DAMAGE_SCALING))
        {
            float multiplier = CalculateBagOfOrangePegsMutliplier();
            AddDamageMultiplier(multiplier);
            UpdateBagOfOrangePegsText?.Invoke(multiplier);
        }
        
        _attackManager.Attack(target, _damageAmounts.ToArray(), damageMultiplier, _damageBonus, _criticalHitCount);
        // _damageMultipliers is not cleared here; DoEndOfTurnBattleCleanup does that.
        _damageAmounts.Clear();
        _damageBonus = 0;
        _remainingPachinkoBalls = 0;

        
        // Delayed-death pegs are resolved only after their hits have been used in the attack.
        ResetDelayedDeathPegs();
    }

    /// <summary>
    /// Only LongPeg entries are acted on: they pop if they should, hard reset while still enabled,
    /// or else only reset their hit count. The list is then emptied, dropping other pegs.
    /// </summary>
    private void ResetDelayedDeathPegs()
    {
        foreach (Peg peg in _delayedDeathPegs)
        {
            LongPeg longPeg = peg as LongPeg;

            if (longPeg)
            {
                if (longPeg.ShouldPopPegOnHit())
                {
                    longPeg.SetActiveStatus(false);
                }
                else if (!longPeg.IsDisabled())
                {
                    longPeg.HardReset();
                }
                else
                {
                    longPeg.ResetHitCount();
                }
                
            }
        }

        _delayedDeathPegs.Clear();
    }

    /// <summary>
    /// Added multipliers last until DoEndOfTurnBattleCleanup clears the list, so they multiply
    /// every attack resolved before then.
    /// </summary>
    public void AddDamageMultiplier(float mult)
    {
        _damageMultipliers.Add(mult);
    }

    private void DoEndOfTurnBattleCleanup()
    {
        _criticalHitCount = 0;
        // Sends the persist level minus one, so a non-persistent orb (level -1) sends -2 and a
        // persisting orb at level 2 sends 1.
        onOrbAttackEnded?.Invoke(currentBallPersistLevel - 1);
        _damageMultipliers.Clear();
        OnTurnComplete?.Invoke();
        ResolvePlayerStatusEffects();

        // The achievement unlocks if any enemy ends the turn at exactly 1 health.
        Achievement lowHPSurvivor = AchievementData.Achievements[AchievementData.AchievementId.LEAVE_ENEMY_WITH_ONE_HEALTH];

        if(!lowHPSurvivor.Unlocked)
        {
            foreach (Enemy enemy in _enemyManager.Enemies)
            {
                if (enemy.CurrentHealth == 1f)
                {
                    AchievementManager.Instance.UnlockAchievement(lowHPSurvivor);
                }
            }
        }
    }

    private void EnemyTurnComplete()
    {
        _battleState = BattleState.AWAITING_STATUS_EFFECT_ANIMATIONS;
        _enemyManager.TickStatusEffects();
    }

    public void ResolvePlayerStatusEffects()
    {
        _playerStatusEffectController.ResolveStatusEffects();
    }

    /// <summary>
    /// GetComponent on a null ball is avoided by checking for null first.
    /// </summary>
    private bool HasOrbBeenDrawn()
    {
        // A drawn ball is one that is not yet fired: state WAITING or AIMING.
        return _activePachinkoBall != null && (_activePachinkoBall.GetComponent<PachinkoBall>().CurrentState == PachinkoBall.FireballState.WAITING
            || _activePachinkoBall.GetComponent<PachinkoBall>().CurrentState == PachinkoBall.FireballState.AIMING);

    }

    /// <summary>
    /// Reloads when the deck is empty, no shuffle animation is playing and no orb is in hand.
    /// Otherwise it reshuffles special pegs and draws if the current ball is missing, inactive or
    /// already fired.
    /// </summary>
    private void ChooseShuffleOrDrawAtEndOfTurn()
    {
        if (_deckManager.shuffledDeck.Count == 0 && !(DeckInfoManager.available && DeckInfoManager.animating) && !HasOrbBeenDrawn())
        {
            // FREE_RELOAD is attempted only before the first reload. It leaves no enemy turns to
            // skip and reshuffles special pegs.
            if(_reloadCount == 0 && _relicManager.AttemptUseRelic(RelicEffect.FREE_RELOAD))
            {
                _skipPlayerTurnCount = 0;
                _pegManager.ShuffleSpecialPegs(false);
            }
            else
            {
                // A normal reload gives the enemies 1 free turn, or 2 when the cruciball setting
                // applies, which RELOAD_CORE and SPAWNING then play out.
                _skipPlayerTurnCount = (_cruciballManager.EnemiesGetExtraReloadTurn()) ? 2 : 1;
            }
            
            StartReloading();
        }
        else
        {
            _pegManager.ShuffleSpecialPegs(false);

            if (!(DeckInfoManager.available && DeckInfoManager.animating) && (_activePachinkoBall == null || !_activePachinkoBall.activeSelf || _activePachinkoBall.GetComponent<PachinkoBall>().IsAwaitingResults()))
            {
                DrawBall();
            }
        }

        // After a reset peg was hit, a new refresh peg is created if no enabled reset peg remains
        // on the board.
        if (_hitResetPegThisTurn)
        {
            _hitResetPegThisTurn = false;
            if(GetResetPegIndex() < 0)
            {
                if (Debug.isDebugBuild && !_relicManager.RelicEffectActive(RelicEffect.UNPOPPABLE_PEGS))
                {
                    Debug.LogWarning("We've somehow ended up with no reset potion this turn. Creating one randomly...");
                }

                _pegManager.CreateRefreshPegs();
            }
        }
    }

    /// <summary>
    /// Cached by CheckForForcedCritical for the most recently drawn orb.
    /// </summary>
    private DontPopSpecialPegsOnHit _activeOrbDontPopSpecialPegsOnHit;

    /// <summary>
    /// Called on each draw. A DontPopSpecialPegsOnHit set to CRIT and an ActivateCritOnDraw
    /// component each add one crit, so an orb with both starts with 2.
    /// </summary>
    private void CheckForForcedCritical()
    {
        if (_activePachinkoBall == null)
        {
            return;
        }

        bool hasCrit = false;
        _activeOrbDontPopSpecialPegsOnHit = _activePachinkoBall.GetComponent<DontPopSpecialPegsOnHit>();
        ActivateCritOnDraw activateCritOnDraw = _activePachinkoBall.GetComponent<ActivateCritOnDraw>();

        if (_activeOrbDontPopSpecialPegsOnHit != null && _activeOrbDontPopSpecialPegsOnHit.dontPopTheseTypes == Peg.PegType.CRIT)
        {
            ActivateCrit();
            hasCrit = true;
        }

        if (activateCritOnDraw != null)
        {
            ActivateCrit();
            hasCrit = true;
        }

        // Without a forced crit the count goes back to 0, so crits from earlier shots do not carry
        // over to the new orb.
        if (!hasCrit)
        {
            _criticalHitCount = 0;
            onCriticalHitDeactivated.Invoke();
        }

    }

    /// <summary>
    /// Reload step: relic effects first, then discard reset and reload events, then the battle deck
    /// shuffle and the per-orb stat changes.
    /// </summary>
    private void ShuffleDeck()
    {
        if (_relicManager.AttemptUseRelic(RelicEffect.REFRESH_BOARD_ON_RELOAD))
        {
            ResetField();
        }

        if (_relicManager.AttemptUseRelic(RelicEffect.STR_ON_RELOAD))
        {
            _playerStatusEffectController.ApplyStatusEffect(new StatusEffect(StatusEffectType.Strength, 2));
        }

        if (_relicManager.AttemptUseRelic(RelicEffect.BAL_ON_RELOAD))
        {
            _playerStatusEffectController.ApplyStatusEffect(new StatusEffect(StatusEffectType.Balance, 1));
        }

        NumShotsDiscarded = 0;

        OnDeckShuffled?.Invoke();
        OnReloadStarted?.Invoke();

        _deckManager.ShuffleBattleDeck();
        ApplyStatChangesToOrbsOnReload();
    }

    /// <summary>
    /// With RANDOMLY_ROLL_DAMAGE every orb gets a new damage roll. Every orb then clears its
    /// previous-orb damage modifier.
    /// </summary>
    private void ApplyStatChangesToOrbsOnReload()
    {
        if (_relicManager.AttemptUseRelic(RelicEffect.RANDOMLY_ROLL_DAMAGE))
        {
            foreach (GameObject orb in _deckManager.shuffledDeck)
            {
                Attack attack = orb.GetComponent<Attack>();
                attack.SetRandomRolledDamage();
            }
        }

        foreach (GameObject orb in _deckManager.shuffledDeck)
        {
            Attack attack = orb.GetComponent<Attack>();
            attack.ResetPreviousOrbDamageModifier();
        }
    }

    /// <summary>
    /// Below 15 reloads the damage is linear (RELOAD_DAMAGE times the count). From 15 on it is 24 ×
    /// 1.227^count, about 516 at 15 reloads.
    /// </summary>
    private void DealCheeseDamage()
    {
        if (_reloadCount < 15)
        {
            Enemy.OnAllEnemiesDamaged?.Invoke(RelicManager.RELOAD_DAMAGE * _reloadCount);
            return;
        }

        Enemy.OnAllEnemiesDamaged?.Invoke(24f * Mathf.Pow(1.227f, _reloadCount));
    }

    /// <summary>
    /// Handler for the deck display's shuffle animation end; it draws only if no orb is already in
    /// hand.
    /// </summary>
    private void HandleShuffleAnimComplete()
    {
        if(!HasOrbBeenDrawn())
        {
            DrawBall();
        }
    }

    /// <summary>
    /// Waits for the throw animation's lob point, then launches every queued rigged bomb and then
    /// every regular bomb 0.02 seconds apart. Counters drop as each bomb lands, in OnBombDeath.
    /// </summary>
    private IEnumerator ThrowAllBombs()
    {
        bool animationFinished = false;

        // Captured by the lambda and set from the animation controller's event. The loop below
        // polls it once per frame.
        PeglinBattleAnimationController.LobPoint lobPointDelegate = () =>
        {
            animationFinished = true;
        };

        PeglinBattleAnimationController.OnLobPoint += lobPointDelegate;

        // OnBombThrown starts as an empty lambda, so the warning branch runs only if the delegate
        // has been set to null. The wait is then skipped.
        if(OnBombThrown != null)
        {
            OnBombThrown.Invoke();
        }
        else
        {
            Debug.LogWarning("No listener for BattleController.OnBombThrown");
            animationFinished = true;
        }

        WaitForEndOfFrame endOfFrameWait = new WaitForEndOfFrame();

        // Relies on the animation controller raising OnLobPoint after OnBombThrown; until it does,
        // the coroutine keeps waiting.
        while (animationFinished == false)
        {
            yield return endOfFrameWait;
        }

        // Unsubscribe from this event so we don't have duplicate subscribers
        PeglinBattleAnimationController.OnLobPoint -= lobPointDelegate;

        // Copies of the queue sizes. The live counters are decremented by OnBombDeath while this
        // loop is still launching bombs.
        int totalBombCount = _bombsToThrowRegular;
        int riggedBombCount = _bombsToThrowRigged;

        if(StaticGameData.CurrentRunStats != null)
        {
            StaticGameData.CurrentRunStats.bombsThrown += totalBombCount;
            StaticGameData.CurrentRunStats.bombsThrownRigged += riggedBombCount;
        }

        WaitForSeconds secondsWait = new WaitForSeconds(0.02f);
        for(int i = 0; i < riggedBombCount; i++)
        {
            DoBombThrow(true, 1);
            yield return secondsWait;
        }

        for(int i = 0; i < totalBombCount; i++)
        {
            DoBombThrow(false, 1);
            yield return secondsWait;
        }

        // Called once every bomb has been launched, which can be before all of them have landed.
        _pegManager.BombsThrown();
    }

    /// <summary>
    /// Spawns the bomb at the player's offset position, launches it with the slime-boss flag, and
    /// subscribes OnBombDeath to its landing.
    /// </summary>
    private void DoBombThrow(bool rigged = false, int totalThrown = 1)
    {
        GameObject tossableBomb = ((rigged) ? _tossableRiggedBombPrefab : _tossableBombPrefab);
        GameObject spawnObject = Instantiate(tossableBomb, _playerTransform.position + _playerTransformOffset, Quaternion.identity);
        BombLob lobBomb = spawnObject.GetComponent<BombLob>();
        lobBomb.Shoot(_peglinAnimationController.EatenBySlimeBoss, totalThrown);
        lobBomb.OnBombTossComplete += OnBombDeath;
    }

    /// <summary>
    /// Runs when a tossed bomb lands: it records the throw, damages each enemy (and a shield
    /// enemy's shield), applies bomb relic and enemy effects, shakes the screen and decrements the
    /// matching queue counter.
    /// </summary>
    private void OnBombDeath(BombLob bomb)
    {
        bomb.OnBombTossComplete -= OnBombDeath;

        if (bomb.isRigged)
        {
            _bombsThrownThisBattleRigged++;
        }
        else
        {
            _bombsThrownThisBattleRegular++;
        }

        OnBombDetonated?.Invoke();

        // Spreads the damage animation over the enemies: with 4 enemies each gets a stagger of
        // 0.25.
        float durationStagger = 1f;
        if(_enemyManager.Enemies.Count > 0)
        {
            durationStagger = 1f / _enemyManager.Enemies.Count;
        }

        // Computed once per landed bomb, so the bomb damage relics are attempted for every
        // detonation.
        float bombDamage = GetBombDamage(bomb.isRigged);

        foreach (Enemy enemy in _enemyManager.Enemies)
        {
            float dmgMod = enemy.bombDamageMod;
            // NO_DAMAGE_REDUCTION inverts a reducing modifier into an amplifying one: 0.5 becomes
            // 2. Modifiers of 0, 1 or more are left as they are.
            if (dmgMod > 0 && dmgMod < 1)
            {
                if (_relicManager.RelicEffectActive(RelicEffect.NO_DAMAGE_REDUCTION))
                {
                    dmgMod = 1 / dmgMod;
                }
            }
            enemy.Damage(bombDamage, false, durationStagger, dmgMod, false, Enemy.EnemyDamageSource.Unspecified, true);

            if (enemy is ShieldEnemy)
            {
                BarricadeEnemy shield = (enemy as ShieldEnemy).shield;
                if (shield != null)
                {
                    dmgMod = shield.bombDamageMod;
                    if (dmgMod > 0 && dmgMod < 1)
                    {
                        if (_relicManager.RelicEffectActive(RelicEffect.NO_DAMAGE_REDUCTION))
                        {
                            dmgMod = 1 / dmgMod;
                        }
                    }
                    shield.Damage(bombDamage, false, durationStagger, dmgMod, false, Enemy.EnemyDamageSource.Unspecified, true);
                }
            }

            // Blind and poison relics are attempted separately for each surviving enemy.
            if(enemy.CurrentHealth > 0)
            {
                if (_relicManager.AttemptUseRelic(RelicEffect.BOMBS_APPLY_BLIND))
                {
                    enemy.ApplyStatusEffect(new StatusEffect(StatusEffectType.Blind, 1));
                }

                if (_relicManager.AttemptUseRelic(RelicEffect.BOMBS_APPLY_POISON))
                {
                    enemy.ApplyStatusEffect(new StatusEffect(StatusEffectType.Poison, 1));
                }
            }

            // Depending on the component's settings, an enemy gains strength from regular bombs or
            // from rigged bombs only, for itself or for all allies.
            if(enemy.TryGetComponent<EnemyAddStrengthOnBombDetonate>(out EnemyAddStrengthOnBombDetonate strengthBehaviour)
                && strengthBehaviour != null)
            {
                if(bomb.isRigged || !strengthBehaviour.onlyRigged)
                {
                    if(strengthBehaviour.allAllies)
                    {
                        Enemy.OnAllEnemiesBuffed?.Invoke(1);
                    }
                    else
                    {
                        enemy.ApplyStatusEffect(new StatusEffect(StatusEffectType.Strength, 1));
                    }
                }
            }
        }

        _screenShaker.BulkDamageScreenShake(_enemyManager.Enemies.Count * _baseBombDamage * (BombScreenshakeMod));
        ControllerVibration.DoVibration(.7f, .1f, .2f, .05f);

        if (bomb.isRigged)
        {
            // Screen shake is blocked while the rigged bomb's self-damage is dealt, and the
            // previous block state is restored afterwards.
            bool cachedBlockState = _screenShaker.blocked;
            _screenShaker.blocked = true;
            // These decrements are what the THROW_BOMBS state waits on before it moves on.
            _bombsToThrowRigged--;
            _playerHealthController.DealSelfDamage(GetRiggedBombSelfDamage(), true, PlayerHealthController.DamageSource.RIGGED_BOMB);

            _screenShaker.blocked = cachedBlockState;
        }
        else
        {
            _bombsToThrowRegular--;
        }
    }

    /// <summary>
    /// Base self-damage is 3, or 5 with the cruciball setting, minus the active orb's reduction; a
    /// summoning circle uses the summoned orb's component. For example, 5 with a reduction of 2
    /// gives 3.
    /// </summary>
    private float GetRiggedBombSelfDamage()
    {
        float bombSelfDamage = (_cruciballManager.IncreasedRiggedDamage()) ? 5f : 3f;

        if (_activePachinkoBall != null)
        {
            ReduceRiggedDamageThisTurn damageReduction = _activePachinkoBall.GetComponent<ReduceRiggedDamageThisTurn>();

            SummoningCirclePachinkoBall summContainer = _activePachinkoBall.GetComponent<SummoningCirclePachinkoBall>();
            if (summContainer != null)
            {
                damageReduction = summContainer.orbToSummon.GetComponent<ReduceRiggedDamageThisTurn>();
            }

            if (damageReduction != null)
            {
                return (bombSelfDamage - damageReduction.reductionAmount);
            }
        }

        return bombSelfDamage;
    }

    /// <summary>
    /// In navigation, the last destroyed ball triggers a check one frame later.
    /// </summary>
    private void HandlePachinkoBallDestroyed(PachinkoBall pBall)
    {
        _remainingPachinkoBalls--;

        if(_battleState == BattleState.NAVIGATION && _remainingPachinkoBalls <= 0)
        {
            StartCoroutine(WaitAndCheckForNavRespawn());
        }
    }

    /// <summary>
    /// Checking again after the frame lets a NavigationSuccessful call made in the same frame move
    /// the state out of NAVIGATION first, which prevents the reset.
    /// </summary>
    private IEnumerator WaitAndCheckForNavRespawn()
    {
        yield return new WaitForEndOfFrame();
        if (_battleState == BattleState.NAVIGATION && _remainingPachinkoBalls <= 0)
        {
            ResetNavigationAfterFailure();
        }
    }

    public bool IsNavigating()
    {
        return (_battleState == BattleState.NAVIGATION);
    }

    /// <summary>
    /// NAVIGATION_COMPLETE has no case in Update's switch, so the state machine idles once
    /// navigation succeeds.
    /// </summary>
    public void NavigationSuccessful()
    {
        NavOnlyController.NavigationTriggered?.Invoke();
        _battleState = BattleState.NAVIGATION_COMPLETE;
    }

    /// <summary>
    /// Clears the failed navigation shot's hits and cleared pegs, spawns a new navigation ball and
    /// resolves player status effects.
    /// </summary>
    public void ResetNavigationAfterFailure()
    {
        if (_remainingPachinkoBalls <= 0)
        {
            damageAmounts.Clear();
            RemoveClearedPegs();
            ArmNavigationBall();

            ResolvePlayerStatusEffects();
        }
    }

    /// <summary>
    /// Handler for the discard button. It acts only while awaiting a shot, with a ready ball, no
    /// orb display being filled in, no blocking window open and discards still left.
    /// </summary>
    private void AttemptOrbDiscard()
    {
        if(_battleState != BattleState.AWAITING_SHOT)
        {
            return;
        }

        // At the limit, NO_DISCARD is attempted. The discard itself is still refused by the limit
        // check below.
        if (NumShotsDiscarded >= MaxDiscardedShots)
        {
            _relicManager.AttemptUseRelic(RelicEffect.NO_DISCARD);
        }
            
        if (_activePachinkoBall != null && _activePachinkoBall.GetComponent<PachinkoBall>().available && !DeckInfoManager.populatingDisplayOrb && !GameBlockingWindow.windowOpen && NumShotsDiscarded < this.MaxDiscardedShots)
        {
            _audioSource.PlayOneShot(_discardOrbClip);

            if (_relicManager.AttemptUseRelic(RelicEffect.DISCARD_GAIN_CRIT_BALLUSION)) 
            {
                // DISCARD_GAIN_CRIT_BALLUSION grants twice the orb's one-crit per-peg damage as
                // Ballusion, rounded: a per-peg damage of 3.5 gives 7.
                float critDamage = _activePachinkoBall.GetComponent<Attack>().GetModifiedDamagePerPeg(1);
                _playerStatusEffectController.ApplyStatusEffect(new StatusEffect(StatusEffectType.Ballusion, Mathf.RoundToInt(critDamage * 2f)));
            }

            if(_activePachinkoBall.GetComponent<Attack>().HasUpgrade)
            {
                if (_relicManager.AttemptUseRelic(RelicEffect.DISCARD_TO_UPGRADE))
                {
                    _deckManager.UpgradeSpecificOrbForThisBattle(_activePachinkoBall);
                }
            }

            // A negative selfDamage heals by its absolute value; a positive one hurts, blocked
            // unless the orb is marked unblockable.
            DamageSelfOnDiscard selfDamage = _activePachinkoBall.GetComponent<DamageSelfOnDiscard>();
            if (selfDamage != null)
            {
                if (selfDamage.selfDamage < 0)
                {
                    _playerHealthController.Heal(selfDamage.selfDamage * -1f);
                }
                else if (selfDamage.selfDamage > 0)
                {
                    _playerHealthController.DealSelfDamage(selfDamage.selfDamage, !selfDamage.unblockable, PlayerHealthController.DamageSource.ORB_SELF);
                }
            }

            // Keeps the discarded ball's aim, so the next drawn ball starts with the same aim.
            PachinkoBall ball = _activePachinkoBall.GetComponent<PachinkoBall>();
            _previousAimVector = ball.aimVector;
            _previousNonRotatedAimVector = ball.preRotatedAimVector;

            NumShotsDiscarded++;

            if(_activePachinkoBall.GetComponent<RefreshBoardOnDiscard>() != null)
            {
                ResetField();
            }

            if(_activePachinkoBall.GetComponent<ShuffleSpecialPegsOnDiscard>() != null)
            {
                _pegManager.ShuffleSpecialPegs(true);
            }

            // A discarded orb with an ON_DISCARD modifier queues it for later draws.
            HandleNextAttackModifiers(AttackModifier.AttackModifierPhase.ON_DISCARD);

            OnOrbDiscarded?.Invoke();

            if(StaticGameData.CurrentRunStats != null)
            {
                StaticGameData.CurrentRunStats.AddOrbDiscard(_activePachinkoBall.GetComponent<Attack>());
            }
                

            _deckManager.ClearCurrentPersistCharges(_activePachinkoBall.GetComponent<Battle.Pachinko.PersistentOrb>());
            // If the discard emptied the deck, the ball is destroyed and a reload starts at once;
            // otherwise the next orb is drawn.
            if (_deckManager.shuffledDeck.Count == 0)
            {
                if(_activePachinkoBall != null)
                {
                    DestroyCurrentBall();
                }

                // The first branch leaves _skipPlayerTurnCount unchanged.
                if (_reloadCount <= 0 && _relicManager.AttemptUseRelic(RelicEffect.FREE_RELOAD))
                {
                    // Do nothing as its already set to 0.
                }
                else
                {
                    _skipPlayerTurnCount = (_cruciballManager.EnemiesGetExtraReloadTurn()) ? 2 : 1;
                }

                StartReloading();
            }
            else
            {
                DrawBall();
            }
        }
    }

    /// <summary>
    /// Sets ATTACKING, whose Update case waits for the attack to finish before the enemy turn.
    /// </summary>
    private void StartAttacking()
    {
        _battleState = BattleState.ATTACKING;
        OnAttackStarted?.Invoke();
    }

    /// <summary>
    /// Enters RELOAD_EFFECTS; Update then runs the reload steps over the following frames.
    /// </summary>
    private void StartReloading()
    {
        _battleState = BattleState.RELOAD_EFFECTS;
    }

    private IEnumerator DelayStartAttacking()
    {
        yield return PeglinUtils.WaitObjectAllocator.waitForEndOfFrame;
        _battleState = BattleState.ATTACKING;
        OnAttackStarted();
    }

    /// <summary>
    /// Wall bounces count as basic pegs with WALL_BOUNCES_COUNT. During navigation this needs
    /// SUPER_BOOTS, which is also attempted once per counted bounce.
    /// </summary>
    private void HandlePachinkoBallWallBounce(Vector3 pos)
    {
        if(_battleState != BattleState.NAVIGATION || _relicManager.RelicEffectActive(RelicEffect.SUPER_BOOTS))
        {
            if (_relicManager.AttemptUseRelic(RelicEffect.WALL_BOUNCES_COUNT))
            {
                GrantAdditionalBasicPeg(pos);

                if(_battleState == BattleState.NAVIGATION)
                {
                    _relicManager.AttemptUseRelic(RelicEffect.SUPER_BOOTS);
                }
            }
        }
    }

    /// <summary>
    /// Same rule as wall bounces, with BOUNCERS_COUNT.
    /// </summary>
    private void HandlePachinkoBallBouncerBounce(Vector3 pos)
    {
        if (_battleState != BattleState.NAVIGATION || _relicManager.RelicEffectActive(RelicEffect.SUPER_BOOTS))
        {
            if (_relicManager.AttemptUseRelic(RelicEffect.BOUNCERS_COUNT))
            {
                GrantAdditionalBasicPeg(pos);

                if(_battleState == BattleState.NAVIGATION)
                {
                    _relicManager.AttemptUseRelic(RelicEffect.SUPER_BOOTS);
                }
            }
        }
    }

    /// <summary>
    /// Handler for Peg.OnPegActivated, also raised again by MultihitRoutine. It turns a hit into
    /// damage entries, bomb queue entries, crits or a board reset, and shows the running damage.
    /// </summary>
    private void HandlePegActivated(Peg.PegType type, Peg peg)
    {
        if(peg == null)
        {
            return;
        }

        // Mainly implemented for the refresh wall to keep from progressing to outside the world.
        if(_battleState != BattleState.AWAITING_SHOT_COMPLETION && _battleState != BattleState.NAVIGATION)
        {
            if(type == Peg.PegType.RESET)
            {
                ResetField();
            }
            
            return;
        }

        // Delayed-death pegs are recorded once each so DoAttack or ResetField can resolve them
        // later.
        if (peg.IsDelayedDeath() && _delayedDeathPegs.Contains(peg) == false)
        {
            _delayedDeathPegs.Add(peg);
        }

        bool pegIsCrit = false;
        bool isResetPeg = false;
        bool shufflePegs = false;

        // A crit or reset peg adds a damage entry only with POTION_PEGS_COUNT, a bomb only queues
        // a throw, and every other type adds a damage entry.
        switch (type)
        {
            case Peg.PegType.CRIT:
                pegIsCrit = true;

                // Temporary crit pegs created by this relic do not create more of their own.
                if(!peg.isBonusSpecialPeg && _relicManager.AttemptUseRelic(RelicEffect.HITTING_CRIT_ADDS_TEMP_CRITS))
                {
                    _pegManager.CreateBonusSpecialPegs(Peg.PegType.CRIT, 2);
                }

                // CRIT_ALSO_REFRESH makes the crit act as a reset peg as well. A peg that was just
                // duplicated is not reset.
                if (_relicManager.AttemptUseRelic(RelicEffect.CRIT_ALSO_REFRESH))
                {
                    _hitResetPegThisTurn = true;
                    isResetPeg = true;
                    if(!peg.justDuplicated)
                    {
                        peg.Reset(true);
                    }
                }
                else if (_relicManager.AttemptUseRelic(RelicEffect.UNPOPPABLE_PEGS))
                {
                    if (!peg.justDuplicated)
                    {
                        peg.Reset(true);
                    }
                    peg.AddBounce(1);
                }

                // The bonus is the peg's buff times its damage factor, rounded: buff 2 at 1.5
                // gives 3.
                if (_relicManager.AttemptUseRelic(RelicEffect.POTION_PEGS_COUNT))
                {
                    AddPeg(peg.damageMultiplier, Mathf.RoundToInt(peg.buffAmount * peg.buffDamageMultiplier));
                }

                break;
            // A rigged bomb joins the rigged queue; any other bomb, including one that is not a
            // Bomb component, joins the regular queue.
            case Peg.PegType.BOMB:

                Bomb pegBomb = peg as Bomb;
                if(pegBomb != null && pegBomb.isRigged)
                {
                    _bombsToThrowRigged++;
                }
                else
                {
                    _bombsToThrowRegular++;
                }

                break;
            case Peg.PegType.RESET:
                if(_relicManager.AttemptUseRelic(RelicEffect.REFRESH_ALSO_CRIT))
                {
                    pegIsCrit = true;
                }

                _hitResetPegThisTurn = true;
                isResetPeg = true;

                if (_relicManager.AttemptUseRelic(RelicEffect.POTION_PEGS_COUNT))
                {
                    AddPeg(peg.damageMultiplier, Mathf.RoundToInt(peg.buffAmount * peg.buffDamageMultiplier));
                }

                break;
            // The bonus is rounded with Mathf.RoundToInt, so buff 2 at 1.5 adds 3 to _damageBonus.
            default:
                AddPeg(peg.damageMultiplier, Mathf.RoundToInt(peg.buffAmount * peg.buffDamageMultiplier));
                break;
        }


        if (isResetPeg && peg.overlapActivationsThisShot < 10) // This second part is to prevent fast triggered reset pegs from making the board progressively smaller each activation
        {
            StartCoroutine(ResetFieldAtEndOfFrame(shufflePegs));
        }

        // Damage text is shown faintly for an orb with EmptyAction, or a summoning circle copying
        // one.
        bool shouldDisplayDamageInfoTransparently = _activePachinkoBall.GetComponent<EmptyAction>() != null;
        SummoningCirclePachinkoBall summContainer;
        shouldDisplayDamageInfoTransparently |= _activePachinkoBall.TryGetComponent<SummoningCirclePachinkoBall>(out summContainer) && (summContainer.copiedOrbsAttack as Battle.Attacks.EmptyAction) != null;

        // The crit is counted before the damage below is computed, so the shown number includes
        // it.
        if (pegIsCrit)
        {
            ActivateCrit();
            _damageCountDisplay.QueueCritTextDisplay(peg, _criticalHitCount,
                _criticalHitCount > 1 && _relicManager.AttemptUseRelic(RelicEffect.CRITS_STACK), shouldDisplayDamageInfoTransparently);
        }

        // Computed after this hit's entry was added, so it is the running total including the hit.
        float damageAmt = _attackManager.GetCurrentDamage(_damageAmounts.ToArray(), damageMultiplier, _damageBonus, _criticalHitCount, true);

        // During navigation, text appears only with SUPER_BOOTS and shows the number of counted
        // hits as healing.
        if (_battleState == BattleState.NAVIGATION)
        {
            if(_relicManager.AttemptUseRelic(RelicEffect.SUPER_BOOTS))
            {
                _damageCountDisplay.QueueDamageTextDisplay(peg, _damageAmounts.Count, DamageCountDisplay.TextType.HEAL, shouldDisplayDamageInfoTransparently);
            }
        }
        else if (_attackManager.isHeal)
        {
            _damageCountDisplay.QueueDamageTextDisplay(peg, damageAmt, DamageCountDisplay.TextType.HEAL, shouldDisplayDamageInfoTransparently);
        }
        else
        {
            _damageCountDisplay.QueueDamageTextDisplay(peg, damageAmt, DamageCountDisplay.TextType.DAMAGE, shouldDisplayDamageInfoTransparently);
        }

        if(_relicManager.RelicEffectActive(RelicEffect.PEG_CLEAR_DAMAGE_SCALING))
        {
            // The multiplier is recalculated only on every fourth activation, since the
            // calculation scans every peg.
            if(++bagOfOrangePegsTextUpdateCounter >= BAG_OF_ORANGE_PEGS_TEXT_UPDATE_THRESHOLD)
            {
                bagOfOrangePegsTextUpdateCounter = 0;
                float multiplier = CalculateBagOfOrangePegsMutliplier();
                UpdateBagOfOrangePegsText?.Invoke(multiplier);
            }
        }
    }

    /// <summary>
    /// Handler for Peg.OnPegAdded. Non-bomb pegs join _allPegs and PegManager, while bombs go only
    /// to PegManager's bomb list.
    /// </summary>
    private void HandlePegAdded(GameObject newPeg)
    {
        Peg peg = newPeg.GetComponent<Peg>();
        if (peg.pegType != Peg.PegType.BOMB)
        {
            _allPegs.Add(peg);

            if (_pegManager != null)
            {
                _pegManager.AddPeg(peg);
            }
        }
        else
        {
            if (_pegManager != null)
            {
                _pegManager.AddBomb(peg as Bomb);
            }
        }
    }

    /// <summary>
    /// Seconds between the repeated activations of one multihit.
    /// </summary>
    public static float MULTIHIT_DISPLAY_DELAY = 0.22f;
    /// <summary>
    /// Counts activations since the last scaling text update, reset when it reaches
    /// BAG_OF_ORANGE_PEGS_TEXT_UPDATE_THRESHOLD.
    /// </summary>
    private int bagOfOrangePegsTextUpdateCounter = 0;
    private const int BAG_OF_ORANGE_PEGS_TEXT_UPDATE_THRESHOLD = 4;
    private const float ADDITIONAL_PEG_TEXT_UP_AMOUNT = .85f;

    /// <summary>
    /// Handles multiple animations, where we wait a short delay before each EmitOnPegActivated, until the multihitLevel is reached,
    /// because we want to display the bubble activations with a small delay, instead of all at once.
    /// </summary>
    private void HandlePegMultihit(Peg.PegType pegType, Peg peg, int multihitLevel)
    {
        StartCoroutine(MultihitRoutine(pegType, peg, multihitLevel));
    }

    /// <summary>
    /// Number of running MultihitRoutine coroutines. Shot completion waits for it to reach 0 so
    /// late repeats are still counted.
    /// </summary>
    private int _ongoingMultihitAnimations = 0;

    /// <summary>
    /// Seperately handle pureHeal slimes here instead of in HandlePegActivated because in case of a multihit, we want to
    /// gain the corresponding life per multihit application instead of at once.
    /// </summary>
    private IEnumerator MultihitRoutine(Peg.PegType pegType, Peg peg, int multihitLevel)
    {
        // Each repeat waits MULTIHIT_DISPLAY_DELAY and then re-raises OnPegActivated, which
        // reaches HandlePegActivated and adds another damage entry.
        _ongoingMultihitAnimations++;
        WaitForSeconds waitForSeconds = new WaitForSeconds(MULTIHIT_DISPLAY_DELAY);

        for (int i = 0; i < multihitLevel; i++)
        {
            yield return waitForSeconds;
            // A reset peg repeats as a regular peg, so the repeats count as hits without resetting
            // the board again.
            Peg.PegType sentType = (pegType == Peg.PegType.RESET) ? Peg.PegType.REGULAR : pegType;
            Peg.OnPegActivated?.Invoke(sentType, peg);

            if (peg.slimeType == Peg.SlimeType.HealSlime)
            {
                // Heal is 1 plus the buff divided by its step, rounded down. With a step of 3,
                // buff 7 heals 1 + 2 = 3.
                float healAmount = 1f;
                if(peg.buffAmount > 0)
                {
                    healAmount += (int)Mathf.Floor(peg.buffAmount / Peg.BUFF_PER_HEAL_INCREASE);
                }
                else if(peg.buffAmount < 0)
                {
                    healAmount += (int)Mathf.Floor(Mathf.Abs(peg.buffAmount) / Peg.DEBUFF_PER_HEAL_INCREASE);
                }
                PlayerHealthController.OnExternalHealRequested?.Invoke(healAmount);
            }

            // The relic buff check runs once per repeat.
            peg.CheckForRelicBuff();
        }
        // The counter drops only after the last repeat, releasing the shot-completion wait.
        _ongoingMultihitAnimations--;
    }

    /// <summary>
    /// Each active relic doubles the multiplier: with all three, a hit of 1 becomes 8. The bonus is
    /// added to the running _damageBonus.
    /// </summary>
    private void AddPeg(float multiplier, int bonus = 0)
    {
        if (_playerHealthController.CurrentHealth / _playerHealthController.MaxHealth <= RelicManager.LOW_HEALTH_DOUBLE_DAMAGE
            && _relicManager.AttemptUseRelic(RelicEffect.LOW_HEALTH_INCREASED_DAMAGE))
        {
            multiplier *= 2f;
        }

        if (_relicManager.RelicEffectActive(RelicEffect.DOUBLE_DAMAGE_HURT_ON_PEG))
        {
            multiplier *= 2f;
        }
        if(_relicManager.RelicEffectActive(RelicEffect.ALL_ORBS_DEBUFF))
        {
            multiplier *= 2f;
        }

        _damageAmounts.Add(multiplier);
        _damageBonus += bonus;
    }

    /// <summary>
    /// Adapter with the signature of OnAdditionalBasicPegRequested, forwarding with the default
    /// multiplier and bonus.
    /// </summary>
    private void GrantAdditionalBasicPegSimple(Vector3 pos)
    {
        GrantAdditionalBasicPeg(pos);
    }

    /// <summary>
    /// Adds a relic-granted basic hit with the same doublings as AddPeg, then shows the running
    /// damage or heal at the given position.
    /// </summary>
    public void GrantAdditionalBasicPeg(Vector3 pos, float mult = 1f, int bonus = 0)
    {
        // A multiplier of 0 or less adds no entry, but the bonus is still added below.
        if (mult > 0)
        {
            // Additional Multiplayer Relics
            if (_playerHealthController.CurrentHealth / _playerHealthController.MaxHealth <= 0.25
            && _relicManager.AttemptUseRelic(RelicEffect.LOW_HEALTH_INCREASED_DAMAGE))
            {
                mult *= 2f;
            }

            if (_relicManager.RelicEffectActive(RelicEffect.DOUBLE_DAMAGE_HURT_ON_PEG))
            {
                mult *= 2f;
            }

            if (_relicManager.RelicEffectActive(RelicEffect.ALL_ORBS_DEBUFF))
            {
                mult *= 2f;
            }

            _damageAmounts.Add(mult);
        }

        _damageBonus += bonus;

        // During navigation with SUPER_BOOTS, the count of hits is shown as healing, not as
        // damage.
        bool isNavigating = _battleState == BattleState.NAVIGATION && _relicManager.RelicEffectActive(RelicEffect.SUPER_BOOTS);
        float damageAmt = isNavigating ? _damageAmounts.Count : _attackManager.GetCurrentDamage(_damageAmounts.ToArray(), damageMultiplier, _damageBonus, _criticalHitCount, true);

        // A zero position means no location was given, so the text appears at an in-flight ball.
        GameObject ballCheck = FindActivePachinkoBall();
        if (pos == Vector3.zero && ballCheck != null)
        {
            pos = ballCheck.transform.position;
        }

        // As in HandlePegActivated, an EmptyAction orb or a summoning circle copying one shows no
        // text.
        bool show = !_activePachinkoBall.GetComponent<Battle.Attacks.EmptyAction>();

        SummoningCirclePachinkoBall summContainer;

        if (_activePachinkoBall.TryGetComponent<SummoningCirclePachinkoBall>(out summContainer) && (summContainer.copiedOrbsAttack as Battle.Attacks.EmptyAction) != null)
        {
            show = false;
        }

        if (show)
        {
            if (_attackManager.isHeal || isNavigating)
            {
                _damageCountDisplay.DisplayHeal(damageAmt, pos);
            }
            else
            {
                _damageCountDisplay.DisplayDamage(damageAmt, pos);
            }
        }
    }

    /// <summary>
    /// Prefers the active ball if it is still in flight, then any tagged ball still in flight, else
    /// returns null.
    /// </summary>
    private GameObject FindActivePachinkoBall()
    {
        if(_activePachinkoBall != null && !_activePachinkoBall.GetComponent<PachinkoBall>().IsAwaitingResults())
        {
            return _activePachinkoBall;
        }

        GameObject[] balls = GameObject.FindGameObjectsWithTag("PachinkoBall");
        foreach (GameObject ball in balls)
        {
            if (!ball.GetComponent<PachinkoBall>().IsAwaitingResults())
            {
                return ball;
            }
        }

        return null;
    }

    /// <summary>
    /// Handler for Enemy.OnEnemyDestroyed. It records the kill, applies kill relics and win
    /// conditions, removes the enemy from targeting and EnemyManager, and deactivates it.
    /// </summary>
    private void HandleEnemyDestruction(Enemy enemy)
    {
        /// This is being triggered multiple times for the same enemy, executing the logic
        /// for checking if the rest of the enemies are defeated and triggering the win screen
        /// even if there are enemies remaining.

        if (!_destroyedEnemies.Contains(enemy))
        {
            _destroyedEnemies.Add(enemy);
        }
        else
        {
            return;
        }

        // A kill that wins the battle is flagged, and every later victory check then succeeds.
        if(enemy.GetComponent<WinWhenDestroyed>() != null)
        {
            _victoryTriggeringEnemyKilled = true;
        }

        // Subcomponent enemies do not trigger the board refresh relic.
        if (enemy.GetComponent<EnemySubcomponent>() == null && _relicManager.AttemptUseRelic(RelicEffect.REFRESH_BOARD_ON_ENEMY_KILLED))
        {
            ResetField();
        }

        // The loop ends right after RemoveEnemy, so the foreach does not continue over the changed
        // collection.
        foreach (Enemy item in _enemyManager.Enemies)
        {
            if (enemy == item)
            {
                _targetingManager.RemoveDeadEnemyFromTargets(enemy);
                _enemyManager.RemoveEnemy(enemy);
                item.gameObject.SetActive(false);

                // Removing the last enemy forces the next spawn to happen early.
                if (_enemyManager.Enemies.Count == 0)
                {
                    _forceEarlySpawn = true;
                }

                break;
            }
        }

        // Max HP is gained only for non-minion enemies whose health actually reached 0 or below.
        if (!enemy.enemyTypes.HasFlag(Enemy.EnemyType.Minion) && enemy.CurrentHealth <= 0 && _relicManager.AttemptUseRelic(RelicEffect.GAIN_MAX_HP_ON_ENEMY_DEFEAT))
        {
            _playerHealthController.AdjustMaxHealth(1f);
        }

        if(enemy.isActiveAndEnabled)
        {
            enemy.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Counts each self-damage health loss and re-broadcasts it through the static event.
    /// </summary>
    private void HandlePlayerSelfDamageHealthLost(float amount)
    {
        selfDamageCount++;
        OnPlayerSelfDamageHealthLost?.Invoke(amount);
    }

    /// <summary>
    /// True only when EnemyManager reports every valid enemy dead and no spawner has spawns left.
    /// </summary>
    private bool CheckIfAllEnemiesAreDead()
    {
        if (_enemyManager.AllValidEnemiesDead())
        {
            foreach (Spawner spawner in _spawners)
            {
                if (spawner.HasSpawnsLeft())
                {
                    return false;
                }
            }

            return true;
        }

        return false;
    }

    /// <summary>
    /// Handler for PlayerHealthController.OnHealthDepleted, also called by CompleteVictory. The
    /// state it sets has no case in Update, so the state machine stops, and DrawBall returns early
    /// in it.
    /// </summary>
    public void EndBattle()
    {
        _criticalHitCount = 0;
        _battleState = BattleState.AWAITING_POST_BATTLE_CONTROLLER;
        DestroyCurrentBall();

        // On defeat the upgrade options canvas fades out over 0.4 seconds if the post-battle
        // controller is active.
        if(_playerHealthController.CurrentHealth <= 0 && _postBattleController != null && _postBattleController.gameObject.activeSelf)
        {
            _postBattleController.upgradeOptionsCanvas.GetComponent<CanvasGroup>().DOFade(0f, 0.4f);
        }

        OnBattleEnded?.Invoke();
    }

    /// <summary>
    /// We preventively call this upon a coin overlay peg about to fly to the orb - this is because the
    /// mimic dies early if all pegs get coined (as they desapwn regular pegs afterwards), resulting in
    /// the flying coin pegs leaving the navigation node.
    /// </summary>
    public void TriggerVictoryWithNoRewards()
    {
        CompleteVictory(playJingle: false);

        // Also hides the upgrade canvas, skips the mimic's navigation step and lifts the battle
        // pause.
        FindObjectOfType<BattleUpgradeCanvas>().gameObject.SetActive(false);
        _postBattleController.SkipMimicNavigation();
        preBattlePause = false;
    }

    /// <summary>
    /// Does nothing if the player is dead. While enemy operations block victory, it moves to the
    /// post-battle state so Update stops checking, and polls until they finish.
    /// </summary>
    public void TriggerVictory()
    {
        if(_playerHealthController.CurrentHealth <= 0)
        {
            return;
        }

        if (_enemyManager.ongoingVictoryBlockingOperations > 0)
        {
            _battleState = BattleState.AWAITING_POST_BATTLE_CONTROLLER;
            StartCoroutine(WaitForVictoryBlockers());
            return;
        }

        CompleteVictory();
    }

    /// <summary>
    /// Polls once per frame until no blocking operation remains, then completes the victory.
    /// </summary>
    private IEnumerator WaitForVictoryBlockers()
    {
        while (_enemyManager.ongoingVictoryBlockingOperations > 0)
        {
            yield return null;
        }
        CompleteVictory();
    }

    /// <summary>
    /// Ends the battle first. If the player is still alive, it raises the victory events and opens
    /// either the final win timeline or the post-battle controller.
    /// </summary>
    private void CompleteVictory(bool playJingle = true)
    {
        AttackManager.PreviousAttackDamage = 0f;
        EndBattle();

        if(_playerHealthController.CurrentHealth <= 0)
        {
            return;
        }

        _playerHealthController.EndRelicImmunity();
        OnVictory?.Invoke();

        if (playJingle) // Supress playing the sound if the Mimic flees and leaves no gold
        { 
            OnVictoryPlayJingle?.Invoke();
        }

        // When no current node exists the flag is true, and that case opens the post-battle
        // controller, not the win timeline.
        bool isFinalNode = StaticGameData.currentNode == null;
        MapDataBattle battle = null;

        if (!isFinalNode && StaticGameData.currentNode.MapData is MapDataBattle)
        {
            battle = StaticGameData.currentNode.MapData as MapDataBattle;
        }

        // The win timeline is used for the run's final node, and for boss-rarity battles while the
        // release demo is active.
        if ((!isFinalNode && StaticGameData.currentNode.isFinalNode)
            || (ReleaseDemoManager.ReleaseDemoActive && battle != null && battle.grantedRelicRarity == RelicRarity.BOSS))
        {
            _postBattleController.winTimeline.SetActive(true);
        }
        else
        {
            _postBattleController.gameObject.SetActive(true);
        }
    }

    /// <summary>
    /// Counts pegs that are cleared and hold no coins, before each peg removes itself if cleared.
    /// The board-clear achievement needs every peg in _allPegs counted.
    /// </summary>
    public void RemoveClearedPegs()
    {
        int pegsCleared = 0;

        foreach (Peg peg in _allPegs)
        {
            if(peg.Cleared && peg.NumCoins() <= 0)
            {
                pegsCleared++;
            }

            peg.RemoveIfCleared();
        }

        Achievement clearBoardAchievement = AchievementData.Achievements[AchievementData.AchievementId.CLEAR_PEGBOARD];
        if(pegsCleared == _allPegs.Count)
        {
            AchievementManager.Instance.UnlockAchievement(clearBoardAchievement);
        }

    }

    /// <summary>
    /// Unlike RemoveClearedPegs, coins are not considered and pegs are not removed; only the
    /// achievement check runs.
    /// </summary>
    public void CheckPegboardClearedAchievement()
    {
        int pegsCleared = 0;
        foreach (Peg peg in _allPegs)
        {
            if (peg.Cleared)
            {
                pegsCleared++;
            }
        }

        Achievement clearBoardAchievement = AchievementData.Achievements[AchievementData.AchievementId.CLEAR_PEGBOARD];
        if (pegsCleared == _allPegs.Count)
        {
            // The mimic can fend off pegs, thus disabling them before it can ensue winning.
            AchievementManager.Instance.Unlocker.UnlockAchievement(clearBoardAchievement);
        }
    }

    /// <summary>
    /// Waits for the end of the frame, so every activation raised in this frame is handled before
    /// the board resets.
    /// </summary>
    private IEnumerator ResetFieldAtEndOfFrame(bool shufflePegs = false)
    {
        yield return PeglinUtils.WaitObjectAllocator.waitForEndOfFrame;
        ResetField();

        if(shufflePegs && _allPegs.Count > 1)
        {
            _pegManager.ShuffleSpecialPegs(true);
        }
    }

    /// <summary>
    /// A normal reset raises the pre-refresh event, resets pegs (keeping crit state when crits are
    /// active) and plays the reset sound; the initial call skips these. Both then resolve
    /// delayed-death pegs and create refresh pegs.
    /// </summary>
    public void ResetField(bool initialAssignment = false)
    {
        if(!initialAssignment)
        { 
            OnPreRefreshActivated?.Invoke();
            _pegManager.ResetPegs((_criticalHitCount > 0));
            Peg.OnPegAudioRequest?.Invoke(Peg.PegType.RESET);
        }
        
        // Delayed-death LongPegs are hard reset, except the reset peg that was just hit, which is
        // kept in the list to be resolved later.
        foreach (Peg peg in _delayedDeathPegs)
        {
            LongPeg longPeg = peg as LongPeg;
            
            if (longPeg != null && peg != _pegManager.lastHitResetPeg)
            {
                longPeg.HardReset();
            }
        }
        _delayedDeathPegs.Clear();

        if(_pegManager.lastHitResetPeg != null)
        {
            _delayedDeathPegs.Add(_pegManager.lastHitResetPeg);
        }

        _pegManager.CreateRefreshPegs();

        // On the initial call crit pegs are shuffled, which needs more than one peg; on later
        // calls the refresh event fires.
        if (initialAssignment)
        {
            // We call this to ensure initial outlines match crit status
            if(_allPegs.Count > 1) // No need to shuffle a count of 1
            {
                _pegManager.ShuffleCritPegs();
            }
        }
        else
        {
            onRefreshPotionActivated.Invoke();
        }

        if (_relicManager.RelicEffectActive(RelicEffect.PEG_CLEAR_DAMAGE_SCALING))
        {
            float multiplier = CalculateBagOfOrangePegsMutliplier();
            UpdateBagOfOrangePegsText?.Invoke(multiplier);
        }
    }

    /// <summary>
    /// Index in _allPegs of the first active, enabled reset peg, or -1 when none exists.
    /// </summary>
    private int GetResetPegIndex()
    {
        for (int i = 0; i < _allPegs.Count; i++)
        {
            if (_allPegs[i].pegType == Peg.PegType.RESET && _allPegs[i].gameObject.activeInHierarchy && !_allPegs[i].IsDisabled())
            {
                return i;
            }
        }

        return -1;
    }

    /// <summary>
    /// Replaces the current ball with the next orb from the deck and sets up everything that
    /// depends on the orb: modifiers, aim, persistence, the draw animation, attack, magnet, crits
    /// and the self-damage preview.
    /// </summary>
    private void DrawBall()
    {
        // No draw while enemies are acting or after the battle has ended.
        if(_enemyManager.EnemiesActing || _battleState == BattleState.AWAITING_POST_BATTLE_CONTROLLER)
        {
            return;
        }

        DestroyCurrentBall();
        // The deck returns a prefab-like object that is instantiated below; its Attack values are
        // copied onto the instance afterwards.
        GameObject pachinkoBall = _deckManager.DrawBall(_nextAttackModifiers);
        if (pachinkoBall != null)
        {
            _activePachinkoBall = Instantiate(pachinkoBall, pachinkoBallSpawnLocation, Quaternion.identity);

            // Every pending modifier is applied to the new orb. Modifiers flagged for the next orb
            // only are dropped from the kept copy, and the rest stay for later draws.
            if(_nextAttackModifiers.Count != 0)
            {
                List<AttackModifier> oneTimeModifications = new List<AttackModifier>(_nextAttackModifiers.ToArray());
                foreach (AttackModifier modification in _nextAttackModifiers)
                {
                    modification.ApplyOtherModificationsToOrb(_activePachinkoBall);
                    if (modification.onlyApplyToNextOrbDrawn)
                    {
                        oneTimeModifications.Remove(modification);
                    }
                }

                _nextAttackModifiers = oneTimeModifications;
            }

            // The trajectory preview stays off until the draw tween finishes and ArmBallForShot
            // enables it.
            _activePachinkoBall.GetComponent<TrajectorySimulation>().enabled = false;
            PachinkoBall pBall = _activePachinkoBall.GetComponent<PachinkoBall>();
            pBall.Init(_relicManager, _previousAimVector, _predictionManager, _playerStatusEffectController);
            SummoningCirclePachinkoBall summContainer = _activePachinkoBall.GetComponent<SummoningCirclePachinkoBall>();
            if (summContainer != null)
            {
                summContainer.InitSummoningCircle(_deckManager, pachinkoBallSpawnLocation);
            }

            pBall.GetComponent<Attack>().CopyValuesFromDeckAttack(pachinkoBall.GetComponent<Attack>());

            if (_relicManager.RelicEffectActive(RelicEffect.AIM_LIMITER) || _relicManager.RelicEffectActive(RelicEffect.AIM_LIMITER_MULTIBALL))
            {
                pBall.InitAimLimiterValues(_previousNonRotatedAimVector, _currentAimLimiterRotation);
            }

            // The upgrade count is copied onto the instance, since the instantiated copy does not
            // carry over the deck orb's runtime count.
            UnlimitedUpgrades cachedUpgradeLevel = pachinkoBall.GetComponent<UnlimitedUpgrades>();
            if (cachedUpgradeLevel != null)
            {
                pBall.gameObject.GetComponent<UnlimitedUpgrades>().timesUpgraded = cachedUpgradeLevel.timesUpgraded;
            }

            if(activePachinkoBall.TryGetComponent(out MultiballOnPrevFiredPath multiball))
            {
                multiball.multiballDirection = _lastShotAimVector;
            }

            if(activePachinkoBall.TryGetComponent(out CreateSpecialPegsWhenDrawn createPegsWhenDrawn))
            {
                _pegManager.CreateBonusSpecialPegs(createPegsWhenDrawn.specialPegToCreate, createPegsWhenDrawn.numToCreate);
            }

            // Persistence is in progress while remaining < level. Example at level 3: remaining 2
            // gives level 2 and a normal orb, remaining 1 gives level 1 and a bonus orb, and
            // remaining 3 gives -1.
            PersistentOrb persist = _activePachinkoBall.GetComponent<PersistentOrb>();

            currentBallIsPersistBonusOrb = false;
            if (persist != null && persist.remainingPersistence < persist.modifiedPersistLevel)
            {
                currentBallPersistLevel = persist.remainingPersistence;
                if(persist.remainingPersistence < persist.modifiedPersistLevel - 1)
                {
                    currentBallIsPersistBonusOrb = true;
                }
                    
            }
            else
            {
                currentBallPersistLevel = -1;
            }

            // Scales the ball from 0.05 up to its normal size, and ArmBallForShot runs when the
            // tween completes.
            _activePachinkoBall.transform.DOScale(_activePachinkoBall.transform.localScale, BALL_DRAW_ANIM_TIME).From(Vector3.one * 0.05f).SetEase(Ease.InOutSine).onComplete += ArmBallForShot;
            InitializeAttack(_activePachinkoBall);
            ResolveMagnetBehavior();
            // Runs after InitializeAttack, so the crit state matches the newly drawn orb.
            CheckForForcedCritical();
            
            float playerSelfDamage = 0f;
            AttackDamagesSelf selfDamage = _activePachinkoBall.GetComponent<AttackDamagesSelf>();
            if(selfDamage != null)
            {
                playerSelfDamage += selfDamage.selfDamage;

                // REDUCE_ORB_SELF_DAMAGE lowers the previewed self-damage by 1: 3 becomes 2, and 1
                // becomes 0, which hides the preview.
                if(_relicManager.RelicEffectActive(RelicEffect.REDUCE_ORB_SELF_DAMAGE))
                {
                    playerSelfDamage--;
                }
            }

            if(playerSelfDamage > 0)
            {
                _playerHealthController.ShowSelfDamagePreview(playerSelfDamage);
            }
            else
            {
                _playerHealthController.HideSelfDamagePreview();
            }

            OnBallCreationComplete?.Invoke();
        }
        else
        {
            // An empty draw skips the player's shot and moves straight to the enemy movement
            // state.
            _battleState = BattleState.AWAITING_ENEMY_MOVEMENT;
        }
    }

    /// <summary>
    /// With PEG_MAGNET, the ball gets a magnet (added if missing) initialised with 4 and 8. Without
    /// the relic, an existing magnet is initialised with zeros.
    /// </summary>
    private void ResolveMagnetBehavior()
    {
        MagnetBehavior magnetBehaviour = _activePachinkoBall.GetComponent<MagnetBehavior>();
        if (_relicManager.RelicEffectActive(RelicEffect.PEG_MAGNET) && magnetBehaviour == null)
        {
            _activePachinkoBall.AddComponent<MagnetBehavior>().Initialize(4f, 8f);
        }
        else if (_relicManager.RelicEffectActive(RelicEffect.PEG_MAGNET) && magnetBehaviour != null)
        {
            magnetBehaviour.Initialize(4f, 8f);
        }
        else if (magnetBehaviour != null)
        {
            magnetBehaviour.Initialize(0f, 0f);
        }
    }

    /// <summary>
    /// Destroys the ball's multiballs along with the ball itself.
    /// </summary>
    private void DestroyCurrentBall()
    {
        if (_activePachinkoBall != null)
        {
            _activePachinkoBall.GetComponent<PachinkoBall>().DestroyMultiballs();
            Destroy(_activePachinkoBall);
        }       
    }

    /// <summary>
    /// Registers pegs added after setup, both here and in PegManager.
    /// </summary>
    public void AddPegs(List<Peg> newPegs)
    {
        _allPegs.AddRange(newPegs);

        if(_pegManager != null)
        {
            _pegManager.AddPegs(newPegs);
        }
    }

    /// <summary>
    /// Bombs go only to PegManager and never into _allPegs, as in HandlePegAdded.
    /// </summary>
    public void AddBombs(List<Bomb> newBombs)
    {
        if(_pegManager != null)
        {
            _pegManager.AddBombs(newBombs);
        }
    }

    /// <summary>
    /// Switches to navigation: clears crits, places the navigation orb at the spawn point with any
    /// layout override, turns on navigation prediction and arms the orb after its scale-up tween.
    /// </summary>
    public void ArmNavigationBall()
    {
        if(_activePachinkoBall != null)
        {
            DestroyCurrentBall();
        }

        _battleState = BattleState.NAVIGATION;
        _criticalHitCount = 0;
        Vector2 pos = pachinkoBallSpawnLocation;
        // An override above -20 replaces x, otherwise x is 0. The unset float.MinValue override
        // puts the orb at x 0 and the spawn point's y.
        if (_navOverride.x > -20f)
        {
            pos.x = _navOverride.x;
        }
        else
        {
            pos.x = 0;
        }
        if (_navOverride.y > -20f)
        {
            pos.y = _navOverride.y;
        }
        _activePachinkoBall = Instantiate(_navigationOrb, pos, Quaternion.identity);
        _predictionManager.SetNavigation(true);
        PachinkoBall pBall = _activePachinkoBall.GetComponent<PachinkoBall>();
        pBall.Init(_relicManager, Vector2.zero, _predictionManager, _playerStatusEffectController);
        
        // The aim limiter also turns once per navigation ball.
        if (_relicManager.RelicEffectActive(RelicEffect.AIM_LIMITER) || _relicManager.RelicEffectActive(RelicEffect.AIM_LIMITER_MULTIBALL))
        {
            IncreaseAimLimiterRotation();
            pBall.InitAimLimiterValues(_previousNonRotatedAimVector, _currentAimLimiterRotation);
        }

        _activePachinkoBall.GetComponent<TrajectorySimulation>().enabled = false;
        _activePachinkoBall.transform.DOScale(_activePachinkoBall.transform.localScale, BALL_DRAW_ANIM_TIME).From(Vector3.one * 0.05f).SetEase(Ease.InOutSine).onComplete += ArmNavigationBallForShot;
    }

    public void PreparePegsForNavigation()
    {
        foreach(Peg peg in _allPegs)
        {
            peg.Reset(false);
        }
    }

    /// <summary>
    /// Called when the draw tween completes. The multiball level is the MATRYOSHKA level plus the
    /// orb's own Multiball level; ShotFired may raise it by one later.
    /// </summary>
    public void ArmBallForShot()
    {
        int multiballLevel = (_relicManager.RelicEffectActive(RelicEffect.MATRYOSHKA)) ? _relicManager.MATRYOSHKA_MULTIBALL_LEVEL : 0;

        Multiball otherMulti = _activePachinkoBall.GetComponent<Multiball>();
        if (otherMulti != null) { multiballLevel += otherMulti.multiballLevel; }

        PachinkoBall pBall = _activePachinkoBall.GetComponent<PachinkoBall>();
        // Assigned, not added, so any earlier value on the ball is replaced.
        pBall.multiballLevel = multiballLevel;
        pBall.Arm();
        pBall.SetTrajectorySimulationRadius();
        _activePachinkoBall.GetComponent<TrajectorySimulation>().enabled = true;

        RemoveDamageReductionSlime();
    }

    public void ArmNavigationBallForShot()
    {
        _activePachinkoBall.GetComponent<PachinkoBall>().Arm();
        // Counts the navigation ball, so its destruction brings the count to 0 and triggers the
        // navigation failure check.
        _remainingPachinkoBalls = 1;
        _activePachinkoBall.GetComponent<TrajectorySimulation>().enabled = true;

        RemoveDamageReductionSlime();
    }

    /// <summary>
    /// Remove damage reduction slimes once per turn on first hit,
    /// this allows the effect to be reset immediately / before the pegboard
    /// has settled, while ensuring slimes can only be removed once per turn.
    /// </summary>
    private void RemoveDamageReductionSlime()
    {
        if (_hasRemovedDamageReductionSlimeThisTurn == false)
        {
            _hasRemovedDamageReductionSlimeThisTurn = true;
            _pegManager.RemoveSlimeTypeFromAllPegs(Peg.SlimeType.DamageReductionSlime);
            _pegManager.AddQueuedDamageReductionSlime();
        }
    }

    /// <summary>
    /// Sets up the orb's Attack, or the copied attack for a summoning circle, with AttackManager
    /// and the managers. RANDOM_STATUS_EFFECT_ON_HIT adds a component to that attack's object.
    /// </summary>
    private void InitializeAttack(GameObject ball)
    {
        Attack attack = ball.GetComponent<Attack>();

        //This logic is all in SummoningCirclePachinkoBall, relic ok to apply with regular orb.
        SummoningCirclePachinkoBall summContainer = ball.GetComponent<SummoningCirclePachinkoBall>();
        if (summContainer != null) { attack = summContainer.copiedOrbsAttack; }

        if (_relicManager.RelicEffectActive(RelicEffect.RANDOM_STATUS_EFFECT_ON_HIT))
        {
            attack.gameObject.AddComponent<AddRandomStatusEffectOnHit>();
        }

        _attackManager.Initialize(attack, _enemyManager, pegManager);
        // The attack origin is the player position plus the offset, reduced to x and y.
        Vector2 playerTransform = _playerTransform.position + _playerTransformOffset;
        attack.Initialize(playerTransform, _attackManager, _relicManager, _deckManager, _cruciballManager, _playerHealthController, _playerStatusEffectController);
    }

    /// <summary>
    /// Retrieve bomb damage, based on cruciball, as well as relics that can 
    /// adjust the damage.
    /// </summary>
    /// <returns></returns>
    private float GetBombDamage(bool rigged = false)
    {
        // Example: a regular bomb with the cruciball setting deals 40, plus 10 and 15 from both
        // relics for 65. A rigged bomb deals 150 + 25 = 175, doubled to 350 with ALL_BOMBS_RIGGED.
        float damage = (rigged) ? _baseRiggedBombDamage : _baseBombDamage;
        if (_cruciballManager.DecreasedBombDamage())
        {
            damage = (rigged) ? _cruciballRiggedBombDamage : _cruciballBombDamage;
        }

        if (_relicManager.AttemptUseRelic(RelicEffect.ADDITIONAL_BOMB_DAMAGE))
        {
            damage += 10;
        }
        if (_relicManager.AttemptUseRelic(RelicEffect.ADDITIONAL_BOMB_DAMAGE2))
        {
            damage += 15;
        }

        if(rigged && _relicManager.AttemptUseRelic(RelicEffect.ALL_BOMBS_RIGGED))
        {
            damage *= 2;
        }

        // Clamped so bomb damage is never negative.
        return Mathf.Max(damage, 0);
    }

    /// <summary>
    /// Subscribed only while the relic is active; each extra spawned enemy grants 10 Ballusion.
    /// </summary>
    private void OnAdditionalEnemySpawned(Enemy enemy)
    {
        if (_relicManager.AttemptUseRelic(RelicEffect.ADD_BALLUSION_WITH_SPAWNS))
        {
            _playerStatusEffectController.ApplyStatusEffect(new StatusEffect(StatusEffectType.Ballusion, 10));
        }
    }

    /// <summary>
    /// Static check that other code can call without a controller reference.
    /// </summary>
    public static bool AwaitingShotCompletion()
    {
        return _battleState == BattleState.AWAITING_SHOT_COMPLETION;
    }

    /// <summary>
    /// Instantiates a vine under the peg layout and gives it this controller and the player status
    /// controller.
    /// </summary>
    public GameObject CreateBramballVine()
    {
        GameObject vine = Instantiate(pegBoardBramballVine, _pegLayoutParent.transform);
        PegBoardBramballVine vineBehaviour = vine.GetComponent<PegBoardBramballVine>();
        vineBehaviour.battleController = this;
        vineBehaviour.playerStatusEffectController = _playerStatusEffectController;

        return vine;
    }

    public GameObject CreateFlyingCoinEffect()
    {
        return Instantiate(flyingCoinEffect);
    }

    /// <summary>
    /// Prefabs instantiated by CreateBramballVine and CreateFlyingCoinEffect.
    /// </summary>
    public GameObject pegBoardBramballVine;
    public GameObject flyingCoinEffect;

    /// <summary>
    /// A normal turn runs SHOULD_SPAWN, SPAWNING, AWAITING_SHOT, AWAITING_SHOT_COMPLETION,
    /// PRE_ATTACK_SPAWN_CHECK, optionally THROW_BOMBS, DO_ATTACK, ATTACKING,
    /// AWAITING_ENEMY_MOVEMENT, AWAITING_STATUS_EFFECT_ANIMATIONS and AWAITING_ENEMY_CLEANUP.
    /// AWAITING_POST_BATTLE_CONTROLLER and NAVIGATION_COMPLETE have no Update case.
    /// </summary>
    public enum BattleState
    {
        SHOULD_SPAWN,
        SPAWNING,
        AWAITING_SHOT,
        AWAITING_SHOT_COMPLETION,
        ATTACKING,
        THROW_BOMBS,
        AWAITING_ENEMY_MOVEMENT,
        AWAITING_ENEMY_CLEANUP,
        AWAITING_POST_BATTLE_CONTROLLER,
        NAVIGATION,
        NAVIGATION_COMPLETE,
        RELOAD_EFFECTS,
        RELOAD_CORE,
        PRE_ATTACK_SPAWN_CHECK,
        DO_ATTACK,
        AWAITING_STATUS_EFFECT_ANIMATIONS
    }

    public delegate void BattleEvent();
    /// <summary>
    /// These static events start as empty lambdas, so a plain Invoke does not throw while no
    /// listener is attached, as long as nothing assigns null.
    /// </summary>
    public static BattleEvent OnBattleStarted = () => { };
    public static BattleEvent OnBattleEnded = () => { };

    public delegate void CriticalHitActivated();
    /// <summary>
    /// Raised by ActivateCrit for each added crit, and by CheckForForcedCritical when a draw resets
    /// crits to zero.
    /// </summary>
    public static CriticalHitActivated onCriticalHitActivated = () => { };
    public static CriticalHitActivated onCriticalHitDeactivated = () => { };

    public delegate void RefreshPotionActivated();
    public static RefreshPotionActivated onRefreshPotionActivated = () => { };

    public delegate void PreRefreshActivated();
    public static PreRefreshActivated OnPreRefreshActivated = () => { };

    public delegate void UpdateBagOfOrangePegsTextEvent(float multiplier);
    /// <summary>
    /// Receives the scaling relic's current multiplier after setup, refreshes, attacks and every
    /// fourth peg activation.
    /// </summary>
    public static UpdateBagOfOrangePegsTextEvent UpdateBagOfOrangePegsText = (float a) => { };

    public delegate void PegboardEvent(Vector3 pos);
    /// <summary>
    /// Other code raises this to grant a basic peg at a position; OnEnable connects it to
    /// GrantAdditionalBasicPegSimple.
    /// </summary>
    public static PegboardEvent OnAdditionalBasicPegRequested = (Vector3 pos) => { };

    public delegate void ReloadStarted();
    public static ReloadStarted OnReloadStarted = () => { };

    public static System.Action OnBallCreationComplete = () => { };
    public static System.Action OnPlayerAttackComplete = () => { };
    public static System.Action OnTurnComplete = () => { };
    public static System.Action OnBombThrown = () => { };
    public static System.Action OnBombDetonated = () => { };
    public static System.Action OnAttackStarted = () => { };
    public static System.Action OnOrbDiscarded = () => { };
    public static System.Action OnVictory = () => { };
    public static System.Action OnVictoryPlayJingle = () => { };
    
    /// <summary>
    /// True from Awake until OnDisable, so other code can tell whether a battle is running.
    /// </summary>
    public static bool BattleActive = false;

    /// <summary>
    /// Re-broadcasts each self-damage health loss from this battle's player.
    /// </summary>
    public static PlayerHealthController.PlayerHealthEvent OnPlayerSelfDamageHealthLost = (float amount) => { };

    public delegate void PersistenceUpdate(int persistenceLevel);
    /// <summary>
    /// Raised at end of turn with the drawn orb's persist level minus one.
    /// </summary>
    public static PersistenceUpdate onOrbAttackEnded = (int persistenceLevel) => { };

    /// <summary>
    /// Number of self-damage health losses this battle, raised in HandlePlayerSelfDamageHealthLost.
    /// </summary>
    public int selfDamageCount = 0;
}
