using PeglinUtils;
using System.Collections;
using UnityEngine;

namespace Battle.Enemies.StatusEffects
{
    public class AddPlayerStatusOnEnemyStart : MonoBehaviour
    {
        public Battle.StatusEffects.StatusEffect[] statusEffectsToAdd;

        public IEnumerator Start()
        {
            // Waits one frame so the player status controller has subscribed before the effects
            // are sent.
            yield return WaitObjectAllocator.waitForEndOfFrame;
            Battle.StatusEffects.PlayerStatusEffectController.OnStatusEffectsAdded?.Invoke(statusEffectsToAdd);
        }
    }

    /// <summary>
    /// This component marks an enemy as immune to blindness being applied to melee attacks.
    /// </summary>
    public class MeleeAttackImmuneToBlind : MonoBehaviour { }
}
