namespace Battle.StatusEffects
{
    /// <summary>
    /// The kinds of status effect on enemies and on the player. The values run from 0 without
    /// gaps, because the permanent stats store one array slot per value.
    /// </summary>
    public enum StatusEffectType
    {
        None,
        Strength,
        Ballwark,
        Ballusion,
        Finesse,
        Balance,
        Poison,
        Blind,
        Thorned,
        Stunned,
        Confusion,
        Exploitaball,
        Transpherency,
        Reflect,
        Intangiball,
        Damage
    }
}
