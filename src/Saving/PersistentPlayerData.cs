/*
 * Keeps progress that outlives a single run as a singleton that is created on first access. That
 * progress covers cruciball levels per class, unlocked and queued orbs and relics, the full-game
 * purchase flag, achievements, bestiary entries and permanent stats. InitFromSaveFile reads the
 * base and run data and weighs the base save against the backup through ValidateBaseSave, which
 * may restore the base file from the backup. It then builds the instance from a PersistentSaveData
 * or from defaults. SavePersistentData packs live state back into a PersistentSaveData, saves it
 * with the permanent stats, and writes the base file only when asked. Cruciball and achievement
 * arrays are indexed by enum ordinal throughout.
 */
using UnityEngine;
using Peglin.Achievements;
using ToolBox.Serialization;
using System.Collections.Generic;
using System;
using System.Linq;

namespace Saving
{
    public class PersistentPlayerData
    {
        /// <summary>
        /// Key under which PersistentSaveData is stored and loaded; PersistentSaveData.Name returns
        /// it too, so both sides always agree on the key.
        /// </summary>
        public static readonly string SAVE_KEY = "PersistentPlayerSaveData";
        /// <summary>
        /// Orb names that Initialize grants. Stone and dagger are granted always, and the other
        /// three only when their achievement is unlocked.
        /// </summary>
        private const string DAGGER_NAME = "dagger";
        private const string STONE_NAME = "stone";
        private const string EVASIVE_MANEUVORB_NAME = "evasive_maneuvorb";
        private const string SPLATORB_NAME = "splatorb";
        private const string SPHEAR_NAME = "sphear";

        public delegate void PersistentPlayerDataEvent();
        /// <summary>
        /// Raised each time achievement state is marked loaded: in both constructors, in the
        /// first-time branch of Initialize, and at the end of VerifyAchievementData.
        /// </summary>
        public static PersistentPlayerDataEvent OnAchievementsLoaded;

        /// <summary>
        /// Highest cruciball level reached per class. A value of -1 means no cruciball level is
        /// unlocked for that class, and 0 means the first one is.
        /// </summary>
        public Dictionary<Peglin.ClassSystem.Class, int> CruciballLevels = new Dictionary<Peglin.ClassSystem.Class, int>();
        public List<string> UnlockedOrbs = new List<string>();
        /// <summary>
        /// Orbs unlocked since the queue was last drained. SetOrbUnlocked adds to it only on a
        /// first unlock, and it is saved with the rest of the data.
        /// </summary>
        public List<string> QueuedOrbUnlocks = new List<string>();
        public List<Relics.RelicEffect> UnlockedRelics = new List<Relics.RelicEffect>();
        /// <summary>
        /// Relic counterpart of QueuedOrbUnlocks, filled by SetRelicUnlocked and stored as ints in
        /// the save.
        /// </summary>
        public List<Relics.RelicEffect> QueuedRelicUnlocks = new List<Relics.RelicEffect>();
        public List<Peglin.ClassSystem.Class> QueuedClassUnlocks = new List<Peglin.ClassSystem.Class>();
        public bool HasPurchasedFullGameUnlock;
        public bool AchievementsLoaded;
        public bool CruciballActive;
        /// <summary>
        /// Bestiary entries that SaveBestiaryData writes out. It is rebuilt from the in-memory
        /// enemy table whenever no saved bestiary exists.
        /// </summary>
        private Battle.Enemies.EnemyData.BestiarySaveData _bestiarySaveData;

        /// <summary>
        /// Save object built or loaded most recently. UpdateAchievements does nothing until this is
        /// set.
        /// </summary>
        private PersistentSaveData _cachedData;
        private Stats.PermanentStats.PermanentStatsSaveData _cachedStats;
        private Stats.PermanentStats _permanentStats;

        /// <summary>
        /// Cruciball level chosen for the next run of each class. Initialize caps it at one above
        /// the reached level, and never above 16.
        /// </summary>
        private Dictionary<Peglin.ClassSystem.Class, int> _selectedCruciballLevels = new Dictionary<Peglin.ClassSystem.Class, int>();
        public Stats.PermanentStats PermanentStats => _permanentStats;
        private static PersistentPlayerData _instance;
        public static PersistentPlayerData Instance
        {
            get
            {
                // Lazy creation. The first access to Instance triggers all save-file reading,
                // including any restore from the backup.
                if (_instance == null)
                {
                    _instance = InitFromSaveFile();
                }
                return _instance;
            }
        }

