/*
 * Declares a component with no fields, methods or behaviour of its own.
 */
using UnityEngine;

namespace Battle.Pachinko.BallBehaviours
{
    public class ActivateCritOnDraw : MonoBehaviour
    {
        
    }
}
