// Stand-in for Unity's Addressables: loads serve assets from the AssetCatalogue by key or label and complete in
// the next frame (at once on WaitForCompletion); a key the catalogue lacks fails the operation and logs an
// error. Scenes are built by the builders registered in SceneBuilders.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.ResourceManagement.AsyncOperations;
using UnityEngine.ResourceManagement.ResourceProviders;
using UnityEngine.SceneManagement;

namespace UnityEngine.AddressableAssets
{
    public static class Addressables
    {
        /// <summary>Loads the first asset of type TObject under the key or label; a GameObject is the prefab itself.</summary>
        public static AsyncOperationHandle<TObject> LoadAssetAsync<TObject>(object key)
        {
            key = AssetCatalogue.Evaluate(key);
            return Start<TObject>(op =>
            {
                foreach (Object asset in AssetCatalogue.Find(key))
                {
                    if (asset is TObject result)
                    {
                        op.Succeed(result);
                        return;
                    }
                }
                op.Fail(InvalidKeyMessage(key, typeof(TObject)));
            });
        }

        /// <summary>Loads every asset of type TObject under the key or label, calling the callback for each.</summary>
        public static AsyncOperationHandle<IList<TObject>> LoadAssetsAsync<TObject>(object key, Action<TObject> callback)
        {
            key = AssetCatalogue.Evaluate(key);
            return Start<IList<TObject>>(op =>
            {
                List<TObject> results = AssetCatalogue.Find(key).OfType<TObject>().ToList();
                if (results.Count == 0)
                {
                    op.Fail(InvalidKeyMessage(key, typeof(TObject)));
                    return;
                }
                foreach (TObject result in results)
                {
                    callback?.Invoke(result);
                }
                op.Succeed(results);
            });
        }

        /// <summary>
        /// Loads the scene whose builder is registered under the key (a name, or a build index). With
        /// activateOnLoad false the scene is built only by the result's ActivateAsync.
        /// </summary>
        public static AsyncOperationHandle<SceneInstance> LoadSceneAsync(object key, LoadSceneMode loadMode = LoadSceneMode.Single, bool activateOnLoad = true, int priority = 100)
        {
            key = AssetCatalogue.Evaluate(key);
            return Start<SceneInstance>(op =>
            {
                Scene scene = key is int index ? SceneManager.Prepare(null, index) : SceneManager.Prepare(key?.ToString(), -1);
                if (!scene.IsValid())
                {
                    op.Fail(null);
                    return;
                }
                if (activateOnLoad)
                {
                    SceneManager.Activate(scene._handle, loadMode);
                }
                op.Succeed(new SceneInstance(scene, loadMode));
            });
        }

        internal static AsyncOperationHandle<TObject> Start<TObject>(Action<AsyncOp> work)
        {
            return new AsyncOperationHandle<TObject>(new AsyncOp(work));
        }

        internal static string InvalidKeyMessage(object key, Type type)
        {
            return "InvalidKeyException: Exception of type 'UnityEngine.AddressableAssets.InvalidKeyException' was thrown. No Location found for Key=" + key + ", Type=" + type;
        }
    }
}
