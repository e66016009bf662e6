using Peglin.Achievements;
using UnityEngine;

namespace Achievements
{
    /// <summary>
    /// Counts slimed pegs hit one after another in one attack; a run of
    /// SLIME_HITS_IN_A_ROW_FOR_ACHIEVEMENT unlocks the multiple slime bounces achievement. A peg
    /// without slime breaks the run, and the count starts again at each attack and at battle end.
    /// </summary>
    public class SlimeHitsAchievementChecker : MonoBehaviour
    {
        private int _slimeHitsInARow;

        private void OnEnable()
        {
            Peg.OnPegHit += CountSlimeHit;
            BattleController.OnAttackStarted += ResetCount;
            BattleController.OnBattleEnded += ResetCount;
        }

        private void OnDisable()
        {
            Peg.OnPegHit -= CountSlimeHit;
            BattleController.OnAttackStarted -= ResetCount;
            BattleController.OnBattleEnded -= ResetCount;
        }

        private void CountSlimeHit(Peg.PegType pegType, Peg peg)
        {
            if (peg == null || peg.slimeType == Peg.SlimeType.None)
            {
                _slimeHitsInARow = 0;
                return;
            }

            _slimeHitsInARow++;
            if (_slimeHitsInARow >= AchievementData.SLIME_HITS_IN_A_ROW_FOR_ACHIEVEMENT)
            {
                AchievementManager.Instance.UnlockAchievement(AchievementData.AchievementId.MULTIPLE_SLIME_BOUNCES);
                // The achievement is had; nothing is left to count.
                Destroy(gameObject);
            }
        }

        private void ResetCount()
        {
            _slimeHitsInARow = 0;
        }
    }
}
