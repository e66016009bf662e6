/*
 * Holds two tuning values, both -1 by default; the component has no behaviour of its own.
 */
using UnityEngine;

namespace Battle.EnemyBehaviours
{
    public class DamageAdjacentEnemiesOnDeath : MonoBehaviour
    {
        public float meleeDamageModifier = -1f;
        public float flatDamage = -1f;
    }
}
