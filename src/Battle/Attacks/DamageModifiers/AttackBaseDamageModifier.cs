using Battle.Attacks;
using Battle.StatusEffects;
using UnityEngine;
using Relics;

namespace Battle.Attacks.DamageModifiers
{
    /// <summary>
    /// Base type for base-damage modifiers; the default returns 0, so a subclass overrides
    /// GetDamageMod only to add damage.
    /// </summary>
    public abstract class AttackBaseDamageModifier : MonoBehaviour
    {
        public virtual float GetDamageMod(DeckManager deckManager, RelicManager relicManager, PlayerHealthController healthController, PlayerStatusEffectController statusEffectController, int critCount = 0) { return 0f; }
    }
}
