/*
 * Component that only carries a pegPrefab GameObject reference set on the object.
 */
using UnityEngine;

public class PegLocation : MonoBehaviour {
    public GameObject pegPrefab;
}
