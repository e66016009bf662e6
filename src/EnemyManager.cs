using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.AddressableAssets;
using Battle.Attacks;
using Battle.StatusEffects;
using Battle.Enemies;
using PeglinUtils;
using Relics;
using Data;
using Loading;
using Map;

/// <summary>
/// Class which manages an array of possible enemies that peg-o can interact with.
/// Adds them to the game, allows navigation of the array, and removes them from the scene
/// </summary>
public class EnemyManager : MonoBehaviour
{
    [Flags]
    public enum SlotType
    {
        GROUND = 1 << 0, // 1
        FLYING = 1 << 1, // 2
        STATIONARY = 1 << 2 //4
    }

    public class EnemySlot
    {
        public Enemy Enemy;
        public int Index;
        public Vector3 Position = Vector3.zero;

        public EnemySlot(Vector3 position, Enemy enemy, int index)
        {
            Position = position;
            Enemy = enemy;
            Index = index;
        }
    }

    public List<Enemy> Enemies = new List<Enemy>();

    [SerializeField] private int _debugNumberOfSlots = 7;
    [SerializeField] private float _flyingEnemiesHeight = 1f; // The height in the world flying enemies should sit at (should be above and between pegs)
    [SerializeField] private float _meleeRangeOffset = 1f;
    [SerializeField] private GameObject _rainbowSlimePrefab;
    [SerializeField] private bool _forceRainbowSpawnInEditor;
    private float _stationaryOffset = 1.3f;
    [SerializeField] private float _groundEnemiesHeight; // The height in the world ground based enemies should stop at (should be above the pegboard. Set in editor)

    // Slots for enemies
    private EnemySlot[] _groundSlots;
    private EnemySlot[] _flyingSlots;
    private EnemySlot[] _stationarySlots;
    private List<EnemySlot[]> _allSlots = new List<EnemySlot[]>();

    // The position the player will be in
    private Vector2 _playerPosition;

    public delegate void EnemyMoved(int fromSlot, int toSlot, Enemy enemy);
    public static EnemyMoved OnEnemyMoved;

    public GameObject cardDropAnimation;

    // The position the enemies will spawn at
    private Vector2 _spawnPosition;

    private int _ongoingVictoryBlockingOperations;

    private List<SpecialMovementEnemy> _specialMovementEnemies = new List<SpecialMovementEnemy>();

    #region GETTERS/SETTERS

    public int FlyingEnemyCount { get; protected set; }
    public int GroundEnemyCount { get; protected set; }

    public bool EnemiesActing { get; protected set; }

    public float groundEnemiesHeight { get { return _groundEnemiesHeight; } }
    public float flyingEnemiesHeight { get { return _flyingEnemiesHeight; } }

    public Vector2 playerPosition => _playerPosition;

    public int ongoingVictoryBlockingOperations => _ongoingVictoryBlockingOperations;
    #endregion GETTERS/SETTERS

    /// <summary>
    /// Initialize to a set number of max slots
    /// </summary>
    /// <param name="numberOfSlots"></param>
    public void Initialize(Vector2 playerPosition, Vector2 spawnPosition, int numberOfSlots, List<StarterSpawn> starterSpawns,
        StatusEffectData statusEffectData, RelicManager relicManager, float seededRainbowSlimeRoll, bool canSpawnRainbowSlime = true)
    {
        // If we don't have a number of slots set, make it the debug number instead
        int numSlots = numberOfSlots > 0 ? numberOfSlots : _debugNumberOfSlots;

        _groundSlots = new EnemySlot[numSlots];
        _flyingSlots = new EnemySlot[numSlots];
        _stationarySlots = new EnemySlot[numSlots];

        // _allSlots is appended to without being cleared. Calling Initialize again keeps the old
        // arrays ahead of the new ones.
        _allSlots.Add(_groundSlots);
        _allSlots.Add(_flyingSlots);
        _allSlots.Add(_stationarySlots);

        _playerPosition = playerPosition;
        _spawnPosition = spawnPosition;

        // Create the positions for the enemy slots
        GenerateSlots(_playerPosition, _spawnPosition, numSlots);

        // Add starter enemies last to take into account increasing SP
        AddStarterEnemies(starterSpawns, statusEffectData, relicManager, seededRainbowSlimeRoll, canSpawnRainbowSlime);
    }

