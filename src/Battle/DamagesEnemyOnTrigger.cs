/*
 * Supplies a damage value for enemy hits: a non-negative serialized damage, or otherwise the
 * attached Projectile's damage, scaled by _damageMod; damage 5 with the default mod 2 gives 10.
 */
using UnityEngine;
using Battle.StatusEffects;
using Battle.Enemies;

namespace Battle
{
    public class DamagesEnemyOnTrigger : MonoBehaviour
    {
        [Tooltip("If < 0, will check for damage from an attached projectile.")]
        [SerializeField] private float _damage = -1;
        public float Damage
        {
            get
            {
                if (_damage < 0)
                {
                    return GetComponent<Battle.Enemies.Attacks.Projectile>().damage * _damageMod;
                }
                return _damage * _damageMod;
            }
        }
        [SerializeField] private float _damageMod = 2;
    }
}
