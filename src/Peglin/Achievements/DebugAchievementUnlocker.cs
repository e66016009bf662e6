/*
 * Implements the unlocker interface with logging only: setup checks that each table key matches
 * its achievement's Id, and unlock sets the local flag once.
 */
using UnityEngine;

namespace Peglin.Achievements
{
    public class DebugAchievementUnlocker : MonoBehaviour, IAchievementUnlocker
    {
        public void SetupAchievementData()
        {
            Debug.Log("Setting up achievement data... Debug achievements set to default.");

            Debug.Log("Testing static achievement data...");
            foreach (var kvp in AchievementData.Achievements)
            {
                // A mismatch means a lookup by id returns a different achievement; it is only
                // logged, not corrected.
                if (kvp.Key != kvp.Value.Id)
                {
                    Debug.LogError(string.Format("Achievement key {0} does not match value {1} in achievement data!", kvp.Key, kvp.Value.Id));
                }
            }
        }

        public void UnlockAchievement(Achievement a)
        {
            Debug.Log(string.Format("Requested Achievement {0} unlock...", a.Id));
            if (!a.Unlocked)
            {
                Debug.Log(string.Format("Achievement {0} unlocked!", a.Id));
                a.Unlocked = true;
            }            
        }
    }
}
