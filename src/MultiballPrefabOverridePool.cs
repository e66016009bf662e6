/*
 * Picks a random orb prefab from a serialized pool. When copyToChildMultiballs is set, it adds a
 * copy of itself to a spawned orb that shares the same pool array.
 */
using Battle;
using UnityEngine;

[RequireComponent(typeof(Multiball))]
public class MultiballPrefabOverridePool : MonoBehaviour
{
    [SerializeField] private GameObject[] multiballOverridePool;

    public GameObject GetMultiballGameobject()
    {
        // Integer Random.Range excludes the upper bound, so any index from 0 to Length-1 can be
        // picked.
        return multiballOverridePool[Random.Range(0, multiballOverridePool.Length)];
    }

    public void AddCopyOfComponentToOrb(GameObject orb)
    {
        if (!copyToChildMultiballs)
        {
            return;
        }

        MultiballPrefabOverridePool script = orb.AddComponent<MultiballPrefabOverridePool>();
        script.multiballOverridePool = multiballOverridePool;
        script.copyToChildMultiballs = copyToChildMultiballs;
    }

    public bool copyToChildMultiballs = true;
}
