namespace ToolBox.Serialization
{
    /// <summary>
    /// Marks a class whose fields are written into the save files by DataSerializer.
    /// </summary>
    public interface ISerializable
    {
    }
}