    private void AddStarterEnemies(List<StarterSpawn> starterSpawns, StatusEffectData statusEffectData, RelicManager relicManager,
        float seededRainbowSlimeRoll, bool canSpawnRainbowSlime = true)
    {
        int healthBarIndex = 0;
        foreach (StarterSpawn starterEnemySpawn in starterSpawns)
        {
            Vector3 spawnPoint;
            bool isStationary = false;
            switch (starterEnemySpawn.spawnerType)
            {
                case WaveGroup.WaveType.STATIONARY:
                    if (starterEnemySpawn.slot >= _stationarySlots.Length)
                    {
                        Debug.LogWarning("Starter enemy was setup to spawn outside of slot index bounds, skipping...");
                        continue;
                    }

                    spawnPoint = GetSpawnPointForStationarySlot(starterEnemySpawn.slot);
                    isStationary = true;
                    break;
                case WaveGroup.WaveType.FLYING:
                    if (starterEnemySpawn.slot >= _flyingSlots.Length)
                    {
                        Debug.LogWarning("Starter enemy was setup to spawn outside of slot index bounds, skipping...");
                        continue;
                    }

                    spawnPoint = GetSpawnPointForFlyingSlot(starterEnemySpawn.slot);
                    break;
                case WaveGroup.WaveType.GROUND:
                    if (starterEnemySpawn.slot >= _groundSlots.Length)
                    {
                        Debug.LogWarning("Starter enemy was setup to spawn outside of slot index bounds, skipping...");
                        continue;
                    }

                    spawnPoint = GetSpawnPointForGroundSlot(starterEnemySpawn.slot);
                    break;
                // ALL and unknown types get no bounds check here. An out-of-range slot throws
                // instead of being skipped.
                case WaveGroup.WaveType.ALL:
                default:
                    spawnPoint = GetSpawnPointForGroundSlot(starterEnemySpawn.slot);
                    break;
            }

            // A broken entry stops the whole loop, so the remaining starter spawns and the rainbow
            // roll are skipped too.
            if (starterEnemySpawn.spawnData == null || starterEnemySpawn?.spawnData?.enemyAssetReference == null)
            {
                Debug.LogError("Incorrectly formatted starter spawns causing issues. Verify this battle's spawn config. Spawn data: " + starterEnemySpawn);
                return;
            }

            var enemyAssetReference = starterEnemySpawn.spawnData.enemyAssetReference;
            if (starterEnemySpawn.spawnData.randomizedAssets != null &&
                starterEnemySpawn.spawnData.randomizedAssets.Length > 0)
            {
                // select random enemy
                var randomIndex = UnityEngine.Random.Range(0, starterEnemySpawn.spawnData.randomizedAssets.Length);
                enemyAssetReference = starterEnemySpawn.spawnData.randomizedAssets[randomIndex];
            }

            // If the enemy prefab is preloaded, grab that prefab instead of instantiating the asset reference
            GameObject enemyPrefab;
            Enemy spawnedEnemy;
            string spawnedEnemyName;
            // Preloaded prefabs are keyed by the reference's RuntimeKey as a string. Otherwise the
            // asset is instantiated through Addressables and WaitForCompletion blocks until it is
            // ready.
            if (AssetLoading.Instance.EnemyPrefabs.TryGetValue(enemyAssetReference.RuntimeKey.ToString(),
                out enemyPrefab))
            {
                spawnedEnemyName = enemyPrefab.name;
                spawnedEnemy = Instantiate(enemyPrefab, spawnPoint, Quaternion.identity, transform)?.GetComponentInChildren<Enemy>();
            }
            else
            {
                var asyncEnemy = enemyAssetReference
                    .InstantiateAsync(spawnPoint, Quaternion.identity, transform);
                var spawnedObject = asyncEnemy.WaitForCompletion();
                spawnedEnemyName = spawnedObject.name;
                spawnedEnemy = spawnedObject.GetComponent<Enemy>();
            }

            // Like a broken entry, a missing Enemy component also stops spawning for the rest of
            // the list.
            if (spawnedEnemy == null)
            {
                Debug.LogError("Incorrectly formatted starter spawns causing issues. Verify this battle's spawn config." + starterEnemySpawn);
                return;
            }

            // register health bars with indices - default to index order but
            // specify comes from the boss´s health bar
            if (spawnedEnemy.HealthBarObj == null)
            {
                spawnedEnemy.currentBossIconIndex = healthBarIndex++;
            }


            spawnedEnemy.Initialize(statusEffectData, this, relicManager, spawnedEnemyName);

            // Add enemy in the correct slot
            if (isStationary)
            {
                AddStationaryEnemy(spawnedEnemy, starterEnemySpawn.slot);
            }
            else
            {
                // Spawn enemy based on type
                AddEnemy(spawnedEnemy, starterEnemySpawn.slot, starterEnemySpawn.spawnerType == WaveGroup.WaveType.FLYING);
            }
        }

        if (canSpawnRainbowSlime)
        {
            // At start of the game, there will be a small chance for the rainbow slime to spawn.
            if (seededRainbowSlimeRoll <= 0.02f || (Application.isEditor && _forceRainbowSpawnInEditor))
            {
                // Outside the editor, later acts start the search further back: act 2 at slot 3,
                // act 3 at slot 5, and other acts at slot 1. In the editor the act is ignored and
                // slot 1 is always used.
                int startingGroundSlot = 1;
                if (!Application.isEditor)
                {
                    switch (MapController.instance.Act)
                    {
                        case 2:
                            startingGroundSlot = 3;
                            break;
                        case 3:
                            startingGroundSlot = 5;
                            break;
                        default:
                            startingGroundSlot = 1;
                            break;
                    }
                }

                // The bonus enemy takes the first empty ground slot from the starting slot onward.
                // If none is empty, or the starting slot is past the array, nothing spawns.
                for (int i = startingGroundSlot; i < _groundSlots.Length; i++)
                {
                    if (_groundSlots[i].Enemy == null)
                    {
                        // Just create the regular enemy, but at this moment it gets overwritten with the rainbow
                        Enemy enemy = Instantiate(_rainbowSlimePrefab, GetSpawnPointForGroundSlot(i), Quaternion.identity, transform)?.GetComponentInChildren<Enemy>();
                        if (enemy != null)
                        {
                            enemy.Initialize(statusEffectData, this, relicManager, _rainbowSlimePrefab.name);
                            AddEnemy(enemy, i);
                            return;
                        }
                    }
                }
            }
        }
    }

