namespace ToolBox.Serialization
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using Peglin.OdinSerializer;
    using ToolBox.Serializer.Platforms;
    using UnityEngine;

    /// <summary>
    /// Keeps saved values by key, one store per save type, each store in its own file under
    /// Application.persistentDataPath. Save, Load and DeleteKey work on the store in memory; SaveFile
    /// writes a store to its file and LoadFile reads it back. A value is serialized when it is saved,
    /// so a later change to the object is not in the save until it is saved again, and every Load
    /// returns a new copy.
    /// </summary>
    public static class DataSerializer
    {
        public enum SaveType
        {
            BASE,
            RUN,
            STATS,
            BACKUP
        }

        private const DataFormat Format = DataFormat.Binary;

        private static readonly IFileSystemInterface _fileSystem = new StandardFileSystemInterface();

        private static readonly Dictionary<SaveType, Dictionary<string, byte[]>> _stores = new Dictionary<SaveType, Dictionary<string, byte[]>>();

        /// <summary>
        /// The file each store was read from, so a store is read again when the data folder changes.
        /// </summary>
        private static readonly Dictionary<SaveType, string> _loadedFrom = new Dictionary<SaveType, string>();

        public static void Save<T>(string key, T value, SaveType saveType)
        {
            GetStore(saveType)[key] = SerializationUtility.SerializeValue(new Item<T> { Value = value }, Format);
        }

        /// <summary>
        /// Returns a copy of the value saved under the key, or the default when there is none.
        /// </summary>
        public static T Load<T>(string key, SaveType saveType)
        {
            if (!GetStore(saveType).TryGetValue(key, out byte[] bytes))
            {
                return default(T);
            }

            Item<T> item = SerializationUtility.DeserializeValue<Item<T>>(bytes, Format);
            return item == null ? default(T) : item.Value;
        }

        /// <summary>
        /// Returns every value of the store that reads as a T; reading the store from its file first
        /// when it has not been read yet.
        /// </summary>
        public static T[] FetchAllData<T>(SaveType saveType)
        {
            var results = new List<T>();
            foreach (KeyValuePair<string, byte[]> entry in GetStore(saveType))
            {
                try
                {
                    Item<T> item = SerializationUtility.DeserializeValue<Item<T>>(entry.Value, Format);
                    if (item != null)
                    {
                        results.Add(item.Value);
                    }
                }
                catch (Exception e)
                {
                    Debug.LogWarning($"Save entry {entry.Key} in {saveType} could not be read as {typeof(T).Name}: {e.Message}");
                }
            }

            return results.ToArray();
        }

        public static bool HasKey(string key, SaveType saveType)
        {
            return GetStore(saveType).ContainsKey(key);
        }

        public static void DeleteKey(string key, SaveType saveType)
        {
            GetStore(saveType).Remove(key);
        }

        /// <summary>
        /// Writes the store to its file.
        /// </summary>
        public static void SaveFile(SaveType saveType)
        {
            Dictionary<string, byte[]> store = GetStore(saveType);
            _fileSystem.SaveFile(GetFilePath(saveType), SerializationUtility.SerializeValue(store, Format));
        }

        /// <summary>
        /// Reads the store from its file again, dropping what was saved in memory only. A missing or
        /// empty file gives an empty store. A base file that cannot be read throws, so that the caller
        /// can restore it from the backup; any other store that cannot be read starts empty.
        /// </summary>
        public static void LoadFile(SaveType saveType)
        {
            string path = GetFilePath(saveType);
            _stores.Remove(saveType);
            _loadedFrom.Remove(saveType);

            var store = new Dictionary<string, byte[]>();
            byte[] bytes = null;
            if (_fileSystem.LoadFile(path, ref bytes) && bytes != null && bytes.Length > 0)
            {
                try
                {
                    store = SerializationUtility.DeserializeValue<Dictionary<string, byte[]>>(bytes, Format)
                            ?? new Dictionary<string, byte[]>();
                }
                catch (Exception e)
                {
                    Debug.LogError($"The {saveType} save file {path} could not be read: {e.Message}");
                    if (saveType == SaveType.BASE)
                    {
                        throw;
                    }
                }
            }

            _stores[saveType] = store;
            _loadedFrom[saveType] = path;
        }

        /// <summary>
        /// Copies the base file on disk to the backup file (the BACKUP save type's file).
        /// </summary>
        public static void BackupBaseFile()
        {
            string path = GetFilePath(SaveType.BASE);
            if (!File.Exists(path))
            {
                SaveFile(SaveType.BASE);
            }

            _fileSystem.CreateBackupSave(path);
            Unload(SaveType.BACKUP);
        }

        /// <summary>
        /// Puts the backup file in place of the base file (or deletes the base file when there is no
        /// backup); the base store is read from the file again on its next use.
        /// </summary>
        public static void RestoreBaseFile()
        {
            _fileSystem.RestoreBackupSave(GetFilePath(SaveType.BASE));
            Unload(SaveType.BASE);
        }

        private static Dictionary<string, byte[]> GetStore(SaveType saveType)
        {
            if (!_stores.TryGetValue(saveType, out Dictionary<string, byte[]> store)
                || _loadedFrom[saveType] != GetFilePath(saveType))
            {
                LoadFile(saveType);
                store = _stores[saveType];
            }

            return store;
        }

        private static void Unload(SaveType saveType)
        {
            _stores.Remove(saveType);
            _loadedFrom.Remove(saveType);
        }

        /// <summary>
        /// The backup is the base file's ".bak" copy, as the file system interface names it.
        /// </summary>
        private static string GetFilePath(SaveType saveType)
        {
            string basePath = Path.Combine(Application.persistentDataPath, "Save");
            switch (saveType)
            {
                case SaveType.RUN:
                    return basePath + "Run.data";
                case SaveType.STATS:
                    return basePath + "Stats.data";
                case SaveType.BACKUP:
                    return basePath + "Base.data.bak";
                default:
                    return basePath + "Base.data";
            }
        }
    }
}
