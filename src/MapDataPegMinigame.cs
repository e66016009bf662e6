using System.Collections.Generic;
using Map;
using Peglin.PegMinigame;
using UnityEngine;
using UnityEngine.AddressableAssets;

/// <summary>
/// Holds the data for what types of assets we want this map to use
/// </summary>
public abstract class MapDataPegMinigame : MapData
{
    public GameObject bouncerPrefab;
    public AssetReferenceGameObject pegLayout;
    public AssetReference pegLayoutData;

    public List<Reward> Rewards;

    /// <summary>
    /// Fills Rewards for the given seeded node data.
    /// </summary>
    public abstract void PopulateRewards(SeededPegMinigameNodeData seededPegMinigameNodeData);

    public override SceneType GetSceneType()
    {
        return SceneType.PEG_MINIGAME;
    }
}
