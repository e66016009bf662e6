/*
 * At Start, adds its current Z Euler angle again about its local forward axis, so a pure 30° Z
 * rotation becomes 60°.
 */
using UnityEngine;

namespace Utils
{
    public class RotateLongPegsToMatchEditor : MonoBehaviour
    {
        void Start()
        {
            float savedZRot = gameObject.transform.rotation.eulerAngles.z;
            gameObject.transform.Rotate(Vector3.forward, savedZRot);
        }
    }
}
