/*
 * Projectile attack that adds a share of the previous attack's damage to its own and shows that
 * bonus through a localization parameter.
 */
using I2.Loc;
using UnityEngine;

namespace Battle.Attacks
{
    public class EchoAttack : ProjectileAttack
    {
		[Header("Echo Specific")]
		public float prevAttackDmgMod = 0.5f;
		private LocalizationParamsManager _paramsManager;

		private LocalizationParamsManager paramsManager
		{
			get
			{
				if (_paramsManager == null)
					_paramsManager = GetComponent<LocalizationParamsManager>();

				return _paramsManager;
			}
		}

		public override void UpdateBattleParameters()
		{
			base.UpdateBattleParameters();
			string str = "";

			// The displayed bonus leaves out the multiplier: previous 7 at 0.5 gives 3, shown as
			// (+3); a bonus under 1 shows nothing.
			int damage = Mathf.FloorToInt(AttackManager.PreviousAttackDamage * prevAttackDmgMod);
			if (damage >= 1)
				str = "(<style=dmg_bonus>+" + damage.ToString() + "</style>)";
			paramsManager.SetParameterValue("ECHO_DMG", str, true);
		}

		public override void ClearBattleParameters()
		{
			base.ClearBattleParameters();
			paramsManager.SetParameterValue("ECHO_DMG", "", true);
		}

		public override float GetDamage(AttackManager attackManager, float[] dmgValues, float dmgMult, int bonus, int critCount = 0, bool displayNegative = false)
		{
			// The bonus is floored after the multiplier is applied: previous 10, mod 0.5 and
			// multiplier 2 add 10 to the base damage.
			return Mathf.FloorToInt(AttackManager.PreviousAttackDamage * prevAttackDmgMod * dmgMult) + base.GetDamage(attackManager, dmgValues, dmgMult, bonus, critCount, displayNegative);
		}
	}
}