    private void GenerateSlots(Vector2 playerPosition, Vector2 spawnPosition, int numberOfSlots)
    {
        // Determine the difference in x
        float xDelta = Mathf.Abs(playerPosition.x - spawnPosition.x);

        // Evenly divide the slots across the x values
        float slotWidth = xDelta / numberOfSlots;

        // Which direction the enemies will move in
        int xDirection = playerPosition.x < spawnPosition.x ? 1 : -1;

        // Loop through and create all our slots
        for (int i = 0; i < numberOfSlots; ++i)
        {
            // Determine the x position based on our player position, the detla above, the slot width, and direction
            // Note the direction is where peg-o is compared to the enemies spawn point (i.e. if left is pego -1 / right is pego 1)
            float xPos = playerPosition.x + _meleeRangeOffset * xDirection + (slotWidth * i * xDirection);
            Vector2 slotGroundPosition = new Vector2(xPos, _groundEnemiesHeight);
            Vector2 slotFlyingPosition = new Vector2(xPos, _flyingEnemiesHeight);
            Vector2 slotStationaryPosition = new Vector2(xPos + _stationaryOffset, _groundEnemiesHeight);

            // Create all slots
            _groundSlots[i] = new EnemySlot(slotGroundPosition, null, i);
            _flyingSlots[i] = new EnemySlot(slotFlyingPosition, null, i);
            _stationarySlots[i] = new EnemySlot(slotStationaryPosition, null, i);
        }
    }

    /// <summary>
    /// Draw debug slots in editor
    /// </summary>
    private void OnDrawGizmos()
    {
        // Draw slots
        if (_groundSlots != null && _groundSlots.Length > 0)
        {
            for (int i = 0; i < _groundSlots.Length; ++i)
            {
                Gizmos.color = Color.blue;
                Gizmos.DrawCube(_groundSlots[i].Position, Vector2.one * 0.5f);
            }
        }

        // Draw peg-o position
        Gizmos.color = Color.red;
        Gizmos.DrawCube(_playerPosition + new Vector2(_meleeRangeOffset, 0), Vector2.one * 0.5f);
    }

    public void AddEnemy(Enemy enemy, int atSlot = -1, bool isFlyingOverride = false)
    {
        // This registration happens before the overwrite check, so a rejected add still leaves the
        // enemy in the special-movement list.
        if (enemy is SpecialMovementEnemy)
            _specialMovementEnemies.Add(enemy as SpecialMovementEnemy);

        // A negative atSlot means the back slot, which is the spawn point. The flying override
        // also marks the enemy as flying for good, so later counts and removals treat it as
        // flying.
        var enemySlot = (enemy.IsFlying || isFlyingOverride)
            ? (atSlot >= 0 ? _flyingSlots[atSlot] : _flyingSlots[_flyingSlots.Length - 1])
            : (atSlot >= 0 ? _groundSlots[atSlot] : _groundSlots[_groundSlots.Length - 1]);

        if (enemy.IsFlying || isFlyingOverride) {
            enemy.enemyTypes |= Enemy.EnemyType.Flying;
            enemy.IsFlying = true;
        }

        // this should be enforced and fixed when encountered.
        // nothing should override an existing current slot occupant.
        if (enemySlot.Enemy != null)
        {
            Debug.LogError("EnemyManager::AddEnemy(): Attempted to overwrite existing enemy! " + enemySlot.Enemy.name);
            return;
        }

        enemySlot.Enemy = enemy;
        Enemies.Add(enemy);

        if (enemy.IsFlying)
        {
            FlyingEnemyCount++;
        }
        else
        {
            GroundEnemyCount++;
        }
    }

