using System;
using Peglin.ClassSystem;

namespace PeglinUI.LoadoutManager
{
    /// <summary>
    /// One class and its loadout, as set in the inspector.
    /// </summary>
    [Serializable]
    public class ClassLoadoutPairs
    {
        public Class Class;
        public ClassLoadoutData Loadout;
    }
}
