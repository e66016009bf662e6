/*
 * Configuration-only component of peg-type flags and coin options. MagnetBehavior reads
 * dontPopTheseTypes to skip attracting those types.
 */
using NaughtyAttributes;
using UnityEngine;

namespace Battle.Pachinko.BallBehaviours
{
    public class DontPopSpecialPegsOnHit : MonoBehaviour
    {
        [EnumFlags]
        public Peg.PegType dontPopTheseTypes = Peg.PegType.CRIT;

        public bool dontPopPegsWithCoins = false;
        public bool ignorePegsWithCoins = false;

        public bool completelyIgnore = false;
    }
}
