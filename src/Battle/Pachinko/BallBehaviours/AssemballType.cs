using System;

namespace Battle.Pachinko.BallBehaviours
{
    /// <summary>
    /// The parts of the Assemball as flags, so an orb holds any set of them; ALL is every part.
    /// The set is saved as its int value.
    /// </summary>
    [Flags]
    public enum AssemballType
    {
        NONE = 0,
        RED = 1,
        YELLOW = 2,
        WHITE = 4,
        GREEN = 8,
        PINK = 16,
        ALL = RED | YELLOW | WHITE | GREEN | PINK
    }
}
