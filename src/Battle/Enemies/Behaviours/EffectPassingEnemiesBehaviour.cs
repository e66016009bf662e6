/*
 * Base for enemies that apply an effect to other enemies moving past them. While enabled, it
 * listens to EnemyManager's move event and calls the subclass's ApplyEffect for each qualifying
 * move. For walking enemies, the effect is delayed until they reach this one.
 */
using System.Collections;
using UnityEngine;

namespace Battle.Enemies.Behaviours
{
    public abstract class EffectPassingEnemiesBehaviour : MonoBehaviour
    {
        protected Enemy _enemy;

        private EnemyManager _enemyManager;

        protected abstract void ApplyEffect(Enemy enemy);

        protected virtual void Awake()
        {
            _enemy = GetComponent<Enemy>();
            // EnemyManager is found once at Awake, and this enemy's slot is asked for again on
            // every move.
            _enemyManager = FindObjectOfType<EnemyManager>();
        }

        private void OnEnable()
        {
            EnemyManager.OnEnemyMoved += OnEnemyMoved;
        }

        private void OnDisable()
        {
            EnemyManager.OnEnemyMoved -= OnEnemyMoved;
        }

        private void OnEnemyMoved(int fromSlot, int toSlot, Enemy otherEnemy)
        {
            if (_enemyManager == null || _enemy == null)
            {
                Debug.LogWarning("Null reference in EffectPassingEnemiesBehaviour. Will not effect any enemies.");
                return;
            }

            int mySlot = _enemyManager.GetSlotIndexForEnemy(_enemy, out _);
            // E.g. with mySlot 2, a move from 4 to 1 qualifies, but moves from 1 to 0 or from 4 to
            // 3 do not.
            var effectedChange = (fromSlot > mySlot && toSlot <= mySlot) || (fromSlot == mySlot && toSlot == mySlot); //When moving to my spot OR there is a rotation within slot (for flying enemies)

            if (otherEnemy is WalkEnemy walkEnemy && effectedChange)
            {
                var distance = Mathf.Abs(walkEnemy.transform.position.x - transform.position.x);
                // Delay is the x gap over walk speed, e.g. 3 units at speed 1.5 waits 2 s.
                var timeToWait = distance/ walkEnemy.MoveSpeed;
                StartCoroutine(WaitAndApplyEffect(timeToWait, otherEnemy, fromSlot, toSlot, mySlot));
            }
            else if (effectedChange)
            {
                ApplyEffect(otherEnemy);
            }
        }

        private IEnumerator WaitAndApplyEffect(float waitTime, Enemy enemy, int fromSlot, int toSlot, int mySlot)
        {
            yield return new WaitForSeconds(waitTime);
            ApplyEffect(enemy);
        }
    }
}
