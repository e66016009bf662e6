using UnityEngine;

namespace Battle.PegBehaviour
{
    /**
     * Animator compatibility, can be removed when we SlimeOn or SlimeOff
     */
    public class SlimeOnlyAnimationHelper : MonoBehaviour
    {
        public void SlimeOffFinished()
        {
            //Do Nothing
        }
    }
}
