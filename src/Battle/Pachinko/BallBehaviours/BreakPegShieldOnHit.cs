/*
 * Declares a component with no fields or methods of its own.
 */
using Battle.Attacks;
using UnityEngine;
using Battle;


namespace Battle.Pachinko.BallBehaviours
{
    public class BreakPegShieldOnHit : MonoBehaviour
    {
    }
}
