/*
 * Requires an Enemy on the same object and stores only the prefab reference; it holds no logic.
 */
namespace Battle.Enemies
{
    using UnityEngine;

    [RequireComponent(typeof(Enemy))]
    public class SpawnEnemyOnDeath : MonoBehaviour
    {
        public GameObject enemyPrefabToSpawn;
    }
}
