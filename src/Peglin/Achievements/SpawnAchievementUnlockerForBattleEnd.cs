/*
 * On its first enable, creates a separate GameObject with an UnlockAchievementOnBattleWin holding
 * this id; _spawned stops later enables from creating more.
 */
using UnityEngine;

namespace Peglin.Achievements
{
    public class SpawnAchievementUnlockerForBattleEnd : MonoBehaviour
    {
        public AchievementData.AchievementId AchievementToUnlock;

        bool _spawned = false;
        private void OnEnable()
        {
            if (!_spawned)
            {
                GameObject child = new GameObject("BattleEndAchievementUnlocker");
                // The child subscribes in OnEnable before the id is assigned here; the id is read
                // only later, when victory fires.
                var script = child.AddComponent<UnlockAchievementOnBattleWin>();
                script.AchievementToUnlock = AchievementToUnlock;
                _spawned = true;
            }
        }
    }
}
