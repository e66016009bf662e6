namespace Peglin.ClassSystem
{
    /// <summary>
    /// The player's classes. Values run on from 0 in this order, the default class first: saves keep
    /// the class as an int and per-class stats index arrays by it.
    /// </summary>
    public enum Class
    {
        Peglin,
        Balladin,
        Roundrel,
        Spinventor
    }
}
