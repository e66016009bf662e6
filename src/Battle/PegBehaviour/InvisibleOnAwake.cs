/*
 * Sets the sprite's alpha to zero on Awake and leaves its colour channels unchanged.
 */
using UnityEngine;

namespace Battle.PegBehaviour
{
    public class InvisibleOnAwake : MonoBehaviour
    {
        void Awake()
        {
            var sprRend = GetComponent<SpriteRenderer>();

            var color = sprRend.color;
            color.a = 0f;
            sprRend.color = color;
        }
    }
}