        private PersistentPlayerData(PersistentSaveData loadData)
        {
            // A null loadData arrives from LoadFromBaseFile when the base file holds nothing under
            // SAVE_KEY. The instance then starts with defaults and nothing is written to disk.
            if (loadData == null)
            {
                Debug.LogWarning("Error loading saved data, cannot init loaded data.");
                AchievementData.InitializeAchievements();
                foreach (Peglin.ClassSystem.Class c in Enum.GetValues(typeof(Peglin.ClassSystem.Class)))
                {
                    CruciballLevels[c] = -1;
                    _selectedCruciballLevels[c] = 1;
                }
                ClobberBestiaryDataWithMemoryValues();
                AchievementsLoaded = true;
                OnAchievementsLoaded?.Invoke();
            }
            else
            {
                Initialize(loadData);
            }

            // Permanent stats are stored under their own key in the base data, so they load the
            // same way whichever branch ran above.
            var permanentStatsSaveData = (Stats.PermanentStats.PermanentStatsSaveData)DataSerializer.Load<SaveObjectData>(Stats.PermanentStats.PermanentStatsSaveData.KEY, DataSerializer.SaveType.BASE);

            if(permanentStatsSaveData != null)
            {
                _cachedStats = permanentStatsSaveData;
                _permanentStats = new Stats.PermanentStats(permanentStatsSaveData);
            }
            else
            {
                _permanentStats = new Stats.PermanentStats();
                _cachedStats = new Stats.PermanentStats.PermanentStatsSaveData(_permanentStats);
            }
        }
        private PersistentPlayerData()
        {
            // Builds a fresh profile when no save exists anywhere. Every class is locked at -1,
            // and its selected level starts at 1.
            CruciballLevels.Clear();
            AchievementData.InitializeAchievements();

            var hauntingClasses = (Peglin.ClassSystem.Class[])Enum.GetValues(typeof(Peglin.ClassSystem.Class));
            foreach(var c in hauntingClasses)
            {
                CruciballLevels.Add(c, -1);
            }
            
            Debug.Log("Setting up one time selected cruciball levels");

            _selectedCruciballLevels.Clear();
            // The cast from index to class relies on the class enum values running from 0 to count
            // minus 1, as in every index-based loop in this class.
            for (int i = 0; i < Enum.GetValues(typeof(Peglin.ClassSystem.Class)).Length; i++)
            {
                Peglin.ClassSystem.Class thisClass = (Peglin.ClassSystem.Class)i;
                _selectedCruciballLevels[thisClass] = 1;
            }

            AchievementsLoaded = true;
            OnAchievementsLoaded?.Invoke();

            _permanentStats = new Stats.PermanentStats();
            var enemyDataSaves = new Battle.Enemies.EnemyData.EnemySaveData[Loading.AssetLoading.Instance.EnemyDataTable.Count];

            ClobberBestiaryDataWithMemoryValues();
            _cachedStats = new Stats.PermanentStats.PermanentStatsSaveData(_permanentStats);

            // Packs the fresh state into save objects without writing the base file, because false
            // is passed for shouldSaveFile.
            SavePersistentData(false);
        }

