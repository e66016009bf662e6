/*
 * Holds a buff amount and, in the editor, copies it into the shared BUFF_AMOUNT localisation
 * parameter.
 */
using UnityEngine;

namespace Battle.Pachinko.BallBehaviours
{
    public class PachinkoBuff : MonoBehaviour
    {
        public int buffAmount = 1;

        private void OnValidate()
        {
            var locParam = GetComponent<I2.Loc.LocalizationParamsManager>();
            locParam.SetParameterValue(LocParamKeys.BUFF_AMOUNT, buffAmount.ToString());
        }
    }
}
