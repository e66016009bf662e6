/*
 * Declares a component class with no members and no behaviour of its own.
 */
using UnityEngine;

namespace Battle.Pachinko.BallBehaviours
{
    public class CopyOrbOnReload : MonoBehaviour
    {
    }
}
