/*
 * Holds the onlyRigged and allAllies flags; the component has no behaviour of its own.
 */
using UnityEngine;

namespace Battle.EnemyBehaviours
{
    public class EnemyAddStrengthOnBombDetonate : MonoBehaviour
    {
        public bool onlyRigged;
        public bool allAllies;
    }
}
