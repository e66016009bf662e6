using System;
using UnityEngine;

namespace Battle.StatusEffects
{
    /// <summary>
    /// The shared data of the status effects: the numbers their rules use, and per type the icon
    /// and the localization terms (under "Statuses/") of the name and of the descriptions shown
    /// for an effect on an enemy and on the player.
    /// </summary>
    [CreateAssetMenu(menuName = "Battle/Status Effect Data")]
    public class StatusEffectData : ScriptableObject
    {
        // Damage per Poison stack dealt when the holder resolves its effects.
        public const float POISON_DAMAGE_MULTIPLIER = 1f;
        // Part of a crit hit's damage added per Exploitaball stack.
        public const float EXPLOITABALL_BONUS_DAMAGE_PER_STACK = 0.1f;
        // A Blind enemy misses with the base chance plus this much per stack.
        public const float BLIND_BASE_MISS_CHANCE = 0.2f;
        public const float BLIND_ADDITIONAL_PER_STAT = 0.02f;
        // Dodge chance per Ballusion stack, and the part of the stacks kept after a dodge.
        public const float BALLUSION_EVASION_PER_STACK = 0.02f;
        public const float BALLUSION_REDUCTION_PERCENTAGE = 0.75f;

        [Serializable]
        public class StatusEffectInfo
        {
            public StatusEffectType type;
            public Sprite icon;
            public string nameKey;
            public string enemyDescriptionKey;
            public string playerDescriptionKey;
        }

        [SerializeField] private StatusEffectInfo[] _statusEffects;

        public Sprite GetStatusEffectIcon(StatusEffectType type)
        {
            StatusEffectInfo info = GetInfo(type);
            return info != null ? info.icon : null;
        }

        /// <summary>
        /// The term of the effect's name; the type's own name where no entry gives one.
        /// </summary>
        public string GetStatusEffectName(StatusEffectType type)
        {
            StatusEffectInfo info = GetInfo(type);
            return info != null && !string.IsNullOrEmpty(info.nameKey) ? info.nameKey : type.ToString();
        }

        /// <summary>
        /// The term of the description for an effect on the player or on an enemy. An entry
        /// without a player description uses the enemy one.
        /// </summary>
        public string GetStatusEffectDesc(StatusEffectType type, bool isOnPlayer)
        {
            StatusEffectInfo info = GetInfo(type);
            if (info == null)
            {
                return type + "_desc";
            }

            if (isOnPlayer && !string.IsNullOrEmpty(info.playerDescriptionKey))
            {
                return info.playerDescriptionKey;
            }

            return info.enemyDescriptionKey;
        }

        private StatusEffectInfo GetInfo(StatusEffectType type)
        {
            if (_statusEffects == null)
            {
                return null;
            }

            foreach (StatusEffectInfo info in _statusEffects)
            {
                if (info != null && info.type == type)
                {
                    return info;
                }
            }

            return null;
        }
    }
}