    /// <summary>
    /// Results from each selected row are concatenated, so the array can hold nulls, and with
    /// several flags it holds one block per row.
    /// </summary>
    public Enemy[] GetSplashRangeEnemies(Enemy enemy, int range, AoeAttack.AoeType aoeType, SlotType slotType)
    {
        List<Enemy> splashRangeEnemies = new List<Enemy>();

        // Find the enemies index
        bool isStationary;
        int index = GetSlotIndexForEnemy(enemy, out isStationary);

        if (slotType.HasFlag(SlotType.GROUND))
        {
            splashRangeEnemies.AddRange(GetSplashRangeForSlot(index, _groundSlots, range, aoeType, isStationary));
        }

        if (slotType.HasFlag(SlotType.FLYING))
        {
            splashRangeEnemies.AddRange(GetSplashRangeForSlot(index, _flyingSlots, range, aoeType, isStationary));
        }

        if (slotType.HasFlag(SlotType.STATIONARY))
        {
            splashRangeEnemies.AddRange(GetSplashRangeForSlot(index, _stationarySlots, range, aoeType, isStationary));
        }

        return splashRangeEnemies.ToArray();
    }

    /// <summary>
    /// The index comes from the target's own row but is used on every requested row. So a splash on
    /// another row hits the same column. An index of -1, for a target in no slot, is not handled
    /// here.
    /// </summary>
    private Enemy[] GetSplashRangeForSlot(int index, EnemySlot[] slots, int range, AoeAttack.AoeType aoeType, bool stationaryTarget = false)
    {
        // Gather enemies in range and return that array
        Enemy[] enemies = new Enemy[aoeType == AoeAttack.AoeType.BOTH ? 1 + range * 2 : 1 + range];

        if (aoeType == AoeAttack.AoeType.BOTH)
        {
            // Range is clamped to the array, so near the edges fewer than 1 + 2 * range slots are
            // read. The leftover entries of the returned array stay null, and callers must skip
            // nulls.
            int startingIndex = Mathf.Clamp(index - range, 0, slots.Length - 1);
            int endingIndex = Mathf.Clamp(index + range, 0, slots.Length - 1);

            // For a stationary target, the near edge is pulled one slot toward the target when the
            // ground or flying slot just beyond that edge is occupied. Mathf.Clamp keeps
            // startingIndex from passing the target's index.
            if (startingIndex < slots.Length - 2 && stationaryTarget)
            {
                if (_groundSlots[startingIndex + 1].Enemy != null || _flyingSlots[startingIndex + 1].Enemy != null)
                {
                    startingIndex = Mathf.Clamp(startingIndex + 1, startingIndex, index);
                }
            }

            // For the stationary row only, the far edge is pulled back by one when the ground or
            // flying slot at that edge is occupied. The clamp keeps it from falling below the
            // target's index.
            if (slots == _stationarySlots && stationaryTarget && endingIndex >= 0)
            {
                if (_groundSlots[endingIndex].Enemy != null || _flyingSlots[endingIndex].Enemy != null)
                {
                    endingIndex = Mathf.Clamp(endingIndex - 1, index, endingIndex);
                }
            }

            int enemyIndex = 0;
            for (int i = startingIndex; i <= endingIndex; ++i)
            {
                enemies[enemyIndex] = slots[i].Enemy;
                enemyIndex++;
            }
        }
        else if (aoeType == AoeAttack.AoeType.BEHIND)
        {
            int endingIndex = Mathf.Clamp(index + range, 0, slots.Length - 1);
            int enemyIndex = 0;

            for (int i = index; i <= endingIndex; ++i)
            {
                enemies[enemyIndex] = slots[i].Enemy;
                enemyIndex++;
            }
        }

        return enemies;
    }

    public int GetSlotIndexForGroundEnemy(Enemy enemy)
    {
        for (int i = 0; i < _groundSlots.Length; i++)
        {
            if (_groundSlots[i].Enemy == enemy)
            {
                return i;
            }
        }
        return -1;
    }

    public int GetSlotIndexForFlyingEnemy(Enemy enemy)
    {
        for (int i = 0; i < _flyingSlots.Length; i++)
        {
            if (_flyingSlots[i] != null && _flyingSlots[i].Enemy == enemy)
            {
                return i;
            }
        }
        return -1;
    }

