// Stand-in for Unity's UnityEngine.Serialization (FormerlySerializedAs).
using System;

namespace UnityEngine.Serialization
{
    /// <summary>
    /// Names a field's earlier name, so data saved under it still loads into the field.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true, Inherited = false)]
    public class FormerlySerializedAsAttribute : Attribute
    {
        public string oldName { get; }

        public FormerlySerializedAsAttribute(string oldName)
        {
            this.oldName = oldName;
        }
    }
}
