/*
 * Spins the object around its Z axis by rotationPerFrame degrees each second, since the step is
 * scaled by frame time.
 */
using UnityEngine;

public class SummoningCircleAimingSpriteRotater : MonoBehaviour
{
    public float rotationPerFrame = .1f;
    private void Update()
    {
        transform.Rotate(0, 0, rotationPerFrame * Time.deltaTime);
    }
}