        /// <summary>
        /// Merges a loaded save into live state. The order matters. Achievements are initialised
        /// and verified before the achievement-gated unlocks read them, and CruciballLevels is
        /// filled before the selected levels are clamped against it.
        /// </summary>
        private void Initialize(PersistentSaveData loadData)
        {
            AchievementData.InitializeAchievements();
            // Dictionary.Add in LoadCruciball throws on duplicate keys, so the levels must be
            // cleared first, for example when SavePersistentData calls Initialize again.
            CruciballLevels.Clear();
            LoadCruciball(loadData);

            UnlockedOrbs.Clear();
            if (loadData.UnlockedOrbs != null)
            {
                UnlockedOrbs.AddRange(loadData.UnlockedOrbs);
            }
            UnlockedRelics.Clear();
            if (loadData.UnlockedRelics != null)
            {
                for (int i = 0; i < loadData.UnlockedRelics.Length; i++)
                {
                    UnlockedRelics.Add((Relics.RelicEffect)loadData.UnlockedRelics[i]);
                }
            }
            if (loadData.QueuedRelicUnlocks != null)
            {
                for (int i = 0; i < loadData.QueuedRelicUnlocks.Length; i++)
                {
                    QueuedRelicUnlocks.Add((Relics.RelicEffect)loadData.QueuedRelicUnlocks[i]);
                }
            }
            if (loadData.QueuedOrbUnlocks != null)
            {
                QueuedOrbUnlocks.AddRange(loadData.QueuedOrbUnlocks);
            }

            //Check if we've already unlocked the full game or if it should be unlocked because it's in a save file
            HasPurchasedFullGameUnlock = loadData.HasPurchasedFullGameUnlock || IAPManager.FullGamePurchased;
            //Also set up IAP manager flags to be true if loaded dat says we've paid.
            IAPManager.FullGamePurchased = IAPManager.FullGamePurchased || HasPurchasedFullGameUnlock;

            //Load in achievement data
            if (loadData.AchievementData == null)
            {
                Debug.Log("Setting up one time achievement data");
                // Older saves without achievement data get a snapshot of the current achievements
                // written back into the save object, and the base file is then saved.
                loadData.AchievementData = GetAchievementData();
                loadData.Save();
                SaveManager.SaveBase();
                AchievementsLoaded = true;
                OnAchievementsLoaded?.Invoke();
            }
            else
            {
                // VerifyAchievementData raises OnAchievementsLoaded itself, so this branch does
                // not raise it again.
                VerifyAchievementData(loadData.AchievementData);
                SaveManager.SaveBase();
            }

            //Make sure the default items are here
            if (!UnlockedOrbs.Contains(STONE_NAME))
            {
                UnlockedOrbs.Add(STONE_NAME);
            }

            if (!UnlockedOrbs.Contains(DAGGER_NAME))
            {
                UnlockedOrbs.Add(DAGGER_NAME);
            }

            //Unlock side orb related things
            if (AchievementData.Achievements[AchievementData.AchievementId.SHIELD_AMOUNT_AT_END_OF_BATTLE].Unlocked)
            {
                if (!UnlockedOrbs.Contains(SPHEAR_NAME))
                {
                    UnlockedOrbs.Add(SPHEAR_NAME);
                }
                if (!UnlockedRelics.Contains(Relics.RelicEffect.START_WITH_BALLWARK_FOR_ORBS_IN_DECK))
                {
                    UnlockedRelics.Add(Relics.RelicEffect.START_WITH_BALLWARK_FOR_ORBS_IN_DECK);
                }
            }

            if (AchievementData.Achievements[AchievementData.AchievementId.POISON_AMOUNT_ON_ENEMY].Unlocked)
            {
                if (!UnlockedOrbs.Contains(EVASIVE_MANEUVORB_NAME))
                {
                    UnlockedOrbs.Add(EVASIVE_MANEUVORB_NAME);
                }
                if (!UnlockedRelics.Contains(Relics.RelicEffect.RANDOM_STATUS_EFFECT_ON_HIT))
                {
                    UnlockedRelics.Add(Relics.RelicEffect.RANDOM_STATUS_EFFECT_ON_HIT);
                }
            }
            if (AchievementData.Achievements[AchievementData.AchievementId.MULTIPLE_SLIME_BOUNCES].Unlocked)
            {
                if (!UnlockedOrbs.Contains(SPLATORB_NAME))
                {
                    UnlockedOrbs.Add(SPLATORB_NAME);
                }
                if (!UnlockedRelics.Contains(Relics.RelicEffect.UNIQUE_ORBS_BUFF))
                {
                    UnlockedRelics.Add(Relics.RelicEffect.UNIQUE_ORBS_BUFF);
                }
            }

            //Just granting refresh always available
            if (!UnlockedRelics.Contains(Relics.RelicEffect.ADDITIONAL_PEGLIN_CHOICES))
            {
                UnlockedRelics.Add(Relics.RelicEffect.ADDITIONAL_PEGLIN_CHOICES);
            }
            if (!UnlockedRelics.Contains(Relics.RelicEffect.IMMORTAL))
            {
                UnlockedRelics.Add(Relics.RelicEffect.IMMORTAL);
            }
            //Selected Cruciball levels we pass in 0 - Cruciball 16
            if (loadData.SelectedCruciballLevels == null)
            {
                Debug.Log("Setting up one time selected cruciball levels");

                // First load without saved selections. Each class gets the highest level it may
                // pick, for example a reached level of 3 gives 4, and -1 gives 0.
                for (int i = 0; i < Enum.GetValues(typeof(Peglin.ClassSystem.Class)).Length; i++)
                {
                    Peglin.ClassSystem.Class thisClass = (Peglin.ClassSystem.Class)i;
                    _selectedCruciballLevels[thisClass] = Mathf.Min(CruciballLevels[thisClass] + 1, 16);
                }

                loadData.SelectedCruciballLevels = GetSelectedCruciballLevelsSaveFormat();
            }
            else
            {
                for (int i = 0; i < Enum.GetValues(typeof(Peglin.ClassSystem.Class)).Length; i++)
                {
                    Peglin.ClassSystem.Class thisClass = (Peglin.ClassSystem.Class)i;
                    int maxAllowed = Mathf.Min(CruciballLevels[thisClass] + 1, 16);
                    // A saved selection is kept only up to the allowed maximum. For example,
                    // reached level 3 with saved 7 gives 4, and saved 2 stays 2. Classes beyond
                    // the saved array get the maximum.
                    int allowed = i < loadData.SelectedCruciballLevels.Length ? Mathf.Min(loadData.SelectedCruciballLevels[i], maxAllowed) : maxAllowed;

                    _selectedCruciballLevels[thisClass] = allowed;
                }
            }

            if(loadData.BestiarySaveData != null)
            {
                _bestiarySaveData = loadData.BestiarySaveData;

                // The enemy table is filled here if it is empty, so the count comparison and the
                // lookups below work against loaded enemies.
                if(Loading.AssetLoading.Instance.EnemyDataTable.Count == 0)
                {
                    Loading.AssetLoading.Instance.LoadBestiary();
                }    
                // this functionally does nothing until a new enemy is added,
                // b/c we don't load unlocked enemies exclusively it just loads all enemies in the enemy data table 
                if (_bestiarySaveData.EnemyData.Length < Loading.AssetLoading.Instance.EnemyDataTable.Count)
                {
                    List<Battle.Enemies.EnemyData.EnemySaveData> saveEnemyList = new List<Battle.Enemies.EnemyData.EnemySaveData>(_bestiarySaveData.EnemyData);
                    foreach (var enemy in Loading.AssetLoading.Instance.EnemyDataTable.Values)
                    {
                        bool found = false;
                        foreach (var saveEnemy in saveEnemyList)
                        {
                            if (saveEnemy.LocKey == enemy.LocKey)
                            {
                                 found = true;
                                break;
                            }
                        }
                        if (!found) 
                        { 
                         saveEnemyList.Add(new Battle.Enemies.EnemyData.EnemySaveData(enemy));
                        }
                    }
                    _bestiarySaveData.EnemyData = saveEnemyList.ToArray();
                }
                // Saved progress is pushed into the in-memory enemies, matched by TableKey. Saved
                // entries with no matching table entry are kept but not applied.
                foreach (var enemy in _bestiarySaveData.EnemyData)
                {
                    if (Loading.AssetLoading.Instance.EnemyDataTable.TryGetValue(enemy.TableKey, out Battle.Enemies.EnemyData enemyInMemory))
                    {
                        enemyInMemory.ImportSaveData(enemy);
                    }
                }
            }
            else
            {
                ClobberBestiaryDataWithMemoryValues();
            }

            //Check for cruciball achievements
            CheckCruciballAchievements();

            _cachedData = loadData;
        }
        
