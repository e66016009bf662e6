/*
 * Sets this object's world rotation back to zero every frame, cancelling any parent rotation.
 */
using UnityEngine;

public class GlassOrbWaterRotation : MonoBehaviour
{

    void Update()
    {
        transform.eulerAngles = Vector3.zero;
    }
}
