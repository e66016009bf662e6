namespace Map
{
    /// <summary>
    /// Which pool a node's MapData came from, so a saved node can fetch its data back by name.
    /// UNKNOWN comes first, so a node whose data was never picked reads as UNKNOWN.
    /// </summary>
    public enum MapDataType
    {
        UNKNOWN,
        SPECIFIED,
        EASY_BATTLE,
        RANDOM_BATTLE,
        ELITE_BATTLE,
        BOSS,
        RANDOM_SCENARIO,
        TREASURE,
        STORE,
        PEG_MINIGAME
    }
}
