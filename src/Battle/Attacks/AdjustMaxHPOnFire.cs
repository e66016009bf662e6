/*
 * Fills the localization parameters used by max-HP-change text on this object. A negative change
 * writes its magnitude to MAX_HP_DEC, and zero or a positive change goes to MAX_HP_INC, formatted
 * with the invariant culture.
 */
using I2.Loc;
using System.Globalization;
using UnityEngine;

namespace Battle.Attacks
{
    public class AdjustMaxHPOnFire : MonoBehaviour
    {
        public float maxHPChange = 2;

        private LocalizationParamsManager _paramsMan;

        private void SetDamageParam()
        {
            // The LocalizationParamsManager is looked up once and cached; if the object has none,
            // nothing is written. For example, -3 sets MAX_HP_DEC to "3", while 0 sets MAX_HP_INC
            // to "0".
            if (_paramsMan == null)
            {
                _paramsMan = GetComponent<LocalizationParamsManager>();
            }
            if (_paramsMan != null)
            {
                if (maxHPChange < 0)
                {
                    _paramsMan.SetParameterValue("MAX_HP_DEC", Mathf.Abs(maxHPChange).ToString(CultureInfo.InvariantCulture), true);
                } 
                else
                {
                    _paramsMan.SetParameterValue("MAX_HP_INC", maxHPChange.ToString(CultureInfo.InvariantCulture), true);
                }
            }
        }
    }
}
