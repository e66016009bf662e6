using I2.Loc;
using UnityEngine;

namespace Battle.Pachinko
{
    /**
     * Indicates that a hit of the pachinko orb, when bouncing against a peg will
     * hit it for [multihitLevel] times.
     */
    public class Multihit : MonoBehaviour
    {
        //Hits, but string formatting uses this for loc strings.
        public int multihitLevel = 2;

        private void OnValidate()
        {
            LocalizationParamsManager paramsMan = GetComponent<LocalizationParamsManager>();
            // The shown level is one more than multihitLevel.
            paramsMan.SetParameterValue(LocParamKeys.MULTIHIT_LEVEL, (multihitLevel + 1).ToString(), true);
        }
    }
}