        /// <summary>
        /// After this call, SaveBestiaryData cannot run until the bestiary is rebuilt by
        /// ClobberBestiaryDataWithMemoryValues or by a new Initialize.
        /// </summary>
        public void DeleteBestiaryHistory()
        {
            _bestiarySaveData = null;
        }

        /// <summary>
        /// Precondition: loadData.CruciballLevels is not null. Entry i becomes class i, and classes
        /// past the end of the saved array start locked at -1, so a save written before a class was
        /// added still loads.
        /// </summary>
        private void LoadCruciball(PersistentSaveData loadData)
        {
            //Load in the ones that we have save data for
            for (int i = 0; i < loadData.CruciballLevels.Length; i++)
            {
                CruciballLevels.Add((Peglin.ClassSystem.Class)i, loadData.CruciballLevels[i]);
            }
            //The ones that we don't have save data for, set to -1
            for (int i = loadData.CruciballLevels.Length, numClasses = Enum.GetValues(typeof(Peglin.ClassSystem.Class)).Length; i < numClasses; i++)
            {
                CruciballLevels.Add((Peglin.ClassSystem.Class)i, -1);
            }
        }

        //this no longer updates *stats* the global master json for the game, that happens in battle manager
        //That would screw up bestiary data
        public void ClobberBestiaryDataWithMemoryValues() 
        {
            //update and save bestiary data
            var enemyDataSaves = new Battle.Enemies.EnemyData.EnemySaveData[Loading.AssetLoading.Instance.EnemyDataTable.Count];
            int i = 0;
            foreach (var key in Loading.AssetLoading.Instance.EnemyDataTable.Values)
            {
                var enemyDataSave = new Battle.Enemies.EnemyData.EnemySaveData(key);
                enemyDataSaves[i] = enemyDataSave;
                if(Loading.AssetLoading.Instance.EnemyDataTable.TryGetValue(enemyDataSave.TableKey, out Battle.Enemies.EnemyData enemyInMemory))
                {
                    enemyInMemory.ImportSaveData(enemyDataSave);
                }
                i++;
            }
            _bestiarySaveData = new Battle.Enemies.EnemyData.BestiarySaveData(enemyDataSaves);
        }

