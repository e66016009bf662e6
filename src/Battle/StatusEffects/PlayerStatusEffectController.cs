using System.Collections.Generic;
using Relics;
using UnityEngine;

namespace Battle.StatusEffects
{
    /// <summary>
    /// Keeps the player's status effects, one per type, beside the PlayerHealthController. Effects
    /// arrive through direct calls or through OnStatusEffectsAdded (enemies, pegs and orbs raise
    /// it), tick down at the end of the player's turn, and are shown by the StatusEffectIconManager
    /// under the player.
    /// </summary>
    public class PlayerStatusEffectController : MonoBehaviour
    {
        public delegate void StatusEffectsEvent(StatusEffect[] effects);
        /// <summary>
        /// Raised to give the player status effects; this controller applies them, and other
        /// listeners (such as the orb info) refresh what depends on them.
        /// </summary>
        public static StatusEffectsEvent OnStatusEffectsAdded;

        // Stacks are capped as on enemies.
        private const int MAX_INTENSITY = 999;
        private const int START_WITH_STRENGTH_AMOUNT = 1;

        private List<StatusEffect> _statusEffects = new List<StatusEffect>();
        private StatusEffectIconManager _statusEffectUI;
        private PlayerHealthController _healthController;
        private RelicManager _relicManager;
        private PegManager _pegManager;

        private void Awake()
        {
            _statusEffectUI = GetComponentInChildren<StatusEffectIconManager>(true);
            _healthController = GetComponent<PlayerHealthController>();
        }

        private void OnEnable()
        {
            OnStatusEffectsAdded += ApplyStatusEffects;
        }

        private void OnDisable()
        {
            OnStatusEffectsAdded -= ApplyStatusEffects;
        }

        /// <summary>
        /// Called by the BattleController once the battle is set up. Effects added before this show
        /// their icons now.
        /// </summary>
        public void Init(BattleController battleController, RelicManager relicManager, StatusEffectData statusEffectData, PegManager pegManager)
        {
            _relicManager = relicManager;
            _pegManager = pegManager;

            if (_statusEffectUI != null && statusEffectData != null)
            {
                _statusEffectUI.EffectData = statusEffectData;
                _statusEffectUI.UpdateStatusEffects(_statusEffects.ToArray());
            }
        }

        public void ApplyStatusEffects(StatusEffect[] effects)
        {
            if (effects == null)
            {
                return;
            }

            foreach (StatusEffect effect in effects)
            {
                if (effect != null)
                {
                    ApplyStatusEffect(effect);
                }
            }
        }

        /// <summary>
        /// Stacks the effect onto the one of its type, or adds a copy of it, so that a configured
        /// template is never changed. Empty types and intensities of 0 or less are ignored.
        /// Thorned grows bramball vines on the board, one per stack, and only the vines that fit
        /// are stacked.
        /// </summary>
        public void ApplyStatusEffect(StatusEffect statusEffect)
        {
            if (statusEffect.EffectType == StatusEffectType.None || statusEffect.Intensity <= 0)
            {
                return;
            }

            int intensity = statusEffect.Intensity;
            if (statusEffect.EffectType == StatusEffectType.Thorned && _pegManager != null)
            {
                intensity = _pegManager.CreateBramballVines(intensity);
                if (intensity <= 0)
                {
                    return;
                }
            }

            StatusEffect effect = GetEffect(statusEffect.EffectType);
            if (effect != null)
            {
                effect.Intensity = Mathf.Min(effect.Intensity + intensity, MAX_INTENSITY);
            }
            else
            {
                effect = new StatusEffect(statusEffect.EffectType, Mathf.Min(intensity, MAX_INTENSITY));
                _statusEffects.Add(effect);
            }

            //Track stats for run
            if (StaticGameData.CurrentRunStats != null)
            {
                if (StaticGameData.CurrentRunStats.stacksPerStatusEffect.ContainsKey(effect.EffectType))
                {
                    StaticGameData.CurrentRunStats.stacksPerStatusEffect[effect.EffectType] += intensity;
                }
                else
                {
                    StaticGameData.CurrentRunStats.stacksPerStatusEffect.Add(effect.EffectType, intensity);
                }
            }

            EffectChanged(effect);
        }

