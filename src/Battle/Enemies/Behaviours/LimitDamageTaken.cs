/*
 * Holds a damage cap value for an enemy; no behaviour here.
 */
using UnityEngine;

namespace Battle.Enemies.Behaviours
{
    public class LimitDamageTaken : MonoBehaviour
    {
        public float damageLimit = 1f;
    }
}
