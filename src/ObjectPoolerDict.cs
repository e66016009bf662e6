using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Pools of instances kept by prefab. InstantiateObject hands out an inactive instance of the
/// prefab, which the caller activates; deactivating it gives it back for reuse. Destroying the
/// pooler destroys every instance it made, wherever they were moved.
/// </summary>
public class ObjectPoolerDict : MonoBehaviour
{
    private readonly Dictionary<GameObject, List<GameObject>> _pools = new Dictionary<GameObject, List<GameObject>>();

    public GameObject InstantiateObject(GameObject prefab)
    {
        if (!_pools.TryGetValue(prefab, out List<GameObject> pool))
        {
            pool = new List<GameObject>();
            _pools.Add(prefab, pool);
        }

        pool.RemoveAll(pooledObject => pooledObject == null);
        foreach (GameObject pooledObject in pool)
        {
            if (!pooledObject.activeSelf)
            {
                return pooledObject;
            }
        }

        GameObject newObject = Instantiate(prefab, transform);
        newObject.SetActive(false);
        pool.Add(newObject);
        return newObject;
    }

    private void OnDestroy()
    {
        foreach (List<GameObject> pool in _pools.Values)
        {
            foreach (GameObject pooledObject in pool)
            {
                if (pooledObject != null)
                {
                    Destroy(pooledObject);
                }
            }
        }
    }
}
