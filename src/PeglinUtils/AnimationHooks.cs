/*
 * Enables only the last Animator that GetComponentsInChildren returns for this object and its
 * children, and does nothing when there is none.
 */
using UnityEngine;

namespace PeglinUtils
{
    public class AnimationHooks : MonoBehaviour
    {
        public void EnableChildAnimator()
        {
            var animators = GetComponentsInChildren<Animator>();

            if(animators.Length < 1)
                return;

            animators[animators.Length - 1].enabled = true;
        }
    }
}
