/*
 * Spawns one portal from the prefab each time the object is enabled.
 */
using UnityEngine;

namespace Battle.Attacks
{
    public class OfferingPortalAnimation : MonoBehaviour
    {
        public GameObject offeringPortalPrefab;

        private void OnEnable()
        {
            Instantiate(offeringPortalPrefab);
        }
    }
}
