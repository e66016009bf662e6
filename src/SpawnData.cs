/*
 * Asset describing one enemy spawn: an addressable prefab, optional alternative prefabs, a slot
 * index that defaults to -1, and trigger names for the spawn point's start and end animations.
 */
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.Serialization;

[CreateAssetMenu(fileName = "New SpawnData", menuName = "Spawn Data")]
public class SpawnData : ScriptableObject
{
    /// <summary>
    /// Keeps values that were saved under the field's earlier name.
    /// </summary>
    [FormerlySerializedAs("enemyPrefab")]
    public AssetReferenceGameObject enemyAssetReference;
    public AssetReferenceGameObject[] randomizedAssets;
    public int spawnSlot = -1;
    public string SpawnPointInitialAnimationTrigger = "spawn";
    public string SpawnPointFinalAnimationTrigger = "endSpawn";
}
