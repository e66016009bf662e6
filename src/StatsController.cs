/*
 * Counts destroyed enemies in a public total that survives scene loads, adding one for each
 * Enemy.OnEnemyDestroyed event while enabled.
 */
using Battle.Enemies;
using UnityEngine;

public class StatsController : MonoBehaviour
{
    public int NumEnemiesKilled;

    // Start is called before the first frame update
    void Start()
    {
        DontDestroyOnLoad(this);
    }

    private void OnEnable()
    {
        Enemy.OnEnemyDestroyed += IncrementKills;
    }

    private void OnDisable()
    {
        Enemy.OnEnemyDestroyed -= IncrementKills;
    }

    private void IncrementKills(Enemy enemy)
    {
        NumEnemiesKilled++;
    }
}
