/*
 * When this component is enabled, turns on the silhouette object whose array index equals the
 * cruciball manager's current class as an int. If the array is missing or too short for that
 * index, it logs an error and changes nothing.
 */
using Cruciball;
using UnityEngine;

namespace PeglinUI.RunSummary
{
    public class ClassUnlockAlert : MonoBehaviour
    {
        public GameObject[] silhouettes;

        public CruciballManager cruciballManager;

        public void OnEnable()
        {
            if(silhouettes == null)
            {
                Debug.LogError ("Missing Silhouettes in ClassUnlockAlert. Bailing.");
                return;
            }
			
            if(silhouettes != null && silhouettes.Length <= (int)cruciballManager.currentClass)
            {
                Debug.LogError ($"Missing Silhouette for {cruciballManager.currentClass}. Bailing.");
                return;
            }
			
            silhouettes [(int)(cruciballManager.currentClass)].SetActive(true);
        }
    }
}
