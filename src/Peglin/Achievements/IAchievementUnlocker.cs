namespace Peglin.Achievements
{
    /// <summary>
    /// A platform's achievement service (a store, or the debug one) that AchievementManager unlocks
    /// achievements through.
    /// </summary>
    public interface IAchievementUnlocker
    {
        /// <summary>
        /// Reads the platform's achievement state into the local achievement data.
        /// </summary>
        void SetupAchievementData();

        void UnlockAchievement(Achievement a);
    }
}
