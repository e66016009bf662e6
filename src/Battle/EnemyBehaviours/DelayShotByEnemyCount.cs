/*
 * Staggers attack charge: a static counter shared by every instance gives each Start one more than
 * the last, such as 0, 1, 2.
 */
using System.Runtime.CompilerServices;
using Battle.Enemies;
using UnityEngine;

namespace Battle.EnemyBehaviours
{
    public class DelayShotByEnemyCount : MonoBehaviour 
    {
        private static int _currentDelay = 0;

        private void Awake()
        {
            // Each Awake resets the shared counter to zero.
            _currentDelay = 0;
        }

        void Start()
        {
            var enemy = GetComponent<Enemy>();
            enemy?.IncrementAttackCharge(_currentDelay++);
        }
    }
}