        /// <summary>
        /// The thresholds are checked separately for each class, so one class at level 12 unlocks
        /// both the level 5 and the level 10 achievements. An achievement may be requested several
        /// times when several classes qualify.
        /// </summary>
        public void CheckCruciballAchievements()
        {
            for (int i = 0; i < CruciballLevels.Count; i++)
            {
                int cruciballLevel = CruciballLevels[(Peglin.ClassSystem.Class)i];
                if (cruciballLevel >= 5)
                {
                    AchievementManager.Instance.UnlockAchievement(AchievementData.AchievementId.REACH_CRUCIBALL_5, updatePlayerData: true);
                }
                if (cruciballLevel >= 10)
                {
                    AchievementManager.Instance.UnlockAchievement(AchievementData.AchievementId.REACH_CRUCIBALL_10, updatePlayerData: true);
                }
                if (cruciballLevel >= 15)
                {
                    AchievementManager.Instance.UnlockAchievement(AchievementData.AchievementId.REACH_CRUCIBALL_15, updatePlayerData: true);
                }
            }
        }

        /// <summary>
        /// Stores the level as given. The cap against the reached level is applied only during
        /// Initialize.
        /// </summary>
        public void SetLastSelectedCruciball(Peglin.ClassSystem.Class cl, int level)
        {
            _selectedCruciballLevels[cl] = level;
        }

        /// <summary>
        /// Throws KeyNotFoundException if the class has no entry. Both constructor paths fill every
        /// enum value.
        /// </summary>
        public int GetSelectedCruciballLevel(Peglin.ClassSystem.Class cl)
        {
            return _selectedCruciballLevels[cl];
        }

        /// <summary>
        /// Refreshes each saved entry from its in-memory enemy by TableKey, then saves the bestiary
        /// object. It needs _bestiarySaveData to be non-null.
        /// </summary>
        public void SaveBestiaryData()
        {
            foreach (var enemyDataSave in _bestiarySaveData.EnemyData)
            {
                if (Loading.AssetLoading.Instance.EnemyDataTable.TryGetValue(enemyDataSave.TableKey, out Battle.Enemies.EnemyData inmemData))
                {
                    enemyDataSave.Update(inmemData);
                }
            }

            _bestiarySaveData.Save();
        }

#region File handling
        /// <summary>
        /// Decides which file the profile comes from. Without a base entry or with a null one, a
        /// valid backup is restored, or else a fresh profile is made. With base data, a strictly
        /// newer backup is restored, or else the base is used. Any exception marks the save as
        /// corrupted and falls back to the backup.
        /// </summary>
        private static PersistentPlayerData InitFromSaveFile()
        {
            try
            {
                //Here's where we want to check if a save exists
                DataSerializer.FetchAllData<SaveObjectData>(DataSerializer.SaveType.BASE);
                DataSerializer.FetchAllData<SaveObjectData>(DataSerializer.SaveType.RUN);

                //No save data in the base file, check if we have data in the backup file
                if (!DataSerializer.HasKey(SAVE_KEY, DataSerializer.SaveType.BASE))
                {
                    //If we have data in the backup, but not in the base, we should probably look at the backup data, validate it, and restore the file from backup
                    if (ValidateBaseSave((PersistentSaveData)DataSerializer.Load<SaveObjectData>(SAVE_KEY, DataSerializer.SaveType.BASE)))
                    {
                        DataSerializer.RestoreBaseFile();
                        return LoadFromBaseFile();
                    }

                    //We don't have any Save data at all.
                    return new PersistentPlayerData();
                }

                var persistentData = (PersistentSaveData)DataSerializer.Load<SaveObjectData>(SAVE_KEY, DataSerializer.SaveType.BASE);

                //The data is null *for some reason* check the backup
                if (persistentData == null)
                {
                    //Again, If we have data in the backup, but not in the base, we should probably look at the backup data, validate it, maybe load it
                    if (ValidateBaseSave((PersistentSaveData)DataSerializer.Load<SaveObjectData>(SAVE_KEY, DataSerializer.SaveType.BASE)))
                    {
                        DataSerializer.RestoreBaseFile();
                        return LoadFromBaseFile();
                    }

                    //We don't have any Save data at all.
                    return new PersistentPlayerData();
                }

                //If the backup holds newer data than the base, validate it and maybe load it
                if (ValidateBaseSave((PersistentSaveData)DataSerializer.Load<SaveObjectData>(SAVE_KEY, DataSerializer.SaveType.BASE)))
                {
                    DataSerializer.RestoreBaseFile();
                    return LoadFromBaseFile();
                }
                else
                {
                    // Reached when the backup is missing, older, equal or conflicting; in the
                    // older case ValidateBaseSave has already copied the base over the backup.
                    var p = new PersistentPlayerData(persistentData);

                    return p;
                }
            }
            catch (Exception e)
            {
                Debug.LogError($"We found an error reading a save file: {e} - Stack Trace: {e.StackTrace}");
                SaveManager.SaveFileCorruptionDetector.Instance.SaveFileHasBeenCorrupted = true;
                DataSerializer.RestoreBaseFile();

                return LoadFromBaseFile();
            }
        }

