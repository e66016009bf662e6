// Stand-in for Rewired.Dev's attributes on the generated RewiredConsts constants (action and player ids).
using System;

namespace Rewired.Dev
{
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class ActionIdFieldInfoAttribute : Attribute
    {
        public string categoryName { get; set; }

        public string friendlyName { get; set; }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class PlayerIdFieldInfoAttribute : Attribute
    {
        public string friendlyName { get; set; }
    }
}
