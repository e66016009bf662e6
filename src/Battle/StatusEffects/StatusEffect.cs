using System;
using UnityEngine;

namespace Battle.StatusEffects
{
    /// <summary>
    /// One status effect: its type and its intensity (the stack count). Enemies, orbs and relics
    /// configure these in the inspector; holders keep one per type and stack onto it.
    /// </summary>
    [Serializable]
    public class StatusEffect
    {
        [SerializeField] private StatusEffectType _effectType;
        [SerializeField] private int _intensity;

        public StatusEffectType EffectType => _effectType;

        public int Intensity
        {
            get => _intensity;
            set => _intensity = value;
        }

        public StatusEffect(StatusEffectType effectType, int intensity)
        {
            _effectType = effectType;
            _intensity = intensity;
        }

        /// <summary>
        /// A copy, so that changes to the new effect leave a configured template untouched.
        /// </summary>
        public StatusEffect(StatusEffect other)
        {
            _effectType = other.EffectType;
            _intensity = other.Intensity;
        }

        /// <summary>
        /// Effects that harm their holder. Relics that raise or count negative effects go by this.
        /// </summary>
        public static bool IsStatusEffectDebuff(StatusEffectType type)
        {
            switch (type)
            {
                case StatusEffectType.Poison:
                case StatusEffectType.Blind:
                case StatusEffectType.Thorned:
                case StatusEffectType.Stunned:
                case StatusEffectType.Confusion:
                case StatusEffectType.Exploitaball:
                case StatusEffectType.Transpherency:
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Effects that lose one intensity each turn when their holder resolves its effects. The
        /// others stay until they are used up or removed.
        /// </summary>
        public static bool IsStatusEffectPerishable(StatusEffectType type)
        {
            switch (type)
            {
                case StatusEffectType.Poison:
                case StatusEffectType.Blind:
                case StatusEffectType.Thorned:
                case StatusEffectType.Stunned:
                case StatusEffectType.Confusion:
                case StatusEffectType.Exploitaball:
                case StatusEffectType.Transpherency:
                    return true;
                default:
                    return false;
            }
        }
    }
}
