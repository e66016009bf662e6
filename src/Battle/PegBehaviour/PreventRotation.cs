/*
 * Sets the world rotation back to identity in every Update, cancelling rotation inherited from
 * parents.
 */
using Unity.Mathematics;
using UnityEngine;

namespace Battle.PegBehaviour
{
    public class PreventRotation : MonoBehaviour
    {
        void Update()
        {
            transform.rotation = quaternion.identity;
        }
    }
}
