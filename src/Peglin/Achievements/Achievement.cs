/*
 * Holds one achievement's id, unlocked flag and two sprites, and builds its localized name and
 * description from the id's integer value.
 */
using I2.Loc;
using UnityEngine;

namespace Peglin.Achievements
{
    [System.Serializable]
    public class Achievement
    {
        public AchievementData.AchievementId Id;
        public bool Unlocked;
        public Sprite UnlockedImage;
        public Sprite LockedImage;

        /// <summary>
        /// The key is prefix, enum number, suffix: for DEFEAT_MOLE_BOSS, value 0, the name key is
        /// Achievements/NEW_ACHIEVEMENT_16_0_NAME, so reordering the enum shifts every key.
        /// </summary>
        public string Name => LocalizationManager.GetTranslation(string.Format("{0}{1}{2}", LOC_PREFIX, (int)Id, LOC_NAME_SUFFIX));

        public string Description => LocalizationManager.GetTranslation(string.Format("{0}{1}{2}", LOC_PREFIX, (int)Id, LOC_DESC_SUFFIX));
       
        public Achievement(AchievementData.AchievementId id)
        {
            Id = id;
            Unlocked = false;
        }

        static readonly string LOC_PREFIX = "Achievements/NEW_ACHIEVEMENT_16_";
        static readonly string LOC_NAME_SUFFIX = "_NAME";
        static readonly string LOC_DESC_SUFFIX = "_DESC";

        
    }
}
