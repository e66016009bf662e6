/*
 * Grants the player a fixed list of status effects when an attack finishes, using
 * BattleController's static crit state to scale each intensity. With crits active, intensity
 * scales either by the crit count or by a flat factor; otherwise the configured effects pass
 * through unchanged.
 */
using Battle.StatusEffects;
using UnityEngine;

namespace Battle.Attacks.AttackBehaviours
{
#pragma warning disable CS0649
    public class GrantStatusAfterAttack : MonoBehaviour, PostAttackOperation
    {
        public StatusEffect[] effects;
        public bool multiplyByCritCount;
        public float multiplyOnCrit = 1;

        public void HandleAttackFinished(PlayerStatusEffectController statusController)
        {
            if (BattleController.criticalActive)
            {
                if (multiplyByCritCount)
                {
                    foreach (var effect in effects)
                    {
                        // Scales by crit count plus one, so intensity 3 with 2 crits gives 9,
                        // rounded to an integer.
                        statusController.ApplyStatusEffect(new Battle.StatusEffects.StatusEffect(effect.EffectType, Mathf.RoundToInt(effect.Intensity * (BattleController.criticalHitCount + 1))));
                    }
                }
                else
                {
                    foreach (var effect in effects)
                    {
                        // Flat factor: intensity 2 with multiplyOnCrit 1.5 gives 3; the default of
                        // 1 leaves intensity as configured.
                        statusController.ApplyStatusEffect(new Battle.StatusEffects.StatusEffect(effect.EffectType, Mathf.RoundToInt(effect.Intensity * multiplyOnCrit)));
                    }
                }
            }
            else
            {
                statusController.ApplyStatusEffects(effects);
            }
        }
    }
#pragma warning restore
}
