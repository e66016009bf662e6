/*
 * Implements the serializer's file interface with direct System.IO calls on whole files. Loading
 * creates an empty file when none exists and then reads it, so a missing file yields zero bytes
 * and the method always returns true. Backups sit beside the file with a ".bak" suffix and are
 * overwritten on each backup. Restoring copies the backup back or, if there is none, deletes the
 * main file.
 */
namespace ToolBox.Serializer.Platforms
{
    using System.IO;
    using UnityEngine;

    /// <summary>
    /// simple Method of using standard file system found in .NET/MONO
    /// </summary>
    public class StandardFileSystemInterface : IFileSystemInterface
    {
        public void SaveFile(string filepath, byte[] bytes)
        {
            File.WriteAllBytes(filepath, bytes);
        }

        public bool LoadFile(string filepath, ref byte[] bytes)
        {
            if (!File.Exists(filepath))
            {
                File.Create(filepath)?.Close();
            }

            bytes = File.ReadAllBytes(filepath);
            return true;
        }

        public void CreateBackupSave(string filepath)
        {
            Debug.Log("Backup save called");
            File.Copy(filepath, filepath + ".bak", true);
        }

        public void RestoreBackupSave(string filepath)
        {
            if (File.Exists(filepath + ".bak"))
            {
                File.Copy(filepath + ".bak", filepath, true);
            }
            else
            {
                Debug.LogWarning(
                    "Found no backup save. We're forced to delete the base file and start over");
                File.Delete(filepath);
            }
        }

        public void DeleteFile(string filepath) => File.Delete(filepath);
    }
}
