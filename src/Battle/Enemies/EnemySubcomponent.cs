/*
 * Empty MonoBehaviour that only defines a component type.
 */
using UnityEngine;

namespace Battle.Enemies
{
    public class EnemySubcomponent : MonoBehaviour
    {
        
    }
}
