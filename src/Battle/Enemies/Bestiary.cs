using System.Collections.Generic;
using UnityEngine;


namespace Battle.Enemies
{
    
    /// The bestiary is an asset that contains all the data about enemies in the encirclopedia.
    [CreateAssetMenu(menuName = "Encirclopedia/Bestiary")]
    public class Bestiary : ScriptableObject
    {
        /// The list of every enemy in the bestiary.
        public EnemyData[] enemyDataList;
        
        /// The dictionary of every enemy in the bestiary, backed by the enemyDataList.
        /// Constructed at run time
        private Dictionary<string, EnemyData> bestiaryDict;

        /// <summary>
        /// Puts the given save data into the bestiary entries.
        /// </summary>
        public void UpdateFromSaveData(EnemyData.EnemySaveData[] saveData)
        {
            // The dictionary is rebuilt on every call, so entries from earlier calls never linger.
            bestiaryDict = new Dictionary<string, EnemyData>();

            foreach (EnemyData enemyData in enemyDataList)
            {
                // Add throws on a duplicate key, so every entry in enemyDataList needs a unique
                // LocKey.
                bestiaryDict.Add(enemyData.LocKey, enemyData);
            }

            // Save records with no matching entry are skipped, and entries with no record keep
            // whatever values they already hold.
            foreach (EnemyData.EnemySaveData enemySaveData in saveData)
            {
                if (bestiaryDict.TryGetValue(enemySaveData.LocKey, out EnemyData bestiaryEntry))
                {
                    // All five progress fields are overwritten from the record, not merged with
                    // what the entry held.
                    bestiaryEntry.Seen = enemySaveData.Seen;
                    bestiaryEntry.Killed = enemySaveData.Killed;
                    bestiaryEntry.KilledBy = enemySaveData.KilledBy; 
                    bestiaryEntry.CardDrop = enemySaveData.CardDrop;
                    bestiaryEntry.LootDrop = enemySaveData.LootDrop;
                }
            }
        }
    }
}
