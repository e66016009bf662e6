/*
 * Holds a width value; the component has no behaviour of its own.
 */
using UnityEngine;

namespace Battle.PegBehaviour
{
    public class PegBlock : MonoBehaviour
    {
        public float width;
    }
}
