/*
 * Unlocks the configured achievement whenever a battle victory fires while this component is
 * enabled; the manager ignores repeats once the achievement is unlocked.
 */
using UnityEngine;

namespace Peglin.Achievements
{
    public class UnlockAchievementOnBattleWin : MonoBehaviour
    {
        public AchievementData.AchievementId AchievementToUnlock;

        public void OnEnable()
        {                       
            BattleController.OnVictory += UnlockAchievement;
        }

        private void UnlockAchievement()
        {
            // Throws if the shared table lacks the id, for instance before InitializeAchievements
            // has run.
            AchievementManager.Instance.UnlockAchievement(AchievementData.Achievements[AchievementToUnlock]);            
        }

        private void OnDisable()
        {
            BattleController.OnVictory -= UnlockAchievement;
        }
    }
}
