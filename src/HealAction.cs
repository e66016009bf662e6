/*
 * An attack that heals the player by its computed damage. If any healing happened, the healed
 * amount, scaled by one multiplier, becomes damage: to the targeted enemy if that multiplier is
 * positive, otherwise to all enemies. The damage is sent through static events rather than applied
 * directly.
 */
using Battle;
using Battle.Attacks;
using Battle.Enemies;
using DG.Tweening;
using DG.Tweening.Plugins.Options;
using Relics;
using I2.Loc;
using UnityEngine;
using UnityEngine.Serialization;
using System.Globalization;

public class HealAction : Attack
{
    [Header("Heal Params:")]
    public float damageTargetedEnemyMultiplier;
    public float damageAllEnemiesMultiplier;

    private void OnValidate()
    {
        LocalizationParamsManager locParams = GetComponent<LocalizationParamsManager>();
        if (locParams != null)
        {
            // Invariant culture keeps the decimal point as "." in the description regardless of
            // the machine's locale.
            locParams.SetParameterValue("HEAL_DAMAGE_TARGETED", damageTargetedEnemyMultiplier.ToString(CultureInfo.InvariantCulture), true);
            locParams.SetParameterValue("HEAL_DAMAGE_ALL", damageAllEnemiesMultiplier.ToString(CultureInfo.InvariantCulture), true);
        }
    }

    public override void Fire(AttackManager attackManager, Battle.Enemies.Enemy target, float[] dmgMultipliers, float dmgMult, int dmgBonus, int critCount = 0)
    {
        float heal = GetDamage(attackManager, dmgMultipliers, dmgMult, dmgBonus, critCount);
        GameObject playerObject = GameObject.FindWithTag("Player");
        // If no object is tagged Player, or it has no health controller, nothing is healed and no
        // damage is dealt.
        PlayerHealthController playerHealthController = playerObject?.GetComponent<PlayerHealthController>();
        if (playerHealthController != null)
        {
            var healed = playerHealthController.Heal(heal);
            // The targeted branch wins when both multipliers are positive. For example, healed 10
            // with a targeted multiplier of 0.5 sends 5 damage to the target, and all-enemy damage
            // is skipped.
            if (healed > 0 && damageTargetedEnemyMultiplier > 0)
            {
                TargetingManager.OnDamageTargetedEnemy?.Invoke(healed * damageTargetedEnemyMultiplier);
            }
            else if (healed > 0 && damageAllEnemiesMultiplier > 0)
            {
                Battle.Enemies.Enemy.OnAllEnemiesDamaged?.Invoke(healed * damageAllEnemiesMultiplier);
            }
        }
        // The animation is ended on every path, including when no player was found.
        _attackManager.WaitAndEndAnim();
    }
}
