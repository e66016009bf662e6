/*
 * Keeps a static table holding one Achievement per AchievementId, filled once, along with the enum
 * of ids itself. After filling the table it asks the AchievementManager singleton to set up
 * platform data, which creates that manager if it does not exist yet.
 */
using System.Collections.Generic;

namespace Peglin.Achievements
{
    public class AchievementData
    {
        public const int POISON_UNLOCK_AMOUNT = 40;
        public const int SLIME_HITS_IN_A_ROW_FOR_ACHIEVEMENT = 7;

        /// <summary>
        /// Shared by the manager, the platform unlocker and every trigger component; indexing it by
        /// id throws if InitializeAchievements has not run.
        /// </summary>
        public static Dictionary<AchievementId, Achievement> Achievements
            = new Dictionary<AchievementId, Achievement>();

        public static void InitializeAchievements()
        {
            // A non-empty table means an earlier call already filled it; adding the same ids again
            // would throw on duplicate keys.
            if (Achievements.Count > 0)
            {
                return;
            }

            foreach (AchievementId id in System.Enum.GetValues(typeof(AchievementId)))
            {
                Achievements.Add(id, new Achievement(id));
            }
            AchievementManager.Instance.SetupAchievementData();
        }

        // Steam strings: only will allow [a-z_A-Z]
        public enum AchievementId
        {
            /// <summary>
            /// Each name doubles as the platform achievement key through ToString, and its integer
            /// value picks the localization key, so renaming or reordering members changes both.
            /// </summary>
            DEFEAT_MOLE_BOSS,
            DEFEAT_SLIME_BOSS,
            DEFEAT_WALL_BOSS,
            DEFEAT_BALLISTA_BOSS,

            DEFEAT_ANY_BOSS_FIRST_TURN,
            DIE_IN_TEXT_SCENARIO,
            DEAL_EXACTLY_ONE_DAMAGE,
            DEAL_X_DAMAGE_IN_ONE_SHOT,
            DEAL_EXACT_DAMAGE_TO_ENEMY,

            CLEAR_PEGBOARD,
            HIT_X_PEGS_IN_ONE_SHOT,
            LEAVE_ENEMY_WITH_ONE_HEALTH,

            BRAMBLE_ENEMY_FOR_X_TURNS,

            DEFEAT_MOLE_TREE,
            DEFEAT_BRICK_BOSS,

            DEFEAT_SAPPER_BOSS,
            REACH_CRUCIBALL_5,
            REACH_CRUCIBALL_10,
            REACH_CRUCIBALL_15,

            MULTIPLE_SLIME_BOUNCES,
            POISON_AMOUNT_ON_ENEMY,
            SHIELD_AMOUNT_AT_END_OF_BATTLE,

            DEFEAT_LESHY_BOSS,
            DEFEAT_PAINTER_BOSS,

            DEFEAT_DRAGON_BOSS,
            ASSEMBLE_ASSEMBALL,

            MULTIPLE_CRITS,
            SPAWN_ALL_MINIONS,
            CLEAN_SHOP,
            MULTIPLE_MULTIBALLS,
            THREE_BRAMBALLS_STUCK_IN_VINES,
            FINISH_RUN_WITH_TWO_EGGS,
        }
    }
}
