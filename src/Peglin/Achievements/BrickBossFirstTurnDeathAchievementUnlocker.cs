/*
 * Tracks the enemies tagged BrickBoss at Start and unlocks the first-turn boss achievement when,
 * as any enemy is destroyed, every tracked one has exactly zero health. One flag carries
 * eligibility: the turn-complete and spawn handlers can only clear it, so eligibility ends after
 * the first completed turn or when an untracked enemy spawns.
 */
using Battle.Enemies;
using System.Collections.Generic;
using UnityEngine;

namespace Peglin.Achievements
{
    public class BrickBossFirstTurnDeathAchievementUnlocker : MonoBehaviour
    {
        List<Enemy> _enemiesToTrack = new List<Enemy>();

        bool canUnlockAchievement = true;
        private void Start()
        {
            _enemiesToTrack.Clear();

            foreach (GameObject go in GameObject.FindGameObjectsWithTag("BrickBoss"))
            {
                _enemiesToTrack.Add(go.GetComponent<Enemy>());            
            }

            Enemy.OnEnemySpawned += AddEnemyToTrack;
            BattleController.OnTurnComplete += DisableAchievement;
            Enemy.OnEnemyDestroyed += CheckAndUnlockAchievement;
        }

        private void OnDisable()
        {
            Enemy.OnEnemySpawned -= AddEnemyToTrack;
            BattleController.OnTurnComplete -= DisableAchievement;
            Enemy.OnEnemyDestroyed -= CheckAndUnlockAchievement;
        }

        void AddEnemyToTrack(Enemy e)
        {
            // Any spawn of an enemy outside the tracked list ends eligibility for this battle.
            if (!_enemiesToTrack.Contains(e))
            {
                canUnlockAchievement = false;
            }
        }

        void DisableAchievement()
        {
            if (canUnlockAchievement)
            {
                canUnlockAchievement = false;
            }
        }

        void CheckAndUnlockAchievement(Enemy enemy)
        {
            if (!canUnlockAchievement) { return; }
            // Counts tracked bosses at zero health; with two tracked and one at zero the count is
            // 1 and nothing unlocks, while an empty list gives 0 equal to 0 and unlocks.
            int deadEnemies = 0;
            foreach (Enemy e in _enemiesToTrack)
            {
                if (e.CurrentHealth == 0)
                {
                    deadEnemies++;            
                }
            }

            if (deadEnemies == _enemiesToTrack.Count)
            {
                AchievementManager.Instance.UnlockAchievement(AchievementData.Achievements[AchievementData.AchievementId.DEFEAT_ANY_BOSS_FIRST_TURN]);
            }
        }
    }
}
