/*
 * A Spawner variant for enemies bound to a numbered stationary slot. A wave can start only when
 * its spawnSlot is clear, and its enemy is created at that slot's position and registered with the
 * manager as stationary. Unlike the base class, this SpawnEnemyObject ignores randomizedAssets and
 * does not raise OnAdditionalEnemySpawned. CanSpawn does not preload, so a cache miss is loaded
 * synchronously at spawn time.
 */
using System;
using Battle;
using Battle.Enemies;
using Battle.StatusEffects;
using Loading;
using Relics;
using UnityEngine;
using Object = UnityEngine.Object;

public class SpawnerStationary : Spawner
{
    protected override bool CanSpawn(SpawnData spawnData)
    {
        if (IsSpawning()) return false;
        // Flying and ground spawn points are not consulted; only the wave's own slot matters.
        return _enemyManager.IsStationarySlotClear(spawnData.spawnSlot);
    }

    protected override void SpawnEnemyObject()
    {
        var key = _currentSpawnData.enemyAssetReference.RuntimeKey.ToString();

        var asset = _currentSpawnData.enemyAssetReference;

        if (!AssetLoading.Instance.EnemyPrefabs.ContainsKey(key))
        {
            Debug.LogWarning($"Did not find cached prefab for enemy {asset}");
            var handle = asset.LoadAssetAsync<GameObject>();
            var prefab = handle.WaitForCompletion();
            AssetLoading.Instance.EnemyPrefabs.Add(key, prefab);
        }

        var enemyObject = AssetLoading.Instance.EnemyPrefabs[key];

        _currentEnemy = Instantiate(enemyObject, _enemyManager.GetSpawnPointForStationarySlot(_currentSpawnData.spawnSlot),
            Quaternion.identity, transform).GetComponent<Enemy>();
        _currentEnemy.Initialize(_statusEffectData, _enemyManager, _relicManager, enemyObject.name);
        // Registered under the same slot it was placed in.
        _enemyManager.AddStationaryEnemy(_currentEnemy, _currentSpawnData.spawnSlot);
        
        _enemyInfoManager.PopSpawn();
    }
}
