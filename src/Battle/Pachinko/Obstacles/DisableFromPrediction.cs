/*
 * Empty MonoBehaviour with no fields or logic of its own.
 */
using UnityEngine;

namespace Battle.Pachinko.Obstacles
{
    public class DisableFromPrediction : MonoBehaviour
    {
        
    }
}
