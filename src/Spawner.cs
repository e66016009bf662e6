/*
 * Runs one spawn point's list of waves. Spawn is called once per turn and picks a due wave whose
 * spawn point is clear. Update then moves through SPAWNING_START, ENEMY_SPAWNING and SPAWNING_END
 * back to IDLE, waiting on the spawn point's animator through AnimationEnded and on the enemy's
 * spawn-animation callback. Initialize must run first to supply the waves and managers. Enemy
 * prefabs are cached in AssetLoading's dictionary by addressable runtime key and loaded
 * synchronously on a miss, and the virtual CanSpawn and SpawnEnemyObject let the stationary
 * subclass place enemies in slots.
 */
using System.Collections.Generic;
using Battle.Enemies;
using System;
using Battle.StatusEffects;
using Data;
using Loading;
using Relics;
using UnityEngine;
using UnityEngine.AddressableAssets;

public class Spawner : MonoBehaviour
{
    [Header("Scene Elements")] public Transform SpawnPointPosition;
    protected RelicManager _relicManager;
    protected Animator _animator;
    protected StatusEffectData _statusEffectData;

    protected SpawnerState _spawnerState = SpawnerState.IDLE;
    protected SpawnData _currentSpawnData;
    protected Enemy _currentEnemy;
    protected EnemyManager _enemyManager;
    protected Battle.EnemyInfoManager _enemyInfoManager;
    /// <summary>
    /// Starts at 0 and is compared with each wave's turnNumber; it advances on each Spawn call that
    /// spawns or finds nothing due.
    /// </summary>
    protected int _currentTurn;
    /// <summary>
    /// Set by AnimationEnded, or by PlayAnimation when the requested trigger does not exist.
    /// </summary>
    protected bool _currentAnimationEnded;

    protected enum SpawnerState
    {
        IDLE,
        SPAWNING_START,
        ENEMY_SPAWNING,
        SPAWNING_END
    }

    protected List<Enemy> _enemies = new();
    protected List<WaveData> _upcomingSpawns = new();

    public delegate void AdditionalEnemySpanwed(Enemy enemy);
    public static AdditionalEnemySpanwed OnAdditionalEnemySpawned = (e) => { };

    public void Initialize(WaveData[] spawns, EnemyManager enemyManager, StatusEffectData statusEffectData,
        RelicManager relicManager, Battle.EnemyInfoManager enemyInfoManager)
    {
        // The Animator is optional; without one, every animation wait counts as finished.
        _animator = GetComponent<Animator>();

        // AddRange appends to the spawner's own list, so calling Initialize twice accumulates
        // waves.
        _upcomingSpawns.AddRange(spawns);

        _enemyManager = enemyManager;

        _statusEffectData = statusEffectData;

        _relicManager = relicManager;

        _enemyInfoManager = enemyInfoManager;
    }

    private void Update()
    {
        HandleCurrentSpawnState();
    }

    public bool IsSpawning()
    {
        return _spawnerState != SpawnerState.IDLE;
    }

    public void Spawn(bool force = false)
    {
        // A spawn already in progress keeps its data and state.
        if (IsSpawning()) return;
        _currentSpawnData = null;
        // newTurn and missedWave track the earliest not-yet-due wave, used only by a forced spawn.
        var newTurn = int.MaxValue;
        WaveData missedWave = null;
        // The first due wave in list order wins, not the one with the lowest turnNumber.
        foreach (var wave in _upcomingSpawns)
        {
            if (_currentTurn >= wave.turnNumber)
            {
                _currentSpawnData = wave.spawnData;
                // A blocked due wave leaves _currentSpawnData set but the state IDLE and the turn
                // unchanged, so it is retried on the next call without using up a turn.
                if (!CanSpawn(_currentSpawnData)) break;
                _spawnerState = SpawnerState.SPAWNING_START;
                // The break right after removal ends the enumeration before the modified list is
                // iterated again.
                _upcomingSpawns.Remove(wave);
                PlayAnimation(_currentSpawnData.SpawnPointInitialAnimationTrigger);
                _currentTurn++;
                break;
            }
            if (wave.turnNumber < newTurn)
            {
                newTurn = wave.turnNumber;
                missedWave = wave;
            }
        }
        // With nothing due, the turn still advances. A wave at turn 3 is checked at turns 0, 1 and
        // 2, then spawns on the fourth call.
        if (_currentSpawnData == null && !force)
        {
            _spawnerState = SpawnerState.IDLE;
            _currentTurn++;
            return;
        }
        // A forced spawn jumps the turn to the earliest waiting wave and starts it early. This is
        // skipped when a due wave was found but blocked.
        if (_currentSpawnData == null && missedWave != null && force && CanSpawn(missedWave.spawnData))
        {
            _currentTurn = newTurn;
            _currentSpawnData = missedWave.spawnData;
            PlayAnimation(_currentSpawnData.SpawnPointInitialAnimationTrigger);
            _upcomingSpawns.Remove(missedWave);
            _spawnerState = SpawnerState.SPAWNING_START;
        }
    }