    public int GetSlotIndexForEnemy(Enemy enemy, out bool isStationary)
    {
        isStationary = false;
        for (int i = 0; i < _groundSlots.Length; i++)
        {
            if (_groundSlots[i].Enemy == enemy)
            {
                return i;
            }
        }

        for (int i = 0; i < _flyingSlots.Length; i++)
        {
            if (_flyingSlots[i].Enemy == enemy)
            {
                return i;
            }
        }

        for (int i = 0; i < _stationarySlots.Length; i++)
        {
            if (_stationarySlots[i].Enemy == enemy)
            {
                isStationary = true;
                return i;
            }
        }

        return -1;
    }

    public Enemy GetFlyingEnemyAtSlot(int index)
    {
        return _flyingSlots[index].Enemy;
    }

    public Enemy GetGroundEnemyAtSlot(int index)
    {
        return _groundSlots[index].Enemy;
    }

    public Enemy GetStationaryEnemyAtSlot(int index)
    {
        return _stationarySlots[index].Enemy;
    }

    public void AddStationaryEnemy(Enemy enemy, int slot)
    {
        if (enemy is SpecialMovementEnemy)
            _specialMovementEnemies.Add(enemy as SpecialMovementEnemy);

        if (_stationarySlots[slot].Enemy != null)
        {
            Debug.LogError("EnemyManager::AddEnemy(): Attempted to overwrite enemy in stationary slot " + slot.ToString());
            return;
        }

        _stationarySlots[slot].Enemy = enemy;
        Enemies.Add(enemy);

        // Stationary enemies are counted with ground enemies, and RemoveEnemyFromSlots decrements
        // the same counter.
        GroundEnemyCount++;
    }

    public void RemoveEnemy(Enemy enemy)
    {
        if (enemy is SpecialMovementEnemy)
            _specialMovementEnemies.Remove(enemy as SpecialMovementEnemy);

        // Rows are searched in the order ground, flying, stationary. The search stops at the first
        // row that held the enemy, so only one slot is cleared.
        foreach (var slot in _allSlots)
        {
            // If this enemy is ded
            if (RemoveEnemyFromSlots(enemy, slot))
            {
                return;
            }
        }
    }

