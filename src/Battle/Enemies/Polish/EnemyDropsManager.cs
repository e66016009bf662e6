/*
 * Shows a floating XP popup where each destroyed enemy was, while this component is enabled,
 * picking the text from one random roll against that enemy's table rates. The popup pool is built
 * once, on first enable, and kept afterwards.
 */
using Loading;
using UnityEngine;

namespace Battle.Enemies.Polish
{
    public class EnemyDropsManager : MonoBehaviour
    {
        public Canvas canvas;
        public GameObject xpPopupPrefab;
        
        private ObjectPool _xpPopupObjectPool;

        private void OnEnable()
        {
            // This check stops a re-enable from adding a second pool component.
            if (_xpPopupObjectPool == null)
            {
                _xpPopupObjectPool = gameObject.AddComponent<ObjectPool>();
                _xpPopupObjectPool.CreatePool(8, xpPopupPrefab);
            }
            Enemy.OnEnemyDestroyed += HandleEnemyDrops;
        }

        private void OnDisable()
        {
            Enemy.OnEnemyDestroyed -= HandleEnemyDrops;
        }

        private void HandleEnemyDrops(Enemy enemy)
        {
            // Enemies without a non-null table entry get no popup.
            if (AssetLoading.Instance.EnemyDataTable.TryGetValue(enemy.locKey, out EnemyData data) && data != null)
            {
                float rand = UnityEngine.Random.Range(0f, 1f);
                
                FloatingText floatingText = _xpPopupObjectPool.GetPooledObject<FloatingText>();
                floatingText.transform.position = enemy.transform.position;
                // One roll is checked against cumulative thresholds: with CardDropRate 0.1 and
                // LootDropRate 0.3, a roll of 0.2 gives "+10 XP".
                if (rand < data.CardDropRate)
                {
                    floatingText.Activate("+1 XP", false);
                }
                else if (rand < data.LootDropRate)
                {
                    floatingText.Activate("+10 XP", false);
                }
                else
                {
                    floatingText.Activate("+100 XP", false);
                }
            }
        }
    }
}