        /// <summary>
        /// Reloads the base file from disk and refetches its data so that a file just restored from
        /// the backup is the one read.
        /// </summary>
        private static PersistentPlayerData LoadFromBaseFile()
        {
            DataSerializer.LoadFile(DataSerializer.SaveType.BASE);
            DataSerializer.FetchAllData<SaveObjectData>(DataSerializer.SaveType.BASE);
            DataSerializer.FetchAllData<SaveObjectData>(DataSerializer.SaveType.RUN);

            return new PersistentPlayerData((PersistentSaveData)DataSerializer.Load<SaveObjectData>(SAVE_KEY, DataSerializer.SaveType.BASE));
        }

        public void SavePersistentData(bool shouldSaveFile, bool validateBackup = false)
        {
            if(shouldSaveFile)
            {
                Debug.Log("Saving file");
            }

            // Sized by the class enum, so every class gets a slot in the saved array even when
            // CruciballLevels holds fewer entries.
            int[] crucibs = new int[Enum.GetValues(typeof(Peglin.ClassSystem.Class)).Length];
            for (int i = 0; i < CruciballLevels.Values.Count; i++)
            {
                crucibs[i] = CruciballLevels[(Peglin.ClassSystem.Class)i];
            }
            _cachedData = new PersistentSaveData(
                crucibs,
                RelicEffectsToInt(UnlockedRelics),
                UnlockedOrbs.ToArray(),
                RelicEffectsToInt(QueuedRelicUnlocks),
                QueuedOrbUnlocks.ToArray(),
                GetAchievementData(),
                IAPManager.FullGamePurchased || HasPurchasedFullGameUnlock,
                GetSelectedCruciballLevelsSaveFormat(),
                _bestiarySaveData
                );

            // With validation on, a strictly newer backup replaces the base and live state is
            // reinitialised from it. Initialize then sets _cachedData to the restored data, so the
            // Save below stores that data and not the state packed above. Otherwise the base file
            // is copied to the backup.
            if (validateBackup)
            {
                if (ValidateBaseSave(_cachedData))
                {
                    DataSerializer.RestoreBaseFile();
                    DataSerializer.LoadFile(DataSerializer.SaveType.BASE);
                    var loadedData = (PersistentSaveData)DataSerializer.Load<SaveObjectData>(SAVE_KEY, DataSerializer.SaveType.BASE);
                    Initialize(loadedData);
                }
                else
                {
                    DataSerializer.BackupBaseFile();
                }
            }


            _cachedData.Save();

            // Stats are snapshotted again on every save so the stored copy tracks _permanentStats.
            _cachedStats = new Stats.PermanentStats.PermanentStatsSaveData(_permanentStats);
            _cachedStats.Save();

            if (shouldSaveFile)
            {
                SaveManager.SaveBase();
            }
        }

        /// <summary>
        /// Writes only the achievement array into the cached save and saves the base file. Other
        /// live changes are included only if they were packed into _cachedData earlier.
        /// </summary>
        public void UpdateAchievements()
        {
            if (_cachedData != null)
            {
                _cachedData.AchievementData = GetAchievementData();
                _cachedData.Save();
                SaveManager.SaveBase();
            }
        }
        #endregion



        #region Logic
        /// <summary>
        /// Relics are stored by their enum integer value, and Initialize casts them back the same
        /// way.
        /// </summary>
        private int[] RelicEffectsToInt(List<Relics.RelicEffect> effects)
        {
            int[] retVal = new int[effects.Count];
            for (int i = 0; i < retVal.Length; i++)
            {
                retVal[i] = (int)effects[i];
            }
            return retVal;
        }

