/*
 * Stores a first-peg-hit buff amount and a hasBuffed flag, and in the editor copies the amount
 * into localized text.
 */
using Battle.Attacks;
using Battle.Pachinko;
using Battle.StatusEffects;
using UnityEngine;
using I2.Loc;

namespace Battle.Pachinko.BallBehaviours
{
    public class BuffFirstPegHit : MonoBehaviour
    {
        public int buffAmmount = 10;
        private PachinkoBall _pachinkoBall;

        /// <summary>
        /// Hidden from the editor, so it is set only at runtime.
        /// </summary>
        [HideInInspector]
        public bool hasBuffed;

        private void OnValidate()
        {
            LocalizationParamsManager paramsManager = GetComponent<LocalizationParamsManager>();
            // A missing LocalizationParamsManager is only logged, so that object's text never
            // receives the amount.
            if (paramsManager != null)
            {
                paramsManager.SetParameterValue("FIRST_PEG_HIT_BUFF_AMOUNT", buffAmmount.ToString(), true);
            }
            else
            {
                Debug.Log(gameObject.name + " does not have loc param manager   ");
            }
        }
    }
}
