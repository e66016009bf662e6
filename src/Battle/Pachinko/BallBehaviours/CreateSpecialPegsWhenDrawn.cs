/*
 * Holds how many special pegs of which type to create, and in the editor copies the count into the
 * SPECIAL_PEGS localisation parameter.
 */
using UnityEngine;

namespace Battle.Pachinko.BallBehaviours
{
    public class CreateSpecialPegsWhenDrawn : MonoBehaviour
    {
        public int numToCreate = 1;
        public Peg.PegType specialPegToCreate;

        private void OnValidate()
        {
            var locParam = GetComponent<I2.Loc.LocalizationParamsManager>();
            if (locParam != null)
            {
                locParam.SetParameterValue("SPECIAL_PEGS", numToCreate.ToString());
            }
        }
    }
}
