namespace Battle.Enemies
{
    /// <summary>
    /// An enemy behaviour that runs when the enemy takes an extra turn.
    /// </summary>
    public interface IExtraTurnTrigger
    {
        void DoExtraTurnBehavior(Enemy enemy);
    }
}
