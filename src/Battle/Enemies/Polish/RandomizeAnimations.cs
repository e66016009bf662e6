/*
 * On every enable, assigns this object's Animator one configured controller, chosen uniformly at
 * random. A null or empty array leaves the Animator unchanged.
 */
using UnityEngine;

namespace Battle.Enemies.Polish
{
    public class RandomizeAnimations : MonoBehaviour
    {
        public RuntimeAnimatorController[] animationController;

        void OnEnable()
        {
            if (animationController == null || animationController.Length == 0)
                return;

            int index = UnityEngine.Random.Range(0, animationController.Length);
            GetComponent<Animator>().runtimeAnimatorController = animationController[index];
        }
    }
}
