/*
 * Implements the achievement unlocker with two methods whose only effect is logging a warning.
 */
using Peglin.Achievements;
using UnityEngine;

public class SteamStatsManager : MonoBehaviour, IAchievementUnlocker
{
    public void UnlockAchievement(Achievement a)
    {
        Debug.LogWarning("Steamworks Achievement interface called even though Steamworks is disabled!");
    }

    public void SetupAchievementData()
    {
        Debug.LogWarning("Steamworks Achievement interface called even though Steamworks is disabled!");
    }
}
