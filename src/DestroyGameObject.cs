/*
 * Exposes a public method that destroys the GameObject this component sits on.
 */
using UnityEngine;

public class DestroyGameObject : MonoBehaviour
{

    public void DestroyThisObject()
    {
        Destroy(gameObject);
    }
}
