/*
 * Builds the spawner object for one wave group. It instantiates the group's spawnPoint prefab or
 * an empty object, names it by wave type, adds a Spawner or SpawnerStationary when none is already
 * present, and initializes it with the waves and managers. Unknown wave types are handled like
 * ground.
 */
using System.Linq;
using Battle;
using Battle.StatusEffects;
using Data;
using Relics;
using UnityEngine;

public class SpawnerFactory : MonoBehaviour
{
    public static Spawner CreateSpawner(WaveGroup waveGroup, EnemyManager enemyManager, StatusEffectData statusEffectData, RelicManager relicManager, EnemyInfoManager enemyInfoManager)
    {
        var go = waveGroup.spawnPoint == null ? new GameObject() : Instantiate(waveGroup.spawnPoint);
        // A Spawner already on the prefab, including a subclass, is kept whatever the wave type.
        var spawner = go.GetComponent<Spawner>();

        switch (waveGroup.waveType)
        {
            case WaveGroup.WaveType.GROUND:

                go.name = "Ground Spawner";

                if (spawner == null)
                    spawner = go.AddComponent<Spawner>();
                
                // ToArray and the AddRange in Initialize leave the spawner with its own list,
                // separate from waveGroup.waveData.
                spawner.Initialize(waveGroup.waveData.ToArray(), enemyManager, statusEffectData, relicManager, enemyInfoManager);

                break;
            case WaveGroup.WaveType.STATIONARY:

                go.name = "Stationary Spawner";

                // Only the stationary type adds the slot-based subclass; ground, flying and the
                // default case add the base Spawner.
                if (spawner == null)
                    spawner = go.AddComponent<SpawnerStationary>();
                
                spawner.Initialize(waveGroup.waveData.ToArray(), enemyManager, statusEffectData, relicManager, enemyInfoManager);

                break;
            case WaveGroup.WaveType.FLYING:

                go.name = "Flying Spawner";

                if (spawner == null)
                    spawner = go.AddComponent<Spawner>();
                
                spawner.Initialize(waveGroup.waveData.ToArray(), enemyManager, statusEffectData, relicManager, enemyInfoManager);

                break;
            default:
                go.name = "Ground Spawner";

                if (spawner == null)
                    spawner = go.AddComponent<Spawner>();

                spawner.Initialize(waveGroup.waveData.ToArray(), enemyManager, statusEffectData, relicManager, enemyInfoManager);

                break;
        }

        return spawner;
    }
}
