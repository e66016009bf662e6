/*
 * A walking enemy paired with a serialized barricade enemy, exposed read-only as shield.
 */
using Battle.Enemies;
using UnityEngine;

public class ShieldEnemy : WalkEnemy
{
    [Header("Shield")]
    [SerializeField] private BarricadeEnemy _shield;
    public BarricadeEnemy shield => _shield;
    
    public override void Initialize(Battle.StatusEffects.StatusEffectData statusEffectData, EnemyManager enemyManager,
        Relics.RelicManager relicManager, string enemyName)
    {
        base.Initialize(statusEffectData, enemyManager, relicManager, enemyName);

        // The shield gets the same status data, managers and name as its owner, so both are set up
        // together.
        _shield.Initialize(statusEffectData, enemyManager, relicManager, enemyName);
    }

}
