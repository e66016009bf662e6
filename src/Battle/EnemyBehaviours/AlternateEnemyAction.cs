/*
 * Base for optional enemy actions: ConditionsMet says whether one may run, and TakeAction is the
 * coroutine that performs it.
 */
using System.Collections;
using UnityEngine;
using Enemy = Battle.Enemies.Enemy;

namespace Battle.EnemyBehaviours
{
    public abstract class AlternateEnemyAction : MonoBehaviour
    {
        public int priority;
        protected Enemy _enemy;

        public abstract bool ConditionsMet();

        public abstract IEnumerator TakeAction(Vector3 target);

        protected virtual void Awake()
        {
            _enemy = GetComponent<Enemy>();
        }
    }
}
