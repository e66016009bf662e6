/*
 * Empty MonoBehaviour with no fields or logic of its own.
 */
using UnityEngine;

namespace Battle.Pachinko
{
    public class NavigationOrb : MonoBehaviour
    {
        
    }
}
