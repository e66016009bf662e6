/*
 * Turns calls to AnimationAction and AnimationFinished into invocations of two Action fields,
 * which start as empty delegates so they can be invoked before anything subscribes.
 */
using System;
using UnityEngine;

namespace Peglin
{
    public class AnimationEventBroadcaster : MonoBehaviour
    {
        public Action OnAnimationFinished = delegate() { };
        public Action OnAnimationAction = delegate() { };

        public void AnimationAction()
        {
            OnAnimationAction?.Invoke();
        }

        public void AnimationFinished()
        {
            OnAnimationFinished?.Invoke();
        }
    }
}