    private bool RemoveEnemyFromSlots(Enemy enemy, EnemySlot[] slots)
    {
        // Components are looked up before the slot scan, so this runs once per row passed in from
        // RemoveEnemy.
        var childEnemy = enemy.GetComponent<SpawnEnemyOnDeath>();
        var effectPlayerOnDeath = enemy.GetComponent<EffectPlayerOnDeath>();

        foreach (EnemySlot slot in slots)
        {
            // If this enemy is ded
            if (slot.Enemy == enemy)
            {
                // Set it to null
                slot.Enemy = null;

                // remove them from the enemies list
                Enemies.Remove(enemy);

                if (effectPlayerOnDeath != null)
                {
                    // find player status effect controller
                    FindObjectOfType<PlayerStatusEffectController>().ApplyStatusEffects(effectPlayerOnDeath.effects);
                }

                // ideally, spawn the next wave of enemies if this one has a child.
                if (childEnemy != null)
                {
                    // spawn enemy in same slot it died in if shrooms isn't already ded
                    if (!GetStationaryEnemyAtSlot(slot.Index))
                    {
                        // The spawned enemy goes into the stationary row at the dead enemy's
                        // column index. It is positioned at the dead enemy's slot position, not at
                        // the stationary slot position.
                        Enemy mommyEnemy = Instantiate(childEnemy.enemyPrefabToSpawn, slot.Position, Quaternion.identity).GetComponent<Enemy>();
                        mommyEnemy.Initialize(enemy.GetComponentInChildren<StatusEffectIconManager>().EffectData, this, enemy.relicManager, childEnemy.enemyPrefabToSpawn.name);
                        AddStationaryEnemy(mommyEnemy, slot.Index);
                    }

                    // destroy the OG guy.
                    return true;
                }

                // Decrement our enemy count
                if (enemy.IsFlying)
                {
                    FlyingEnemyCount--;
                }
                else
                {
                    GroundEnemyCount--;
                }

                // Break out early
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Due to the way enemies are displaced from their current slot, we need to check
    /// the very last spot directly instead of iterating
    /// </summary>
    /// <returns></returns>
    public bool IsGroundSpawnPointClear()
    {
        // Check the last ground element since it will be at the spawn point
        return _groundSlots[_groundSlots.Length - 1].Enemy == null;
    }

    public bool IsFlyingSpawnPointClear()
    {
        // Check the last flying element since it will be at the spawn point
        return _flyingSlots[_flyingSlots.Length - 1].Enemy == null;
    }

    public bool IsFlyingSlotClear(int slot)
    {
        return (slot >= 0) && (slot < _flyingSlots.Length) && _flyingSlots[slot].Enemy == null;
    }

    public bool IsGroundSlotClear(int slot)
    {
        return (slot >= 0) && (slot < _groundSlots.Length) && _groundSlots[slot].Enemy == null;
    }

    public bool IsStationarySlotClear(int slot)
    {
        // Only the upper bound is checked. A negative slot throws.
        if (slot >= _stationarySlots.Length)
        {
            Debug.LogError($"Attempting to place a stationary enemy in slot {slot} when array is only size {_stationarySlots.Length}.");
            return false;
        }
        return _stationarySlots[slot].Enemy == null;
    }

    public Vector3 GetGroundSpawnPoint()
    {
        // In this case, return the last element as that will be the spawn point
        return _groundSlots[_groundSlots.Length - 1].Position;
    }

    public Vector3 GetFlyingSpawnPoint()
    {
        // In this case, return the last element as that will be the spawn point
        return _flyingSlots[_flyingSlots.Length - 1].Position;
    }

    public Vector3 GetSpawnPointForGroundSlot(int slot)
    {
        return _groundSlots[slot].Position;
    }

    public Vector3 GetSpawnPointForStationarySlot(int slot)
    {
        if (slot >= 0 && slot < _stationarySlots.Length)
        {
            return _stationarySlots[slot].Position;
        }

        Debug.LogError("EnemyManager::GetSpawnPointForStationarySlot(): Slot requested was out of bounds, returning last slot position");
        return _stationarySlots[_stationarySlots.Length - 1].Position;
    }

    public Vector3 GetSpawnPointForFlyingSlot(int slot)
    {
        return _flyingSlots[slot].Position;
    }

    public void TakeTurns()
    {
        StartCoroutine(ResolveEnemyTurns());
    }

    public void TickStatusEffects()
    {
        StartCoroutine(ResolveStatusEffects());
    }

    public SlotType GetSlotForEnemy(Enemy enemy)
    {
        foreach (var slot in _groundSlots)
        {
            if (slot.Enemy == enemy)
            {
                return SlotType.GROUND;
            }
        }

        foreach (var slot in _flyingSlots)
        {
            if (slot.Enemy == enemy)
            {
                return SlotType.FLYING;
            }
        }

        foreach (var slot in _stationarySlots)
        {
            if (slot.Enemy == enemy)
            {
                return SlotType.STATIONARY;
            }
        }

        // we should always find it, but just in case
        return SlotType.GROUND;
    }

    public Vector3 MoveEnemyToFarthestEmptyGroundSlot(Enemy enemy)
    {
        int currentSlotIndex = -1;
        for (int i = 0; i < _groundSlots.Length; i++)
        {
            if (enemy == _groundSlots[i].Enemy)
            {
                currentSlotIndex = i;
                break;
            }
        }

        // Returning Vector3.zero here cannot be told apart from a real slot at the origin.
        if (currentSlotIndex == -1)
        {
            Debug.LogWarning("EnemyManager::MoveEnemyToFarthestEmptyGroundSlot(): Asked to move enemy that is not in our slots");
            return Vector3.zero;
        }

        int farthestEmptySlotIndex = GetFarthestEmptyGroundSlot(currentSlotIndex);

        if (farthestEmptySlotIndex >= 0)
        {
            // A -1 result leaves the enemy where it is and returns its current position. The
            // caller is not told whether it moved.
            _groundSlots[currentSlotIndex].Enemy = null;
            _groundSlots[farthestEmptySlotIndex].Enemy = enemy;

            return _groundSlots[farthestEmptySlotIndex].Position;
        }
        else
        {
            return _groundSlots[currentSlotIndex].Position;
        }
    }

    public bool EnemiesAnimating()
    {
        foreach (Enemy enemy in Enemies)
        {
            if (enemy.CurrentlyActing || enemy.queuedAnimations.Count > 0)
            {
                return true;
            }
        }
        return false;
    }

    public bool AllValidEnemiesDead()
    {
        CleanupDeadEnemies();

        // Enemies flagged ignoreForVictoryCheck do not block victory. An empty list counts as won.
        for (int i = 0; i < Enemies.Count; i++)
        {
            if (!Enemies[i].ignoreForVictoryCheck)
            {
                // A valid enemy is alive
                return false;
            }
        }

        // No valid enemies are alive
        return true;
    }

    public void CleanupDeadEnemies()
    {
        List<Enemy> enemiesToRemove = new List<Enemy>();
        foreach (Enemy enemy in Enemies)
        {
            // Only enemies that are active and at exactly zero health are removed. Removal is
            // collected into a separate list first, because ForceDestruction may change Enemies
            // while it is being iterated.
            if (enemy.gameObject.activeInHierarchy && enemy.CurrentHealth == 0)
            {
                enemiesToRemove.Add(enemy);
            }
        }
        foreach (Enemy enemyToRemove in enemiesToRemove)
        {
            enemyToRemove.ForceDestruction();
        }
    }

    private int GetFarthestEmptyGroundSlot(int minSlot)
    {
        // Starts at Length - 2, so the back slot, which is the spawn point, is never chosen. The
        // search then runs down to and including minSlot.
        for (int i = _groundSlots.Length - 2; i >= minSlot; i--)
        {
            if (_groundSlots[i].Enemy == null)
            {
                return i;
            }
        }
        return -1;
    }

    /// <summary>
    /// Begin going through enemies in both ground and flying slot arrays and 
    /// </summary>
    private IEnumerator ResolveEnemyTurns()
    {
        EnemiesActing = true;

        foreach (SpecialMovementEnemy e in _specialMovementEnemies)
        {
            e.StartSpecialMove(_groundSlots, _flyingSlots);
        }

        bool anySpecialEnemiesMoving = true;
        if (_specialMovementEnemies.Count > 0)
        {
            // All special-movement enemies start moving together. Normal turns wait until none of
            // them is moving, checked once per frame.
            while (anySpecialEnemiesMoving)
            {
                anySpecialEnemiesMoving = false;
                foreach (SpecialMovementEnemy e in _specialMovementEnemies)
                {
                    if (e.isMoving)
                    {
                        anySpecialEnemiesMoving = true;
                        break;
                    }
                }

                yield return null;
            }
        }

        // loop through slots and have enemies decide actions.  Wait until next slot encountered 
        // to proceed (i.e. wait for movement before attacking again).
        for (int i = 0; i < _groundSlots.Length; i++)
        {
            // For each ground slot, have enemy start taking actions, wait if it is currently acting (i.e. movement or announcing an attack)
            Enemy groundEnemy = TellEnemyToTakeAction(_groundSlots, i);

            // Wait for the ground enemy to take its action
            while (groundEnemy != null && groundEnemy.CurrentlyActing)
            {
                yield return WaitObjectAllocator.waitForEndOfFrame;
            }

            // Repeat the process for flying enemies
            Enemy flyingEnemy = TellEnemyToTakeAction(_flyingSlots, i);

            while (flyingEnemy != null && flyingEnemy.CurrentlyActing)
            {
                yield return WaitObjectAllocator.waitForEndOfFrame;
            }

            Enemy stationaryEnemy = TellEnemyToTakeAction(_stationarySlots, i);

            while (stationaryEnemy != null && stationaryEnemy.CurrentlyActing)
            {
                yield return WaitObjectAllocator.waitForEndOfFrame;
            }
        }

        EnemiesActing = false;
    }

    private IEnumerator ResolveStatusEffects()
    {
        EnemiesActing = true;
        List<Enemy> enemiesActing = new List<Enemy>();

        foreach (Enemy enemy in Enemies)
        {
            if (enemy.ResolveStatusEffects())
            {
                enemiesActing.Add(enemy);
            }
        }

        // EnemiesActing stays true until every enemy that started resolving status effects has
        // finished acting. It is checked at least one frame after the start.
        while (EnemiesActing)
        {
            bool enemiesAnimating = false;
            foreach (Enemy enemy in enemiesActing)
            {
                if (enemy.CurrentlyActing)
                {
                    enemiesAnimating = true;
                }
            }
            EnemiesActing = enemiesAnimating;
            yield return WaitObjectAllocator.waitForEndOfFrame;
        }
    }

    /// <summary>
    /// Pick which enemy, if any, is present in a given slot and tell it to take its turn.
    /// </summary>
    /// <param name="slots"></param>
    /// <param name="slotIndex"></param>
    private Enemy TellEnemyToTakeAction(EnemySlot[] slots, int slotIndex)
    {
        Enemy enemy = slots[slotIndex].Enemy;

        // shortcut out if no enemies
        if (enemy == null)
        {
            return null;
        }

        // If the enemy has actions to take before the moves and attacks turn
        enemy.PreMoveTurnAction();

        // Slot indices are 0-based but attack ranges are 1-based, so slot 0 needs range 1, slot 2
        // needs range 3.
        int attackRange = slotIndex + 1; // 1-indexed

        // if we're at the front of our formation...
        if (slotIndex == 0 && !enemy.IsOnlyRanged)
        {
            // we have no choice but to attack
            enemy.Attack(attackRange, _playerPosition);
        }
        // if we aren't at front, need to check if we have move and attack out of range
        else if (IsInAttackRange(slotIndex, enemy.AttackRange) &&
                // Can attack if there is a slot in front OR the enemy can attack over the player (ie 'moveAndShoot', 'rangeOverMelee')
                (slots[0].Enemy != null || enemy.RangeOverMelee))
        {
            enemy.Attack(attackRange, _playerPosition);
        }
        else if (enemy.IsOnlyRanged)
        {
            // doesn't move and just noodles around randomly
            enemy.Attack(attackRange, _playerPosition);
        }
        // otherwise, it's movin time.
        else
        {
            int newSlotIndex;

            if (enemy.FreeMovement)
            {
                newSlotIndex = CalculateFreeMovement(slots, slotIndex, enemy.MaxMovement);
            }
            else
            {
                newSlotIndex = CalculateMovement(slots, slotIndex, enemy.defaultMovement, enemy.MaxMovement);
            }

            // The slot arrays are updated only after Move reports success. On failure the enemy
            // stays in its old slot and no move event fires.
            if (newSlotIndex != slotIndex)
            {
                if (enemy.Move(slots[newSlotIndex].Position, newSlotIndex))
                {
                    // Fill the new slot before clearing the old one. This order is safe because
                    // newSlotIndex differs from slotIndex here.
                    slots[newSlotIndex].Enemy = enemy;
                    slots[slotIndex].Enemy = null;

                    // Invoke event when sucessful
                    OnEnemyMoved?.Invoke(slotIndex, newSlotIndex, enemy);
                }
            }
            else
            {
                // Cast to grab this variable, have to get this way since we are trying to reference walk enemy from the base enemy class
                bool isMoveAndShootEnemy = false;
                WalkEnemy walkEnemy = enemy as WalkEnemy;
                if (walkEnemy != null)
                {
                    isMoveAndShootEnemy = walkEnemy.MoveAndShoot;
                }

                if (isMoveAndShootEnemy)
                {
                    walkEnemy.DoMoveAndShootAttack();
                }
            }
        }

        return enemy;
    }

    /// <summary>
    /// Generic move computing loop, used both for default and max moves.
    /// </summary>
    /// <param name="slots"></param>
    /// <param name="slot"></param>
    /// <param name="defaultMove"></param>
    /// <param name="maxMove"></param>
    /// <returns></returns>
    private int CalculateMovement(EnemySlot[] slots, int slot, int defaultMove, int maxMove)
    {
        // Check default move value first
        if (slot == 0)
        {
            return 0;
        }

        // Tries the farthest forward step within defaultMove first, then shorter steps. Example:
        // slot 4, defaultMove 2 checks slot 2, then slot 3.
        for (int i = Math.Min(slot, defaultMove); i > 0; --i)
        {
            if (slots[slot - i].Enemy == null)
            {
                return slot - i;
            }
        }

        // If same spot, check the max move value
        maxMove = Math.Min(slot, maxMove);
        if (maxMove > defaultMove)
        {
            for (int i = defaultMove + 1; i <= maxMove; ++i)
            {
                if (slots[slot - (i)].Enemy == null)
                {
                    return slot - (i);
                }
            }
        }

        // Returning the current slot means no empty slot was reachable. TellEnemyToTakeAction
        // treats this as "did not move".
        return slot;
    }

    /// <summary>
    /// Run from the enemies position and go backwards until you either get max movement away or hit an empty slot
    /// </summary>
    /// <param name="slots"></param>
    /// <param name="slot"></param>
    /// <returns></returns>
    private int CalculateFreeMovement(EnemySlot[] slots, int currentSlot, int enemyMovementSpeed)
    {
        // check first slot, they are unable to move if they are in the first position
        if (currentSlot == 0)
        {
            return 0;
        }

        // Run through slots less than current until you get none, out of bounds, or exceed movement
        for (int i = 0; i <= currentSlot; i++)
        {
            // Skip slots beyond max movement OR out of bounds
            if (currentSlot - i > enemyMovementSpeed || currentSlot - i < 0)
                continue;

            // If there is no enemy at the slot, return that index
            if (slots[i].Enemy == null)
                return i;
        }

        return currentSlot;
    }

    private bool IsInAttackRange(int slot, int attackRange)
    {
        // Attack range is 1-indexed
        return slot + 1 <= attackRange;
    }

    public int NumDamagedEnemies()
    {
        int count = 0;
        foreach(Enemy enemy in Enemies)
        {
            if(enemy.CurrentHealth < enemy.StartingHealth && enemy.CanBeHealed)
            {
                count++;
            }
        }
        return count;
    }

    /// <summary>
    /// Each Create must be matched by exactly one Resolve or WaitAndResolveVictoryBlocker, or the
    /// counter stays off.
    /// </summary>
    public void CreateVictoryBlockingOperation()
    {
        _ongoingVictoryBlockingOperations++;
    }

    public void ResolveVictoryBlockingOperation()
    {
        _ongoingVictoryBlockingOperations--;
    }

    public IEnumerator WaitAndResolveVictoryBlocker(float delay)
    {
        yield return new WaitForSeconds(delay);
        _ongoingVictoryBlockingOperations--;
    }
}
