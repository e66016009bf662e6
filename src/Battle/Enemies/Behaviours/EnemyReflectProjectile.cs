/*
 * On Start, gives its Enemy a Reflect status with intensity reflectPercent, 10 by default.
 */
using Battle.StatusEffects;
using UnityEngine;

namespace Battle.Enemies.Behaviours
{

    public class EnemyReflectProjectile : MonoBehaviour
    {
        public float flatDamage = 5;
        public int reflectPercent = 10;
        public int reflectIncrease = 2;

        private Enemy _enemy;

        void Start()
        {
            _enemy = GetComponent<Enemy>();
            _enemy.ApplyStatusEffect(new StatusEffect(StatusEffectType.Reflect, reflectPercent), true, false);
        }
    }
}
