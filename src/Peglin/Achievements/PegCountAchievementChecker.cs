/*
 * Counts peg hits between resets and records the highest count in the current run's stats. When a
 * reset finds 1000 or more hits, it unlocks the peg-count achievement. Resets happen when an
 * attack starts and when a battle ends, so each count covers one attack.
 */
using UnityEngine;

namespace Peglin.Achievements
{
    public class PegCountAchievementChecker : MonoBehaviour
    {
        static readonly int PEGS_FOR_ACHIEVEMENT = 1000;

        int _pegCounter = 0;

        private void OnEnable()
        {
            Peg.OnPegHit += CountUp;                      
            BattleController.OnAttackStarted += Reset;      
            BattleController.OnBattleEnded += Reset;    
        }

        private void OnDisable()
        {
            Peg.OnPegHit -= CountUp;                     
            BattleController.OnAttackStarted -= Reset;
            BattleController.OnBattleEnded -= Reset;
        }

        void CountUp(Peg.PegType pegType, Peg peg)
        {
            _pegCounter++;
            if (StaticGameData.CurrentRunStats != null && StaticGameData.CurrentRunStats.mostPegsHitInOneTurn < _pegCounter)
            {
                StaticGameData.CurrentRunStats.mostPegsHitInOneTurn = _pegCounter;
            }
        } 
        
        void Reset()
        {
            // The check runs at reset rather than on each hit, so the total when the next attack
            // starts or the battle ends decides the unlock; 999 hits unlocks nothing.
            if (_pegCounter >= PEGS_FOR_ACHIEVEMENT)
            {
                AchievementManager.Instance.UnlockAchievement(AchievementData.Achievements[AchievementData.AchievementId.HIT_X_PEGS_IN_ONE_SHOT]);
            }
            _pegCounter = 0;
        }
    }
}