        /// <summary>
        /// Entry i is the Unlocked flag of achievement id i. Every id must exist in
        /// AchievementData.Achievements or the lookup throws.
        /// </summary>
        private bool[] GetAchievementData()
        {
            bool[] result = new bool[Enum.GetNames(typeof(AchievementData.AchievementId)).Length];
            for (int i = 0; i < result.Length; i++)
            {
                AchievementData.AchievementId id = (AchievementData.AchievementId)i;
                result[i] = AchievementData.Achievements[id].Unlocked;
            }
            return result;
        }
        /// <summary>
        /// Merges saved achievements into live ones. A saved true on a locked achievement unlocks
        /// it through AchievementManager, and live unlocks are never cleared. If that throws, the
        /// fallback copies the saved flags directly, so there a saved false does re-lock an
        /// achievement.
        /// </summary>
        private void VerifyAchievementData(bool[] loadedAchievementData)
        {
            if (loadedAchievementData == null)
            {
                return;
            }
            try
            {
                for (int i = 0; i < loadedAchievementData.Length; i++)
                {
                    AchievementData.AchievementId id = (AchievementData.AchievementId)i;
                    // Saved arrays may be longer than the current id set. Indices with no
                    // dictionary entry are logged and skipped.
                    if (!AchievementData.Achievements.ContainsKey(id))
                    {
                        Debug.LogWarning($"Did not find achievement {id} in dictionary");
                        continue;
                    }
                    bool unlockedAlready = AchievementData.Achievements[id].Unlocked;
                    if (loadedAchievementData[i] && !unlockedAlready)
                    {
                        AchievementManager.Instance.UnlockAchievement(AchievementData.Achievements[id], false);
                    }
                }
            }
            catch (Exception)
            {
                Debug.Log("Unlocking local achievements");
                for (int i = 0; i < loadedAchievementData.Length; i++)
                {
                    AchievementData.AchievementId id = (AchievementData.AchievementId)i;
                    if (!AchievementData.Achievements.ContainsKey(id))
                    {
                        Debug.LogWarning($"Did not find achievement {id} in dictionary");
                        continue;
                    }
                    AchievementData.Achievements[id].Unlocked = loadedAchievementData[i];
                }
            }
            AchievementsLoaded = true;
            OnAchievementsLoaded?.Invoke();
        }

        /// <summary>
        /// Returns without change if the relic is already unlocked. Only a first unlock is queued.
        /// </summary>
        public void SetRelicUnlocked(Relics.RelicEffect relic)
        {
            if (!UnlockedRelics.Contains(relic))
            {
                UnlockedRelics.Add(relic);
                QueuedRelicUnlocks.Add(relic);
            }
        }

        public void SetOrbUnlocked(string orbName)
        {
            if (!UnlockedOrbs.Contains(orbName))
            {
                UnlockedOrbs.Add(orbName);
                QueuedOrbUnlocks.Add(orbName);
            }
        }

        /// <summary>
        /// Returns true if at least one class has reached cruciball level 0 or higher.
        /// </summary>
        public bool AnyCruciballUnlocked()
        {
            foreach(var cl in CruciballLevels.Keys)
            {
                if(AnyCruciballUnlockedForClass(cl))
                {
                    return true;
                }
            }
            return false;
        }

        public bool AnyCruciballUnlockedForClass(Peglin.ClassSystem.Class c)
        {
            return CruciballLevels[c] >= 0;
        }

        /// <summary>
        /// One slot per class in enum order. A class missing from the selections is written as 0.
        /// </summary>
        public int[] GetSelectedCruciballLevelsSaveFormat()
        {
            int numClasses = Enum.GetValues(typeof(Peglin.ClassSystem.Class)).Length;
            int[] saveData = new int[numClasses];

            for(int i = 0; i < numClasses; ++i)
            {
                if(_selectedCruciballLevels.ContainsKey((Peglin.ClassSystem.Class)i))
                {
                    saveData[i] =  _selectedCruciballLevels[(Peglin.ClassSystem.Class)i];
                }
                else
                {
                    saveData[i] = 0;
                }
            }
            
            return saveData;
        }

