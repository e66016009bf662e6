/*
 * Keeps the save format version in step with the running build and clears run progress on request.
 * On startup, CheckSaveVersion compares the stored version record with VersionMajor.VersionMinor.
 * A match does nothing, an older record runs migrations, and a newer or missing record deletes run
 * data; in the last two cases the current version is then written to both the base and run saves.
 * DeleteRunData records the current run's stats, removes the run entries flagged DeleteOnLose and
 * writes the run file. Static delegates broadcast save, load and delete requests, and Awake wires
 * delete to DeleteRunData.
 */
using System;
using Loading;
using Saving;
using ToolBox.Serialization;
using UnityEngine;
using static ToolBox.Serialization.DataSerializer;
using Version = System.Version;

// ReSharper disable CheckNamespace

public class SaveManager : MonoBehaviour
{
    public delegate void SaveRequested();

    public delegate void LoadRequested();

    public delegate void DeleteRequested();

    /// <summary>
    /// Lazily created single holder for two corruption flags, shared by every caller of Instance.
    /// </summary>
    public class SaveFileCorruptionDetector
    {
        private static SaveFileCorruptionDetector _instance;

        public bool SaveFileHasBeenCorrupted;
        public bool RunFileHasBeenCorrupted;

        public static SaveFileCorruptionDetector Instance
        {
            get
            {
                if (_instance == null)
                    _instance = new SaveFileCorruptionDetector();
                return _instance;
            }
        }
    }

    /// <summary>
    /// Version record stored under SaveVersionKey. DeleteOnLose is false, so DeleteRunData never
    /// removes it.
    /// </summary>
    private class SaveVersion : SaveObjectData
    {
        [SerializeField]
        private int _majorVersion;

        [SerializeField]
        private int _minorVersion;

        public override string Name => SaveVersionKey;

        public int MajorVersion => _majorVersion;
        public int MinorVersion => _minorVersion;


        public SaveVersion(int majorVersion, int minorVersion) : base(false, SaveType.BASE)
        {
            _majorVersion = majorVersion;
            _minorVersion = minorVersion;
        }
    }

    public static readonly int VersionMajor = 1;
    public static readonly int VersionMinor = 2;

    public static readonly string SaveVersionKey = "SAVE_VERSION";

    public static SaveRequested OnSaveRequested;
    public static LoadRequested OnLoadRequested;
    public static DeleteRequested OnDeleteRequested;

    // Global instance
    private static SaveManager _instance;

    /// <summary>
    /// On first access with no instance, this builds a new GameObject carrying the component and
    /// runs the version check on it.
    /// </summary>
    public static SaveManager Instance
    {
        get
        {
            if (_instance == null)
            {
                // No Manager so create one
                _instance = new GameObject("SaveManager").AddComponent<SaveManager>();

                _instance.CheckSaveVersion();
            }

            return _instance;
        }
    }

    public void Awake()
    {
        CheckSaveVersion();

        OnDeleteRequested += DeleteRunData;
    }

    /// <summary>
    /// A run save counts as present when the "MapController" entry exists in the RUN save.
    /// </summary>
    public bool HasRunSaveData()
    {
        return DataSerializer.HasKey("MapController", SaveType.RUN);
    }

    private void CheckSaveVersion()
    {
        var myVersion = new Version(VersionMajor, VersionMinor);
        // The cast assumes that the entry stored under this key is a SaveVersion.
        var save = (SaveVersion)DataSerializer.Load<SaveObjectData>(SaveVersionKey, SaveType.BASE);

        if (save != null) {
            // We found save data with a version
            Version incomingVersion = new Version(save.MajorVersion, save.MinorVersion);
            // Example: a build at 1.2 against a stored 1.1 compares greater, so migrations run
            // from 1.1 and the record is rewritten as 1.2. Against a stored 1.3, the build
            // compares lower and run data is wiped instead.
            switch (myVersion.CompareTo(incomingVersion)) {
                case 0:
                    // We're on the same version, so do nothing
                    break;
                case -1:
                    // We have a future version. We need to clear all save data
                    Debug.LogError("We've found save data with a future save version. We're deleting just in case, but the game will break");
                    DeleteRunData();
                    SaveCurrentVersion();
                    break;
                case 1:
                    // We found a lower version. We need to run a migration script
                    Debug.Log("Found save data of an earlier version. Running migration...");
                    MigrationManager.CheckAndRunMigrations(incomingVersion);
                    SaveCurrentVersion();
                    break;
            }
        } else {
            // We found no save version data at all, meaning this is the first run ever. Start fresh.
            Debug.Log("Found no save version data, so creating new one...");
            DeleteRunData();
            SaveCurrentVersion();
        }
    }

    /// <summary>
    /// Writes the record to both the BASE and the RUN save, then flushes both files so the version
    /// persists.
    /// </summary>
    private static void SaveCurrentVersion()
    {
        Save<SaveObjectData>(SaveVersionKey, new SaveVersion(VersionMajor, VersionMinor), SaveType.BASE);
        Save<SaveObjectData>(SaveVersionKey, new SaveVersion(VersionMajor, VersionMinor), SaveType.RUN);
        SaveBase();
        SaveRun();
    }

    public static void SaveRun() => SaveFile(SaveType.RUN);

    public static void SaveBase() => SaveFile(SaveType.BASE);

    public static void SaveStats() => SaveFile(SaveType.STATS);

    /// <summary>
    /// A non-null CurrentRunStats gets an end time of now and is passed to AssetLoading before the
    /// run entries are cleared.
    /// </summary>
    private void DeleteRunData()
    {
        if (StaticGameData.CurrentRunStats != null)
        {
            StaticGameData.CurrentRunStats.endDate = DateTime.Now;
            AssetLoading.Instance.AddRunStats(StaticGameData.CurrentRunStats);
        }

        SaveObjectData[] data = FetchAllData<SaveObjectData>(SaveType.RUN);

        foreach (SaveObjectData obj in data)
        {
            // Null entries are skipped. Entries with DeleteOnLose false stay in the run save that
            // SaveRun then writes.
            if (obj != null)
                if (obj.DeleteOnLose)
                    obj.Delete();
        }

        SaveRun();
    }

    public static void RequestSave() => OnSaveRequested?.Invoke();

    public static void RequestLoad() => OnLoadRequested?.Invoke();

    public static void RequestDelete() => OnDeleteRequested?.Invoke();

    public void OnDisable() => OnDeleteRequested -= DeleteRunData;
}

/// <summary>
/// Base for saved entries. The save type is kept as an int in a serialized field and cast back in
/// Save and Delete, so each entry is written to and deleted from the save type it was constructed
/// with.
/// </summary>
public abstract class SaveObjectData : ISerializable
{
    [SerializeField]
    private bool _deleteOnLose;

    [SerializeField]
    private int _saveType;

    public abstract string Name { get; }
    public bool DeleteOnLose => _deleteOnLose;

    public SaveObjectData(bool deleteOnLose, SaveType saveType)
    {
        _deleteOnLose = deleteOnLose;
        _saveType = (int)saveType;
    }

    public void Save() => DataSerializer.Save(Name, this, (SaveType)_saveType);

    public void Delete() => DataSerializer.DeleteKey(Name, (SaveType)_saveType);
}
