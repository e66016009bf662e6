/*
 * Gives serializers a file system layer: save, load, delete, and backing up or restoring a save by
 * path.
 */
namespace ToolBox.Serializer.Platforms
{
    public interface IFileSystemInterface
    {
        void SaveFile(string filepath, byte[] bytes);

        /// <summary>
        /// The bool reports whether the load succeeded; bytes is passed by ref, so the call can
        /// replace the caller's array.
        /// </summary>
        bool LoadFile(string filepath, ref byte[] bytes);

        void CreateBackupSave(string filepath);

        void RestoreBackupSave(string filepath);

        void DeleteFile(string filepath);
    }
}
