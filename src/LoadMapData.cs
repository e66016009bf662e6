/*
 * Asset that holds the new-game and continue flags and the scenes to load, both defaulting to the
 * forest map.
 */
using Loading;
using UnityEngine;

[CreateAssetMenu(menuName = "Save System/Load Map Data")]
public class LoadMapData : ScriptableObject
{
    public bool NewGame;
    public bool ContinueGame;

    public PeglinSceneLoader.Scene NewGameScene = PeglinSceneLoader.Scene.FOREST_MAP;
    public PeglinSceneLoader.Scene SceneToLoad = PeglinSceneLoader.Scene.FOREST_MAP;
}
