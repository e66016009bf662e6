/*
 * Holds an orb's self-damage, which grows by selfDamageIncrease each time ModifyStatsOnFire runs,
 * and writes the values into the object's localization parameters using invariant-culture numbers.
 */
using System.Globalization;
using I2.Loc;
using UnityEngine;

namespace Battle.Attacks
{
	public class AttackDamagesSelf : MonoBehaviour, IModifiesBattleStats
	{
		public float selfDamage = 3f;

		public float selfDamageIncrease;

		public bool blockable;

		private LocalizationParamsManager _paramsMan;

		private void SetParams()
		{
			if (_paramsMan == null)
			{
				_paramsMan = GetComponent<LocalizationParamsManager>();
			}
			if (_paramsMan != null)
			{
				_paramsMan.SetParameterValue("SELF_DAMAGE", selfDamage.ToString(CultureInfo.InvariantCulture));
				_paramsMan.SetParameterValue("SELF_DAMAGE_INC", selfDamageIncrease.ToString(CultureInfo.InvariantCulture));
				if (selfDamage < 0f)
				{
					// A negative self-damage is also published as a positive heal amount, so -2
					// yields 2.
					_paramsMan.SetParameterValue("HEAL_ON_FIRE", Mathf.Abs(selfDamage).ToString(CultureInfo.InvariantCulture));
				}
			}
		}

		public void IncreaseSelfDamage()
		{
			// A zero increase leaves both the value and the parameters unchanged. For example, 3
			// with an increase of 1 becomes 4 after one fire.
			if (selfDamageIncrease != 0f)
			{
				selfDamage += selfDamageIncrease;
				SetParams();
			}
		}

		public void ModifyStatsOnFire()
		{
			IncreaseSelfDamage();
		}
	}
}
