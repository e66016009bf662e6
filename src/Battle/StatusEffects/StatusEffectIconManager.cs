/*
 * Keeps at most one icon per status effect type under horizontalContainer, indexed by type.
 * UpdateStatusEffect creates an icon when an effect first has intensity, pulses it when intensity
 * rises, updates its number, and destroys it at zero or below. Icons for Ballwark, Ballusion and
 * Blind have FlashWhite hooked to the player's armour-hit or dodge event or to the parent enemy's
 * miss event; RemoveStatusEffectCallbacks unhooks the same ones. EffectData must be set before a
 * new icon is made, since the sprite comes from it.
 */
using Battle.Enemies;
using Currency;
using MoreMountains.Tools;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Battle.StatusEffects
{
    public class StatusEffectIconManager : MonoBehaviour
    {
        public delegate void StatusEffectEvent(StatusEffectIcon icon);
        public StatusEffectEvent OnStatusEffectCreated;

        [SerializeField] private GameObject _statusEffectIconPrefab;
        public Transform horizontalContainer;
        public FloatingText floatingText;
        public bool isOnPlayer;

        public StatusEffectData EffectData { get; set; }

        private Dictionary<StatusEffectType, StatusEffectIcon> _iconDictionary = new Dictionary<StatusEffectType, StatusEffectIcon>();

        private void Awake()
        {
            // Empties the container so it holds only icons this manager tracks.
            horizontalContainer.MMDestroyAllChildren();
        }

        /// <summary>
        /// Update a list of status effects, instantiating or destroying icons as necessary
        /// </summary>
        /// <param name="statusEffects">The array of status effects we're asked to update</param>
        public void UpdateStatusEffects(StatusEffect[] statusEffects)
        {
            Enemy enemy = GetComponent<Enemy>();
            // On an enemy with no EffectData the whole batch is skipped, since new icons could not
            // get a sprite.
            if (EffectData == null && enemy != null)
            {
                Debug.LogWarning("Attempting to assign status effect to Enemy with no access to EffectData. Enemy: " + GetComponentInParent<Enemy>().gameObject.name);
                return;
            }

            foreach (StatusEffect effect in statusEffects)
            {
                UpdateStatusEffect(effect);
            }
        }

        public void UpdateStatusEffect(StatusEffect effect)
        {
            if (_iconDictionary.ContainsKey(effect.EffectType))
            {
                StatusEffectIcon currentIcon = _iconDictionary[effect.EffectType];

                // Icon already exists, update it
                if (effect.Intensity - currentIcon.intensity > 0)
                {
                    currentIcon.Pulse();
                }
                 
                if (effect.Intensity <= 0)
                {
                    // Delete the status effect if we're at 0
                    Destroy(currentIcon.gameObject);
                    // Destroy is deferred to the end of the frame, so the icon's components are
                    // still reachable when its callbacks are removed below.
                    _iconDictionary.Remove(effect.EffectType);
                    RemoveStatusEffectCallbacks(currentIcon);
                }
                else
                {
                    currentIcon.SetData(effect.Intensity);
                }
            }
            else if (effect.Intensity > 0)
            {
                // An effect with no icon and an intensity of zero or below creates nothing.
                StatusEffectIcon newEffectIcon = Instantiate(_statusEffectIconPrefab, horizontalContainer).GetComponent<StatusEffectIcon>();
                newEffectIcon.SetData(EffectData.GetStatusEffectIcon(effect.EffectType), effect.Intensity, effect.EffectType, isOnPlayer);

                // Rebuilds the canvas layout now, so the new icon has its place in the container
                // before it is pulsed.
                Canvas.ForceUpdateCanvases();
                _iconDictionary.Add(effect.EffectType, newEffectIcon);
                if (effect.EffectType == StatusEffectType.Ballwark)
                {
                    // Unsubscribed in RemoveStatusEffectCallbacks; the icon needs a
                    // FlashStatusEffectIcon.
                    PlayerHealthController.OnArmourHit += newEffectIcon.GetComponent<FlashStatusEffectIcon>().FlashWhite;
                }
                else if (effect.EffectType == StatusEffectType.Ballusion)
                {
                    PlayerHealthController.OnDodge += newEffectIcon.GetComponent<FlashStatusEffectIcon>().FlashWhite;
                }
                else if (effect.EffectType == StatusEffectType.Blind)
                {
                    // Blind is hooked only when this manager sits under an Enemy.
                    Enemy enemy = GetComponentInParent<Enemy>();
                    if (enemy != null)
                    {
                        enemy.OnEnemyMissed += newEffectIcon.GetComponent<FlashStatusEffectIcon>().FlashWhite;
                    }
                }

                newEffectIcon.Pulse();

                OnStatusEffectCreated?.Invoke(newEffectIcon);
            }
        }

        private void ShowFloatingEffectText(StatusEffectType effect, int intensity)
        {
            string value = $"+{intensity} <sprite name=\"{effect.ToString().ToUpper()}\">";
            floatingText.Activate(value, false);
        }

        public StatusEffectIcon GetIconForEffect(StatusEffectType effect)
        {
            // Throws KeyNotFoundException when no icon exists for the type.
            return _iconDictionary[effect];
        }

        public void AddComponentToUI(Type type, StatusEffectType effectType)
        {
            // Adds the component to the existing icon, so an icon for this type must already
            // exist.
            _iconDictionary[effectType].gameObject.AddComponent(type);
        }

        private void RemoveStatusEffectCallbacks(StatusEffectIcon icon)
        {
            if (icon.effectType == StatusEffectType.Ballwark)
            {
                PlayerHealthController.OnArmourHit -= icon.gameObject.GetComponent<FlashStatusEffectIcon>().FlashWhite;
            }
            else if(icon.effectType == StatusEffectType.Ballusion)
            {
                PlayerHealthController.OnDodge -= icon.gameObject.GetComponent<FlashStatusEffectIcon>().FlashWhite;
            }
            else if (icon.effectType == StatusEffectType.Blind)
            {
                Enemy enemy = GetComponentInParent<Enemy>();
                if (enemy != null)
                {
                    enemy.OnEnemyMissed -= icon.gameObject.GetComponent<FlashStatusEffectIcon>().FlashWhite;
                }
            }
        }
    }
}
