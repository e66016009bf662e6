/*
 * Unlocks a configured achievement when the Enemy on the same GameObject is destroyed, optionally
 * only within one map act.
 */
using Battle.Enemies;
using UnityEngine;

namespace Peglin.Achievements
{
    public class UnlockAchievementOnThisEnemyDying : MonoBehaviour
    {
        public AchievementData.AchievementId AchToUnlock;

        private void OnEnable()
        {
            Enemy.OnEnemyDestroyed += CheckAndUnlockAchievement;
        }

        private void OnDisable()
        {
            Enemy.OnEnemyDestroyed -= CheckAndUnlockAchievement;
        }

        /// <summary>
        /// A value of zero or below skips the act check; with 2, a death in any act other than 2 is
        /// ignored.
        /// </summary>
        public int ActRequirement = -1;
        void CheckAndUnlockAchievement(Enemy enemy)
        {
            if (ActRequirement > 0 && Map.MapController.instance.Act != ActRequirement)
            {
                return;
            }
            // If the achievement is already unlocked, the next destroyed-enemy event in a matching
            // act turns this component off, which unsubscribes it.
            if (AchievementData.Achievements[AchToUnlock].Unlocked)
            {
                enabled = false;
            }
            else if (enemy == this.GetComponent<Enemy>())
            {
                AchievementManager.Instance.UnlockAchievement(AchievementData.Achievements[AchToUnlock]);
            }
        }
    }
}
