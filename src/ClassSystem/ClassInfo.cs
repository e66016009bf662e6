/*
 * Asset describing one playable class: its localisation keys, its sprites and how it becomes
 * available. ClassUnlocked returns true for starter classes and otherwise reads the unlock flag of
 * unlockAchievementId from the runtime achievement table.
 */
using Peglin.Achievements;
using Peglin.ClassSystem;
using UnityEngine;

namespace ClassSystem
{
    [CreateAssetMenu(fileName = "ClassInfo", menuName = "Classes/ClassInfo")]
    public class ClassInfo : ScriptableObject
    {
        public Class characterClass;
        public bool startsUnlocked;

        public string classNameLocKey;
        public string classDescriptionLocKey;
        public string classRelicNameLocKey;
        public string classRelicDescriptionLocKey;
        public string classUnlockMethodLocKey;
        /// <summary>
        /// Consulted only when startsUnlocked is false.
        /// </summary>
        public AchievementData.AchievementId unlockAchievementId = AchievementData.AchievementId.POISON_AMOUNT_ON_ENEMY;

        public Sprite classSprite;
        public Sprite classRelicIcon;
        public Sprite nameScrollImage;
        public Sprite lockedSprite;
        public Sprite tabSprite;

        public bool ClassUnlocked()
        {
            if (startsUnlocked)
                return true;

            return AchievementData.Achievements[unlockAchievementId].Unlocked;
        }
    }
}
