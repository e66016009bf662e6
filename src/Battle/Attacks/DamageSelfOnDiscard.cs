/*
 * Holds a discard self-damage amount and writes it into two localization parameters on a
 * LocalizationParamsManager from the same object, which is fetched once and reused.
 */
using I2.Loc;
using UnityEngine;

namespace Battle.Attacks
{
    public class DamageSelfOnDiscard : MonoBehaviour
    {
        public float selfDamage = 4;
        public bool unblockable = false;

		private LocalizationParamsManager _paramsMan;

		private void SetDamageParam()
		{
			if (_paramsMan == null)
				_paramsMan = GetComponent<LocalizationParamsManager>();
			if (_paramsMan != null)
			{
				_paramsMan.SetParameterValue("DISCARD_DAMAGE", selfDamage.ToString(), true);
				_paramsMan.SetParameterValue("DISCARD_DAMAGE_INC", selfDamage.ToString(), true);
			}
		}
	}
}