        /// <summary>
        /// Returns true when the backup should replace the base. It loads the backup file itself
        /// and compares cruciball levels class by class over the base's length. For example, base
        /// [3,5] with backup [3,6] gives true, and backup [2,6] conflicts and gives false. Backup
        /// [2,5] copies the base over the backup and gives false. Equal levels give false.
        /// </summary>
        private static bool ValidateBaseSave(PersistentSaveData saveData)
        {
            DataSerializer.LoadFile(DataSerializer.SaveType.BACKUP);
            DataSerializer.FetchAllData<SaveObjectData>(DataSerializer.SaveType.BACKUP);

            if (DataSerializer.HasKey(SAVE_KEY, DataSerializer.SaveType.BACKUP))
            {
                var backupPersistentSaveData = (PersistentSaveData)DataSerializer.Load<SaveObjectData>(SAVE_KEY, DataSerializer.SaveType.BACKUP);

                //Whoops, the backup is also null, we must have destroyed the file somehow
                if (backupPersistentSaveData == null)
                {
                    return false;
                }

                //If we don't have anything in the base file, but we do have data in the backup, we should probably override the base save with backup data
                if (saveData == null)
                {
                    return true;
                }

                // A backup covering fewer classes than the base is never used. Extra classes in a
                // longer backup are ignored by the loop.
                if(backupPersistentSaveData.CruciballLevels.Length < saveData.CruciballLevels.Length)
                {
                    return false;
                }

                bool lowerPresent = false;
                bool higherPresent = false;
                for(int i = 0; i < saveData.CruciballLevels.Length; ++i)
                {
                    int level = saveData.CruciballLevels[i];
                    if(backupPersistentSaveData.CruciballLevels[i] < level)
                    {
                        lowerPresent = true;
                    }
                    if(backupPersistentSaveData.CruciballLevels[i] > level)
                    {
                        higherPresent = true;
                    }
                }

                if(lowerPresent && higherPresent)
                {
                    //something is weird with the file, maybe mix ins corrupt it
                    Debug.LogError($"We've found conflicting data in the backup and the base. We're not going to touch the backup OR the save file.");
                    return false;
                }

                // The backup has lower data than the base, re backup the file
                if (lowerPresent)
                {
                    Debug.Log($"Backing up the main save");
                    DataSerializer.BackupBaseFile();
                    return false;
                }

                //The backup file is newer than the base file, so we override the base save with the backup
                if (higherPresent)
                {
                    Debug.Log($"We've found backup data with newer data. Copying the base save to *.bak.base, and restoring the backup...");
                    return true;
                }
            }
            //If we aren't saving the base file to match the backup, do nothing
            return false;
        }
        #endregion
    }

    #region Data objects
    /// <summary>
    /// Serialized form of PersistentPlayerData. Cruciball and selected-level arrays are indexed by
    /// class ordinal, relics are enum integers, and achievements are indexed by achievement id.
    /// </summary>
    public class PersistentSaveData : SaveObjectData
    {
        public override string Name => PersistentPlayerData.SAVE_KEY;

        public bool ActiveCruciball;

        [SerializeField] private int[] _cruciballLevels;
        public int[] CruciballLevels => _cruciballLevels;

        [SerializeField] private string[] _unlockedOrbs;
        public string[] UnlockedOrbs => _unlockedOrbs;

        [SerializeField] private string[] _queuedOrbUnlocks;
        public string[] QueuedOrbUnlocks => _queuedOrbUnlocks;

        [SerializeField] private int[] _unlockedRelics;
        public int[] UnlockedRelics => _unlockedRelics;

        [SerializeField] private int[] _queuedRelicUnlocks;
        public int[] QueuedRelicUnlocks => _queuedRelicUnlocks;

        [SerializeField] private Battle.Enemies.EnemyData.BestiarySaveData _bestiarySaveData;
        public Battle.Enemies.EnemyData.BestiarySaveData BestiarySaveData => _bestiarySaveData;

        [SerializeField] private bool[] _achievementData;
        public bool[] AchievementData
        {
            get => _achievementData;
            set => _achievementData = value;
        }

        [SerializeField] private bool _hasPurchasedFullGameUnlock;
        public bool HasPurchasedFullGameUnlock => _hasPurchasedFullGameUnlock;

        [SerializeField] private int[] _selectedCruciballLevels;
        public int[] SelectedCruciballLevels
        {
            get => _selectedCruciballLevels;
            set => _selectedCruciballLevels = value;
        }

        /// <summary>
        /// Stores the given arrays and bestiary as they are, with no copying or validation. The
        /// first argument holds the highest reached level per class.
        /// </summary>
        public PersistentSaveData(
            int[] maxCruciballLevel, 
            int[] unlockedRelics, 
            string[] unlockedOrbs, 
            int[] queuedRelicUnlocks,
            string[] queuedOrbUnlocks,
            bool[] achievementData, 
            bool hasPurchasedFullGameUnlock, 
            int[] selectedCruciballLevels,
            Battle.Enemies.EnemyData.BestiarySaveData bestiary
            ) : 
            base(false, DataSerializer.SaveType.BASE)
        {
            _cruciballLevels = maxCruciballLevel;
            _unlockedOrbs = unlockedOrbs;
            _unlockedRelics = unlockedRelics;
            _queuedOrbUnlocks = queuedOrbUnlocks;
            _queuedRelicUnlocks = queuedRelicUnlocks;
            _achievementData = achievementData;
            _hasPurchasedFullGameUnlock = hasPurchasedFullGameUnlock;
            _selectedCruciballLevels = selectedCruciballLevels;
            _bestiarySaveData = bestiary;
        }
    }
    #endregion
}
