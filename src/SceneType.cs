/// <summary>
/// The kind of scene a MapData opens; MapController loads the scene by this value.
/// </summary>
public enum SceneType
{
    BATTLE,
    SCENARIO,
    TREASURE,
    PEG_MINIGAME,
    STORE
}
