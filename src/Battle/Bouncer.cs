/*
 * Empty MonoBehaviour component with no fields or methods of its own.
 */
using UnityEngine;
using UnityEngine.Serialization;

namespace Battle
{
    public class Bouncer : MonoBehaviour
    {

    }
}
