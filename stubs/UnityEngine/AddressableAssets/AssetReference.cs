// Stand-in for Unity Addressables' AssetReference and its typed forms: a serialized reference to an asset by
// GUID; its RuntimeKey is the GUID string, which the host uses as the asset's catalogue key.
using System;
using System.Linq;
using UnityEngine.ResourceManagement.AsyncOperations;

namespace UnityEngine.AddressableAssets
{
    [Serializable]
    public class AssetReference
    {
        [SerializeField] private string _assetGuid = "";

        public AssetReference()
        {
        }

        public AssetReference(string guid)
        {
            _assetGuid = guid ?? "";
        }

        public virtual object RuntimeKey => _assetGuid;

        public virtual AsyncOperationHandle<TObject> LoadAssetAsync<TObject>()
        {
            return Addressables.LoadAssetAsync<TObject>(RuntimeKey);
        }

        /// <summary>Instantiates the referenced prefab when the operation completes.</summary>
        public virtual AsyncOperationHandle<GameObject> InstantiateAsync(Vector3 position, Quaternion rotation, Transform parent = null)
        {
            object key = RuntimeKey;
            return Addressables.Start<GameObject>(op =>
            {
                GameObject prefab = AssetCatalogue.Find(key).OfType<GameObject>().FirstOrDefault();
                if (prefab == null)
                {
                    op.Fail(Addressables.InvalidKeyMessage(key, typeof(GameObject)));
                    return;
                }
                op.Succeed(Object.Instantiate(prefab, position, rotation, parent));
            });
        }

        public override string ToString()
        {
            return "[" + _assetGuid + "]";
        }
    }

    [Serializable]
    public class AssetReferenceT<TObject> : AssetReference where TObject : Object
    {
        public AssetReferenceT()
        {
        }

        public AssetReferenceT(string guid) : base(guid)
        {
        }
    }

    [Serializable]
    public class AssetReferenceGameObject : AssetReferenceT<GameObject>
    {
        public AssetReferenceGameObject()
        {
        }

        public AssetReferenceGameObject(string guid) : base(guid)
        {
        }
    }
}
