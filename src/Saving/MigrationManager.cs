using System;
using System.Collections.Generic;
using static Stats.PermanentStats;
using ToolBox.Serialization;
using UnityEngine;

namespace Saving
{
    public static class MigrationManager
    {
        //this class holds all versions that need a save migration
        //updates to the game will add here as new methods are added to manage updating old save data
        public static Dictionary<Version, Action> versionActionMap = new() {
            { new Version(1,2), CleanupRunStatistics },
            { new Version(1,0), DeleteRunDataFromBaseFile },
        };
        
        //we rely on this to tell us what order to run stuff
        public static List<Version> orderedVersionList = new() {
            new Version(1, 0),
            new Version(1, 2),
        };


        public static void CheckAndRunMigrations(Version from)
        {
            List<Version> toRun = new List<Version>();
            for (int i = 0; i < orderedVersionList.Count; i++)
            {
                //if the version is equal to or "less" than the version we're tracking, we need to run this!
                if (from.CompareTo(orderedVersionList[i]) <= 0)
                {
                    toRun.Add(orderedVersionList[i]);
                }
            }

            foreach (var v in toRun)
            {
                Debug.Log($"Found migration {versionActionMap[v].Method.Name} for version {v}");
                versionActionMap[v]();
            }
        }
        
        private static void DeleteRunDataFromBaseFile()
        {
            Debug.Log("Fetching run data in base file for deletion...");
            var results = DataSerializer.FetchAllData<SaveObjectData>(DataSerializer.SaveType.BASE);
            int count = 0;
            foreach (var obj in results)
            {
                // Only objects flagged to be deleted on a lost run are removed from the base file,
                // whatever store their own save type names.
                if (obj != null && obj.DeleteOnLose)
                {
                    count++;
                    DataSerializer.DeleteKey(obj.Name, DataSerializer.SaveType.BASE);
                }
            }
            Debug.Log($"Deleted {count} objects from the base save file!");
        }
        
        private static void CleanupRunStatistics()
        {
            //clean up old version one stuff
            var data = DataSerializer.Load<SaveObjectData>(PermanentStatsSaveData.KEY, DataSerializer.SaveType.BASE);
            if (data != null)
            {
                data.Delete();   
                Debug.Log("Deleted existing permanent stats");
            }

            // The in-memory stats are cleared and saved even when no stored entry was found, so
            // the reset always persists.
            PersistentPlayerData.Instance.PermanentStats.Clear();
            PersistentPlayerData.Instance.SavePersistentData(true, false);
        }
    }
}
