using System;
using Battle.Enemies;
using DG.Tweening;
using Loading;
using Map;
using Peglin.ClassSystem;
using PeglinUI;
using Relics;
using Sirenix.Utilities;
using Stats;
using UnityEngine;
using Worldmap;
using Random = UnityEngine.Random;

/// <summary>
/// Holds state across scenes for the current run. It is all static, so it lasts until it is reset
/// by hand or the process exits.
/// </summary>
public static class StaticGameData
{
    public static MapNode currentNode = null;

    public static int chosenNextNodeIndex = 0;

    //If this is set to something other than none, the map screen will try to load this scene
    //when the "continue" button is clicked, rather than going back to the map screen.
    public static MapNode specificNodeOverride = null;

    public static MapData dataToLoad = null;

    public static PeglinSceneLoader.Scene activeMapScene = PeglinSceneLoader.Scene.NONE;

    public static bool loadNextScene = false;

    /// <summary>
    /// Holds a random generator state for the next map to use.
    /// </summary>
    public static Random.State nextMapSeedState;
        
    //If this is set to something other than none, Battle GameManager will use this to determine which battle scene to load 
    //upon victory if it is a battle scene, and also heal half of missing health
    public static PeglinSceneLoader.Scene battleVictorySceneOverride = PeglinSceneLoader.Scene.NONE;

    //If this is set to something other than none, the Treasure scripts will use this to determine which rarity clickable
    //relics should be
    public static RelicRarity relicRarityOverride = RelicRarity.NONE;

    public static int totalFloorCount = 0;

    public static bool hasReachedBoss = false;

    public static bool seedSet = false;

    public static string currentSeed = string.Empty;

    public static SeededMapNodeData seededNodeData;

    public static Relics.Relic[] StartingRelics = null;

    public static GameObject[] StartingOrbs = null;

    public static int StoreNumberOfOrbsRemoved = 0;

    public static PeglinUI.LoadoutManager.ClassLoadoutPairs[] classLoadouts;

    /// <summary>
    /// When this is non-null, ending a run stamps its end date and hands it to AssetLoading before
    /// the run data is deleted.
    /// </summary>
    public static RunStats CurrentRunStats;

    /// <summary>
    /// The x range and y range of the battle area in world units. Each is stored as a (min, max)
    /// pair.
    /// </summary>
    public static Vector2 battleXBounds = new Vector2(-8, 8);
    public static Vector2 battleYBounds = new Vector2(-9.5f, 5);

    public static Peglin.ClassSystem.Class chosenClass = Peglin.ClassSystem.Class.Peglin;
}
