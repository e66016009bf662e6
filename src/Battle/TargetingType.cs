namespace Battle
{
    /// <summary>
    /// How an orb's attack picks its target: a single enemy, or a spell aimed at any enemy.
    /// </summary>
    public enum TargetingType
    {
        SINGLE,
        SPELL
    }
}
