/*
 * Public hooks that deactivate either this GameObject or, through DisableParent, its direct
 * parent, which must exist.
 */
using UnityEngine;

namespace PeglinUtils
{
    public class DisableGameObject : MonoBehaviour
    {
        public void Disable()
        {
            gameObject.SetActive(false);
        }

        public void DisableParent()
        {
            transform.parent.gameObject.SetActive(false);
        }
    }
}
