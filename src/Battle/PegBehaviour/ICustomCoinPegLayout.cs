namespace Battle.PegBehaviour
{
    /// <summary>
    /// A layout that places the battle's coins itself: it is handed the total, and the regular
    /// coin placement on the pegs is skipped.
    /// </summary>
    public interface ICustomCoinPegLayout
    {
        void SetCoinsToAdd(int newTotalCoinsToAdd);
    }
}
