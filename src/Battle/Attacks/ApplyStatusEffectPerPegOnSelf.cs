/*
 * Attack that grants the player stacks of a chosen status effect based on how many pegs were hit,
 * and optionally also fires the normal projectile. The player's status controller is found by the
 * Player tag at fire time. A coroutine reports the attack animation as ended after one second.
 */
using System.Collections;
using System.Globalization;
using Battle.Enemies;
using Battle.StatusEffects;
using I2.Loc;
using UnityEngine;

namespace Battle.Attacks
{
    public class ApplyStatusEffectPerPegOnSelf : ProjectileAttack
    {
        [Header("Status Effect Parameteres")]
        public float pegCountPerStack = 8;
        public StatusEffectType effectToApply;
        public bool shouldAlsoShoot;

        void OnValidate()
        {
            LocalizationParamsManager paramsMan = GetComponent<LocalizationParamsManager>();
            if (paramsMan != null)
            {
                // Runs in the editor to keep the BALLWARK_GRANT text parameter in step with
                // pegCountPerStack.
                paramsMan.SetParameterValue("BALLWARK_GRANT", pegCountPerStack.ToString(CultureInfo.InvariantCulture), true);
            }
        }

        public override void Fire(AttackManager attackManager, Enemy target, float[] dmgValues, float dmgMult, int bonus, int critCount = 0)
        {
            if(shouldAlsoShoot)
            {
                base.Fire(attackManager, target, dmgValues, dmgMult, bonus, critCount);
            }

            PlayerStatusEffectController psec = GameObject.FindWithTag("Player")?.GetComponent<PlayerStatusEffectController>();
            if (psec != null)
            {
                // The peg count is taken as the length of dmgValues. With 20 pegs and 8 pegs per
                // stack, 20 × 0.125 = 2.5 floors to 2 stacks, and fewer than 8 pegs gives 0
                // stacks.
                float factor = 1f / pegCountPerStack;
                var status = new StatusEffect(effectToApply, Mathf.FloorToInt(dmgValues.Length * factor));
                psec.ApplyStatusEffect(status);
            }
            // The animation end is signalled here whether or not the projectile was also shot.
            StartCoroutine(WaitAndEndAnim());
        }

        private IEnumerator WaitAndEndAnim()
        {
            yield return new WaitForSeconds(1);
            _attackManager.AttackAnimationEnded();
        }

    }
}
