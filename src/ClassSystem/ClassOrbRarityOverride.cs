/*
 * Component holding a class and an orb rarity value, with no behaviour of its own.
 */
using Peglin.ClassSystem;
using UnityEngine;

namespace ClassSystem
{
    public class ClassOrbRarityOverride : MonoBehaviour
    {
        public Class _class;
        public PachinkoBall.OrbRarity orbRarityOverride;
    }
}
