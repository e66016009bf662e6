using I2.Loc;
using UnityEngine;

namespace Battle.Pachinko
{
    /**
     * A more restrictive version of the multi-hit ball, will only multi-hit against a specific peg color
     */
    public class MultihitOnPegType : MonoBehaviour
    {
        public Peg.PegType multihitPegType;

        public int multihitLevel = 1;

        private void OnValidate()
        {
            LocalizationParamsManager paramsMan = GetComponent<LocalizationParamsManager>();
            if (paramsMan != null)
            {
                // Same offset as Multihit: 1 displays as 2.
                paramsMan.SetParameterValue("MULTIHIT_PEG_TYPE_LEVEL", (multihitLevel + 1).ToString(), true);
            }
            else
            {
                Debug.Log(gameObject.name + " does not have loc param manager   ");
            }
        }
    }
}
