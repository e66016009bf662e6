/*
 * Holds an editor-authored list of Achievement assets and serves them by id, keeping each entry's
 * Unlocked flag in step with the runtime table AchievementData.Achievements. GetAchievement builds
 * the lookup dictionary on first use, then copies the current unlocked state onto the returned
 * asset on every call. GetProgression reads unlocked states straight from the runtime table
 * instead of the dictionary.
 */
using System;
using System.Collections.Generic;
using Peglin.Achievements;
using UnityEngine;

namespace Achievements
{
    [Serializable]
    [CreateAssetMenu(menuName = "Achievements/Achievement Database")]
    public class AchievementDatabase : ScriptableObject
    {
        [SerializeField] 
        public List<Achievement> achievementList = new (1);
        
        /// <summary>
        /// Built lazily by LoadAchievementDictionary and stays null until the first GetAchievement
        /// call.
        /// </summary>
        private Dictionary<AchievementData.AchievementId, Achievement> achievementLookupDictionary;

        public Achievement GetAchievement(AchievementData.AchievementId id)
        {
            if(achievementLookupDictionary == null)
                LoadAchievementDictionary();

            if (achievementLookupDictionary.TryGetValue(id, out var returnAchievement))
            {
                // The cached asset may hold an old value, so its Unlocked flag is refreshed from
                // the runtime table on every lookup, not only at load time.
                returnAchievement.Unlocked = AchievementData.Achievements[returnAchievement.Id].Unlocked;
                return returnAchievement;
            }

            // Ids absent from the list, or skipped during loading, return null.
            return null;
        }

        private void LoadAchievementDictionary()
        {
            if (achievementLookupDictionary == null)
            {
                achievementLookupDictionary = new Dictionary<AchievementData.AchievementId, Achievement>();
            }
            else
            {
                achievementLookupDictionary.Clear();
            }

            foreach (var achievement in achievementList)
            {
                //if achievement is removed, but still in the database, dont add it
                if (!AchievementData.Achievements.ContainsKey(achievement.Id))
                {
                    Debug.LogWarning(string.Format("Did not find achievement in Database {0} in achievements in code", achievement.Id));
                    continue;
                }
                
                //make sure that the locked state is the same value
                achievement.Unlocked = AchievementData.Achievements[achievement.Id].Unlocked;
                // TryAdd keeps the first asset when two list entries share an id, and later
                // duplicates are dropped without a warning.
                achievementLookupDictionary.TryAdd(achievement.Id, achievement);
            }
        }

        public (int unlocked, int total) GetProgression()
        {
            // Total is the raw list length, so a duplicated entry counts twice. For example, 3
            // entries with 1 unlocked gives (1, 3).
            int totalAchievements = achievementList.Count;
            int unlockedAchievements = 0;
            
            foreach (var achievement in achievementList)
            {
                if(AchievementData.Achievements[achievement.Id].Unlocked)
                    unlockedAchievements++;
            }

            return (unlockedAchievements, totalAchievements);
        }
    }
}
