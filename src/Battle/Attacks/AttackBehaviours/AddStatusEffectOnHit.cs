/*
 * Applies a configured status effect on hit and raises its intensity for crits in one of two
 * modes: once when the crit count reaches the threshold, or once per full threshold of crits when
 * cumulative.
 */
using Battle.Enemies;
using Battle.StatusEffects;
using UnityEngine;
using Relics;
using UnityEngine.Serialization;

namespace Battle.Attacks.AttackBehaviours
{
#pragma warning disable CS0649
    public class AddStatusEffectOnHit : MonoBehaviour, IAffectEnemyOnHit
    {
        public StatusEffectType type;
        public int intensity;
        public int critCountThreshold;
        public int critAddIntensity;
        [Tooltip("If this is off, the status effect bonus will be applied once if the crit count is over the threshold. If it's on, it will be applied once every X crits hit where X is the threshold.")]
        [FormerlySerializedAs("critWindowCumulative")]
        public bool isCritThresholdCumulative;

        public void AffectEnemy(Enemy enemy, RelicManager rm, int critCount)
        {
            var finalIntensity = intensity;

            // Cumulative example: intensity 2, threshold 3, bonus 1 and 7 crits give 2 + (7 / 3 =
            // 2) * 1 = 4. A threshold of 0 skips this branch, so there is no division by zero, and
            // falls to the one-time check, which then passes for any non-negative crit count.
            if (isCritThresholdCumulative && critCountThreshold > 0)
            {
                finalIntensity += (critCount / critCountThreshold) * critAddIntensity;
            }
            else if (critCountThreshold <= critCount)
            {
                finalIntensity += critAddIntensity;
            }

            enemy.ApplyStatusEffect(new Battle.StatusEffects.StatusEffect(type, finalIntensity));
        }
    }
#pragma warning restore
}
