namespace Relics
{
    /// <summary>
    /// How rare a relic is. NONE (the default) grants no relic: it stands for the consolation prize
    /// and the rare-scenario pool. COMMON, RARE and BOSS follow in rising order, since the relic
    /// manager steps a rarity down by one to fall back to the next lower pool; UNAVAILABLE relics are
    /// never offered.
    /// </summary>
    public enum RelicRarity
    {
        NONE,
        COMMON,
        RARE,
        BOSS,
        UNAVAILABLE
    }
}
