/*
 * Asset holding an array of status effect types, creatable from the Battle asset menu.
 */
using Battle.StatusEffects;
using UnityEngine;

namespace Battle
{
    [CreateAssetMenu(menuName = "Battle/Status Effect Immunities")]
    public class StatusEffectImmunity : ScriptableObject
    {
        public StatusEffectType[] Immunities;
    }
}
