/*
 * Holds status effects for an enemy to start with; it has no behaviour here.
 */
using Battle.StatusEffects;
using UnityEngine;

namespace Battle.Enemies.Behaviours
{
    public class EnemyStartWithStatusEffect : MonoBehaviour
    {
        public StatusEffect[] statuses;
    }
}
