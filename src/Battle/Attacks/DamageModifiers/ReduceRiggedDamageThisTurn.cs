/*
 * Stores a reduction amount, 2 by default, and in the editor writes it to the RIGGED_REDUCTION
 * localization parameter.
 */
using UnityEngine;

namespace Battle.Attacks.DamageModifiers
{
    public class ReduceRiggedDamageThisTurn : MonoBehaviour
    {
        public int reductionAmount = 2;

        private void OnValidate()
        {
            var ll = GetComponent<I2.Loc.LocalizationParamsManager>();
            ll.SetParameterValue("RIGGED_REDUCTION", reductionAmount.ToString());
        }
    }
}
