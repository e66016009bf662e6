/*
 * On Awake, destroys this whole GameObject when an object of TargetType's runtime type is found on
 * any other GameObject.
 */
using UnityEngine;

namespace PeglinUtils
{
    public class DestroyObjectIfDuplicateBehaviorExists : MonoBehaviour
    {
        public MonoBehaviour TargetType;

        private void Awake()
        {
            // TargetType must be assigned, because its runtime type drives the search; matches on
            // this same GameObject are skipped.
            foreach (var behavior in FindObjectsOfType(TargetType.GetType()))
            {
                if (behavior != null)
                {
                    if (behavior is MonoBehaviour &&
                        (behavior as MonoBehaviour).gameObject != gameObject)
                    {
                        if (UnityEngine.Debug.isDebugBuild)
                            Debug.Log($"Destroying {gameObject.name}, duplicate found...");

                        Destroy(gameObject);
                    }
                }
            }
        }
    }
}
