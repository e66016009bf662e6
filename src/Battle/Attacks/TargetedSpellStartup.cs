/*
 * Relays an animation's high point to listeners through maxPointReached and destroys its own
 * object when AnimationEnded is called.
 */
using UnityEngine;
using UnityEngine.Events;

namespace Battle.Attacks
{
    public class TargetedSpellStartup : MonoBehaviour
    {
        public UnityEvent maxPointReached;

        public void OnMaxPointReached()
        {
            this.maxPointReached?.Invoke();
        }

        public void AnimationEnded()
        {
            Destroy(this.gameObject);
        }
    }
}
