namespace ToolBox.Serialization
{
    using UnityEngine;

    /// <summary>
    /// Layer of obfuscation that hides an object within a class
    /// </summary>
    public class Item<T> : ISerializable
    {
        public T Value;
    }
}
