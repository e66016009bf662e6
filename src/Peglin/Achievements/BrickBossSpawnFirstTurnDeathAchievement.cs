/*
 * When this component wakes, it creates a separate, unparented GameObject that carries the
 * BrickBoss first-turn tracker.
 */
using UnityEngine;

namespace Peglin.Achievements
{
    public class BrickBossSpawnFirstTurnDeathAchievement : MonoBehaviour
    {
        private void Awake()
        {
            GameObject child = new GameObject("BrickBossFirstTurnDeathUnlocker");
            child.AddComponent<BrickBossFirstTurnDeathAchievementUnlocker>();
        }
    }
}
