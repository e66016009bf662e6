/*
 * Unlocks the first-turn boss achievement when this enemy takes damage that leaves its health at
 * zero or below, after its own spawn event and before any turn completes. The spawn handler opens
 * that window and the turn-complete handler closes it, both through one flag.
 */
using Battle.Enemies;
using UnityEngine;

namespace Peglin.Achievements
{
    [RequireComponent(typeof(Enemy))]
    public class UnlockAchievementOnFirstTurnDeath : MonoBehaviour
    {
        bool canUnlockAchievement;
        Enemy thisEnemy;

        private void OnEnable()
        {
            if (thisEnemy == null)
            {
                thisEnemy = GetComponent<Enemy>();
            }
            // These events fire for every enemy, so each handler compares the sender with
            // thisEnemy.
            Enemy.OnEnemySpawned += EnableAchievement;
            BattleController.OnTurnComplete += DisableAchievement;
            Enemy.OnEnemyDamaged += UnlockAchievement;

            if (AchievementData.Achievements[AchievementData.AchievementId.DEFEAT_ANY_BOSS_FIRST_TURN].Unlocked)
            {
                // Setting enabled to false runs OnDisable, which removes the handlers just added,
                // so nothing is tracked once the achievement is unlocked.
                enabled = false;
            }
        }

        private void OnDisable()
        {
            Enemy.OnEnemySpawned -= EnableAchievement;
            BattleController.OnTurnComplete -= DisableAchievement;
            Enemy.OnEnemyDamaged -= UnlockAchievement;
        }

        void EnableAchievement(Enemy e)
        {
            if (e == thisEnemy)
            {
                canUnlockAchievement = true;
            }
        }

        void DisableAchievement()
        {
            if (canUnlockAchievement)
            {
                canUnlockAchievement = false;
            }
        }

        void UnlockAchievement(Enemy e, float damage)
        {
            if (!canUnlockAchievement) { return; }
            // Damage from any enemy arrives here; only this enemy at zero or below health counts.
            if (e == thisEnemy && e.CurrentHealth <= 0)
            {
                AchievementManager.Instance.UnlockAchievement(AchievementData.Achievements[AchievementData.AchievementId.DEFEAT_ANY_BOSS_FIRST_TURN]);
            }
        }        
    }
}
