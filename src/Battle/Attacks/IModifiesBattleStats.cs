namespace Battle.Attacks
{
    /// <summary>
    /// An orb behaviour that changes the orb's stats for the rest of the battle each time it is
    /// fired.
    /// </summary>
    public interface IModifiesBattleStats
    {
        void ModifyStatsOnFire();
    }
}