    protected virtual bool CanSpawn(SpawnData spawnData)
    {
        if (IsSpawning()) return false;
        
        // Loads and caches the prefab on a miss, so the position checks below can inspect its
        // Enemy component.
        var key = spawnData.enemyAssetReference.RuntimeKey.ToString();
        if (!AssetLoading.Instance.EnemyPrefabs.ContainsKey(key))
        {
            AssetLoading.Instance.EnemyPrefabs.Add(key, spawnData.enemyAssetReference.LoadAssetAsync<GameObject>().WaitForCompletion());
        }
        var enemyObject = AssetLoading.Instance.EnemyPrefabs[key].GetComponent<Enemy>();
        if (enemyObject != null)
        {
            // Flying enemies need both the flying and the ground point clear; a prefab without an
            // Enemy component always passes.
            if (enemyObject.IsFlying && !_enemyManager.IsFlyingSpawnPointClear())
            { 
                return false;
            }
            if (!_enemyManager.IsGroundSpawnPointClear()) 
            {
                return false;
            }
        }
        
        return true;
    }

    private void HandleCurrentSpawnState()
    {
        // Without spawn data the spawner is forced back to IDLE every frame.
        if (_currentSpawnData == null)
        {
            _spawnerState = SpawnerState.IDLE;
            return;
        }

        switch (_spawnerState)
        {
            case SpawnerState.SPAWNING_START:

                // Waits for the spawn point's initial animation before creating the enemy.
                if (!HasAnimationEnded()) break;
                _currentAnimationEnded = false;

                // Spawn First
                SpawnEnemyObject();

                if (_currentEnemy == null)
                {
                    Debug.LogError("Spawner::HandleSpawnState(): Spawned enemy prefab without Enemy script attached");
                    // Returning leaves the state at SPAWNING_START.
                    return;
                }
                
                _enemies.Add(_currentEnemy);
                _spawnerState = SpawnerState.ENEMY_SPAWNING;
                // The callback is registered before the animation starts so its end is not missed;
                // ENEMY_SPAWNING has no case below and waits for it.
                _currentEnemy.RegisterOnSpawnAnimationEnd(OnSpawnAnimationEnd);
                _currentEnemy.PlaySpawningAnimation();

                break;
            case SpawnerState.SPAWNING_END:

                if (HasAnimationEnded())
                {
                    _currentAnimationEnded = false;
                    _spawnerState = SpawnerState.IDLE;
                }

                break;
        }
    }

    public void AnimationEnded()
    {
        _currentAnimationEnded = true;
    }

    public bool HasSpawnsLeft()
    {
        return _upcomingSpawns.Count > 0;
    }

    protected virtual void SpawnEnemyObject()
    {
        AssetReference asset = _currentSpawnData.enemyAssetReference;
        
        // A non-empty randomizedAssets array replaces the main reference with an element picked
        // uniformly; the upper bound of Range is exclusive.
        if (_currentSpawnData.randomizedAssets != null && _currentSpawnData.randomizedAssets.Length > 0)
        {
            var random = UnityEngine.Random.Range(0, _currentSpawnData.randomizedAssets.Length);
            asset = _currentSpawnData.randomizedAssets[random];
        }

        var key = asset.RuntimeKey.ToString();

        if (!AssetLoading.Instance.EnemyPrefabs.ContainsKey(key))
        {
            Debug.LogWarning($"Did not find cached prefab for enemy {asset}");
            var handle = asset.LoadAssetAsync<GameObject>();
            var prefab = handle.WaitForCompletion();
            AssetLoading.Instance.EnemyPrefabs.Add(key, prefab);
        }

        // Placed at the ground point as a child of this spawner, then moved to the flying point if
        // the enemy flies.
        _currentEnemy = Instantiate(AssetLoading.Instance.EnemyPrefabs[key], _enemyManager.GetGroundSpawnPoint(),
            Quaternion.identity, transform).GetComponent<Enemy>();
        _currentEnemy.Initialize(_statusEffectData, _enemyManager, _relicManager ,AssetLoading.Instance.EnemyPrefabs[key].name);

        if (_currentEnemy.IsFlying)
        {
            _currentEnemy.transform.position = _enemyManager.GetFlyingSpawnPoint();
        }

        _enemyManager.AddEnemy(_currentEnemy);
        OnAdditionalEnemySpawned?.Invoke(_currentEnemy);
        
        // Called once for each enemy spawned.
        _enemyInfoManager.PopSpawn();
    }

    private bool HasAnimationEnded()
    {
        return _animator == null || _currentAnimationEnded;
    }

    private void OnSpawnAnimationEnd()
    {
        // The guard keeps a late callback from moving the state from anywhere but ENEMY_SPAWNING.
        // The final trigger is what SPAWNING_END then waits for.
        if (_spawnerState == SpawnerState.ENEMY_SPAWNING) _spawnerState = SpawnerState.SPAWNING_END;

        PlayAnimation(_currentSpawnData.SpawnPointFinalAnimationTrigger);

        _currentEnemy.UnregisterOnSpawnAnimationEnd(OnSpawnAnimationEnd);
    }

    private void PlayAnimation(string trigger)
    {
        if (_animator == null) return;

        // A missing trigger parameter is treated as an animation that has already finished, so the
        // state machine is not stalled.
        if (AnimatorUtils.HasParameter(_animator, trigger))
        {
            _currentAnimationEnded = false;
            _animator.SetTrigger(trigger);
        }
        else
        {
            _currentAnimationEnded = true;
        }
    }
}