        /// <summary>
        /// Sets the intensity of the effect's type to the given one rather than adding to it; 0 or
        /// less removes the effect.
        /// </summary>
        public void UpdateStatusEffect(StatusEffect statusEffect)
        {
            StatusEffect effect = GetEffect(statusEffect.EffectType);
            if (effect == null)
            {
                ApplyStatusEffect(statusEffect);
                return;
            }

            effect.Intensity = Mathf.Min(statusEffect.Intensity, MAX_INTENSITY);
            EffectChanged(effect);
        }

        public void RemoveStatusEffectIntensity(StatusEffectType type, int amount)
        {
            StatusEffect effect = GetEffect(type);
            if (effect == null)
            {
                return;
            }

            effect.Intensity -= amount;
            EffectChanged(effect);
        }

        public bool HasEffect(StatusEffectType type)
        {
            return EffectStrength(type) > 0;
        }

        public int EffectStrength(StatusEffectType type)
        {
            StatusEffect effect = GetEffect(type);
            return effect != null ? effect.Intensity : 0;
        }

        public bool HasNegativeStatusEffect()
        {
            foreach (StatusEffect effect in _statusEffects)
            {
                if (effect.Intensity > 0 && StatusEffect.IsStatusEffectDebuff(effect.EffectType))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// End of the player's turn: Poison deals its damage, then every perishable effect loses one
        /// stack (a Thorned stack takes one of its vines with it) and spent effects are removed.
        /// </summary>
        public void ResolveStatusEffects()
        {
            // A copy, because damage can trigger relics that add effects to the list.
            foreach (StatusEffect effect in _statusEffects.ToArray())
            {
                if (effect.EffectType == StatusEffectType.Poison && _healthController != null)
                {
                    _healthController.Damage(StatusEffectData.POISON_DAMAGE_MULTIPLIER * effect.Intensity, false, null, PlayerHealthController.DamageSource.STATUS_EFFECT);
                }

                if (StatusEffect.IsStatusEffectPerishable(effect.EffectType))
                {
                    if (effect.EffectType == StatusEffectType.Thorned && _pegManager != null)
                    {
                        _pegManager.RemoveRandomBramballVines(1);
                    }

                    effect.Intensity--;
                    EffectChanged(effect);
                }
            }
        }

        /// <summary>
        /// The Strength that relics grant at the start of a battle.
        /// </summary>
        public void ApplyStrengthBonus()
        {
            if (_relicManager != null && _relicManager.AttemptUseRelic(RelicEffect.START_WITH_STR))
            {
                ApplyStatusEffect(new StatusEffect(StatusEffectType.Strength, START_WITH_STRENGTH_AMOUNT));
            }
        }

        public void QueueDamageReductionSlime(int amount)
        {
            if (_pegManager != null)
            {
                _pegManager.QueueDamageReductionSlime(amount);
            }
        }

        public void CreateTemporaryCritPegs(int amount)
        {
            if (_pegManager != null)
            {
                _pegManager.CreateBonusSpecialPegs(Peg.PegType.CRIT, amount);
            }
        }

        private StatusEffect GetEffect(StatusEffectType type)
        {
            foreach (StatusEffect effect in _statusEffects)
            {
                if (effect.EffectType == type)
                {
                    return effect;
                }
            }

            return null;
        }

        /// <summary>
        /// Removes a spent effect and refreshes its icon and the relics that depend on the player's
        /// effects.
        /// </summary>
        private void EffectChanged(StatusEffect effect)
        {
            if (effect.Intensity <= 0)
            {
                // Zeroed before the icon update so the icon is removed, and so any outside
                // reference to it reads as inactive.
                effect.Intensity = 0;
                _statusEffects.Remove(effect);
            }

            if (_statusEffectUI != null && _statusEffectUI.EffectData != null)
            {
                _statusEffectUI.UpdateStatusEffect(effect);
            }

            if (_relicManager != null)
            {
                _relicManager.UpdateStatusDependentRelics(this);
            }
        }
    }
}
