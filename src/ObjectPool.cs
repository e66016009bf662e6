using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Keeps instances of one prefab for reuse. GetPooledObject hands out an inactive instance, which
/// the caller places and activates; deactivating it gives it back to the pool. When every instance
/// is in use, another one is made.
/// </summary>
public class ObjectPool : MonoBehaviour
{
    [SerializeField] private GameObject _pooledPrefab;
    [SerializeField] private int _initialSize = 10;

    private readonly List<GameObject> _pooledObjects = new List<GameObject>();

    private void Awake()
    {
        // A pool set up in the inspector fills itself; one added from code waits for CreatePool.
        if (_pooledPrefab != null && _pooledObjects.Count == 0)
        {
            CreatePool(_initialSize, _pooledPrefab);
        }
    }

    public void CreatePool(int amount, GameObject prefab)
    {
        _pooledPrefab = prefab;
        for (int i = 0; i < amount; i++)
        {
            CreatePooledObject();
        }
    }

    /// <summary>
    /// Returns null when the pool has no free instance and no prefab to make one from.
    /// </summary>
    public GameObject GetPooledObject()
    {
        // Instances destroyed elsewhere are dropped from the pool.
        _pooledObjects.RemoveAll(pooledObject => pooledObject == null);
        foreach (GameObject pooledObject in _pooledObjects)
        {
            if (!pooledObject.activeSelf)
            {
                return pooledObject;
            }
        }

        return _pooledPrefab != null ? CreatePooledObject() : null;
    }

    public T GetPooledObject<T>() where T : Component
    {
        GameObject pooledObject = GetPooledObject();
        return pooledObject != null ? pooledObject.GetComponent<T>() : null;
    }

    private GameObject CreatePooledObject()
    {
        GameObject pooledObject = Instantiate(_pooledPrefab, transform);
        pooledObject.SetActive(false);
        _pooledObjects.Add(pooledObject);
        return pooledObject;
    }
}
