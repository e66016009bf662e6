using Battle.StatusEffects;
using UnityEngine;

namespace Battle.Attacks.DamageModifiers
{
    /// <summary>
    /// Holds only data: one status effect type and a multiplier, 2 by default.
    /// </summary>
    public class StatusEffectDamageBooster : MonoBehaviour
    {
        public StatusEffectType typeToBoost;
        public float multiplier = 2f;
    }
}
