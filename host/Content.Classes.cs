// The main menu's second class, the Balladin: not yet unlocked (its achievement unlocks it), so the character
// select shows its unlock condition and its silhouette. A locked class starts no run: it has no loadout.
using Peglin.Achievements;
using Peglin.ClassSystem;
using PeglinUI.MainMenu;
using UnityEngine;

namespace Host
{
    public static partial class Content
    {
        /// <summary>The locked class's character on the main menu (a SelectableCharacter).</summary>
        public static GameObject BalladinCharacter { get; private set; }

        private static GameObject LockedCharacter()
        {
            return Prefab("Balladin", go =>
            {
                go.AddComponent<BoxCollider2D>().size = new Vector2(1.5f, 1.5f);
                var character = go.AddComponent<SelectableCharacter>();
                character.characterClass = Class.Balladin;
                character.unlockAchievementId = AchievementData.AchievementId.SHIELD_AMOUNT_AT_END_OF_BATTLE;
                character.classNameLocKey = "Classes/warrior_class_title";
                character.classDescriptionLocKey = "Classes/warrior_class_description";
                character.classUnlockMethodLocKey = "Classes/warrior_unlock_method";
                character.idleSprite = BlankSprite("balladin");
                character.lockedSprite = BlankSprite("balladin_locked");
                character.nameScrollImage = BlankSprite("balladin_name_scroll");
                GameObject body = Child(go, "BalladinSprite");
                body.AddComponent<SpriteRenderer>().sprite = character.idleSprite;
                body.AddComponent<Animator>();
                body.AddComponent<Peglin.AnimationEventBroadcaster>();
                character.highlight = Child(go, "BalladinHighlight");
                character.highlight.SetActive(false);
            });
        }
    }
}
