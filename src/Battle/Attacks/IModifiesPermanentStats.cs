namespace Battle.Attacks
{
    /// <summary>
    /// An orb behaviour that changes the deck's copy of the orb each time it is fired, so the
    /// change lasts beyond the battle.
    /// </summary>
    public interface IModifiesPermanentStats
    {
        void ModifyStatsOnFire();
    }
}
