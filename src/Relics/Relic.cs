/*
 * Defines a relic asset that holds localization keys, English display text, a sprite, a use sound,
 * an effect and a global rarity. Its name and description keys are built from locKey and descMod,
 * and two relics are equal only when base object equality holds and their effects match.
 */
using System;
using UnityEngine;
using NaughtyAttributes;

namespace Relics
{
    [CreateAssetMenu(fileName = "NewRelic", menuName = "Relics/Relic"), Serializable]
    public class Relic : ScriptableObject, IEquatable<Relic>
    {
        public static string RELIC_LOCKED_BASE_KEY = "Menu/locked_relic_description";
        [Tooltip("Used in case we need an alternate description. For example super_boots_desc2 since we're tweaking it so frequently")]
        public string descMod = "";

        public string locKey;

        [ReadOnly]
        public string englishDisplayName;
        [ReadOnly]
        public string englishDescription;
        [ReadOnly]
        public string englishLockedDescription;
        public Sprite sprite;
        public AudioClip useSfx;
        public RelicEffect effect;
        public RelicRarity globalRarity;

        /// <summary>
        /// With locKey "abc" and descMod "2", the keys are "Relics/abc_name", "Relics/abc_desc2"
        /// and "Relics/abc_desc2_locked"; an empty descMod drops the suffix.
        /// </summary>
        public string nameKey => "Relics/" + locKey + "_name";
        public string descKey => "Relics/" + locKey + "_desc" + descMod;
        public string lockedInfoKey => "Relics/" + locKey + "_desc" + descMod + "_locked";

        public override bool Equals(object obj) => Equals(obj as Relic);
        public bool Equals(Relic other) => other != null && base.Equals(other) && effect == other.effect;

        /// <summary>
        /// Mixes the base hash with the effect hash, so relics equal under Equals also hash alike.
        /// </summary>
        public override int GetHashCode() => (unchecked(-1818206230 * -1521134295) + base.GetHashCode()) * -1521134295 + effect.GetHashCode();
    }
}
