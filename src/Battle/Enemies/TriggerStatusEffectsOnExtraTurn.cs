/*
 * When an extra turn is triggered, resolves the given enemy's status effects.
 */
using UnityEngine;

namespace Battle.Enemies
{
    public class TriggerStatusEffectsOnExtraTurn : MonoBehaviour, IExtraTurnTrigger
    {
        public void DoExtraTurnBehavior(Enemy enemy)
        {
            enemy.ResolveStatusEffects();
        }
    }
}
