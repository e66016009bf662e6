/*
 * After an attack finishes, clears one chosen player effect by updating it to intensity 0, but
 * only if the effect is present, then notifies listeners.
 */
using Battle.StatusEffects;
using UnityEngine;

namespace Battle.Attacks.AttackBehaviours
{
    public class ConsumeStatusEffectOnAttack : MonoBehaviour, PostAttackOperation
    {
        public StatusEffectType effect;

        public delegate void StatusEffectConsumed(StatusEffectType effect);
        /// <summary>
        /// Static, so one callback is shared by every instance; it starts as an empty lambda, so
        /// invoking it with no subscribers does nothing.
        /// </summary>
        public static StatusEffectConsumed OnStatusEffectConsumed = (StatusEffectType statusEffect) => {};
        
        public void HandleAttackFinished(PlayerStatusEffectController statusController)
        {
            if (statusController.HasEffect(effect))
            {
                statusController.UpdateStatusEffect(new Battle.StatusEffects.StatusEffect(effect, 0));
                OnStatusEffectConsumed?.Invoke(effect);
            }
        }
    }
}
