/*
 * Builds pegboard GameObject hierarchies from Odin-serialized PegboardData and keeps static caches
 * of Addressable assets keyed by each reference's RuntimeKey string. The static loaders block on
 * WaitForCompletion and load each key once. LoadPegboard creates a root, lets each serialized
 * component instantiate itself and walks child transforms through LoadPegboardRecursive. The
 * collected post-process actions run only after the whole tree exists. TryLoadPegLayout and the
 * debug path in OnEnable both feed layouts into LoadPegboard.
 */
using System.Collections.Generic;
using System.IO;
using Peglin.OdinSerializer;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;

namespace Loading.Pegboards
{
    public class PegLayoutLoader : MonoBehaviour
    {
        /// <summary>
        /// Gets filled with all of the references from <see cref="PegboardParser.TransformData.Reference"/>
        /// It gets accessed on <see cref="IPegboardComponent.CreateInstance"/>
        /// </summary>
        public static Dictionary<string, object> pegboardAssets = new();

        /// <summary>
        /// Keyed by RuntimeKey string like pegboardAssets, and filled by LoadLongPegSnapData.
        /// </summary>
        public static Dictionary<string, LongPegSnapData> snapDataAssets = new();
        public static Dictionary<string, Sprite> pegboardSpriteAssets = new();

        
        public static void CheckAndSavePegboardAsset(AssetReference reference)
        {
            if (!pegboardAssets.ContainsKey(reference.RuntimeKey.ToString()))
            {
                // Blocks until the asset is loaded, so the cache entry exists before this method
                // returns.
                var synchronousLoad = reference.LoadAssetAsync<object>();
                object result = synchronousLoad.WaitForCompletion();
                pegboardAssets.Add(reference.RuntimeKey.ToString(), result);
            }
        }
        
        public static void LoadLongPegSnapData()
        {
            foreach (var pair in PegboardParser.LongPegData.SnapDataRefs)
            {
                // Refs whose key is already cached are skipped, so a second call only loads new
                // entries.
                if (!snapDataAssets.ContainsKey(pair.Value.RuntimeKey.ToString()))
                {
                    snapDataAssets.Add(
                        pair.Value.RuntimeKey.ToString(),
                        pair.Value.LoadAssetAsync<LongPegSnapData>().WaitForCompletion()
                    );
                }
            }
        }
        
        public static Sprite LoadSpriteData(AssetReference assetReference)
        {
            // A cache hit returns the stored sprite without touching Addressables; a miss loads
            // the sprite synchronously and caches it.
            if (pegboardSpriteAssets.TryGetValue(assetReference.RuntimeKey.ToString(), out var sprite))
                return sprite;
            
            sprite = assetReference.LoadAssetAsync<Sprite>().WaitForCompletion();
            pegboardSpriteAssets.Add(assetReference.RuntimeKey.ToString(), sprite);

            return sprite;
        }

        public AssetReference DebugPegboardData;

        public bool debug;
        
        /// <summary>
        /// Collects the components that implement IPostProcessAction while one board is built. It
        /// is created on first need, so it stays null until a board has such a component.
        /// </summary>
        List<IPostProcessAction> _postProcessComponents;

        private void OnEnable()
        {
            if (debug)
            {
                // Loads asynchronously, unlike the static loaders; DataOnCompleted builds the
                // board under this object's transform once loading finishes.
                AsyncOperationHandle<TextAsset> debugPegLayout = DebugPegboardData.LoadAssetAsync<TextAsset>();
                debugPegLayout.Completed += DataOnCompleted;            
            }
        }

        private void DataOnCompleted(AsyncOperationHandle<TextAsset> obj)
        {
            PegboardParser.PegboardData data =
                SerializationUtility.DeserializeValue<PegboardParser.PegboardData>(
                    new MemoryStream(obj.Result.bytes), DataFormat.Binary);

            LoadPegboard(data, transform);
        }


        public GameObject TryLoadPegLayout(AssetReference pegLayoutData, Transform parent)
        {
            // A layout already parsed into AssetLoading.Instance.PegLayouts is used directly,
            // which skips loading and deserialization.
            if (AssetLoading.Instance.PegLayouts.TryGetValue(pegLayoutData.RuntimeKey.ToString(), out var layout))
            {
                return LoadPegboard(layout, parent);
            }

            // Loads the TextAsset synchronously and deserializes its bytes as binary Odin data.
            var data = Addressables.LoadAssetAsync<TextAsset>(pegLayoutData);
            PegboardParser.PegboardData pegBoardData =
                SerializationUtility.DeserializeValue<PegboardParser.PegboardData>(
                    new MemoryStream(data.WaitForCompletion().bytes), DataFormat.Binary);

            return LoadPegboard(pegBoardData, parent);
        }

        public GameObject LoadPegboard(PegboardParser.PegboardData data, Transform parent)
        {
            // Pegboard root gameobject
            Transform pegboard = new GameObject(data.name).transform;
            // The root starts at the layout's own position; the parent's position is added at the
            // end.
            pegboard.transform.position = new Vector3(data.posX, data.posY);
            _postProcessComponents?.Clear();
            

            foreach (var transformData in data.transforms)
            {
                foreach (var component in transformData.components)
                {
                        component.CreateInstance(transformData, pegboard);

                        if (component is IPostProcessAction postProcessComponent)
                        {
                            // The list is kept on the instance and cleared at the start of each
                            // LoadPegboard call, so only this board's actions run.
                            _postProcessComponents ??= new List<IPostProcessAction>();
                            _postProcessComponents.Add(postProcessComponent);
                        }
                }

                // The children of each top-level transform are created under the same root, after
                // that transform's own components.
                LoadPegboardRecursive(transformData, pegboard);
            }

            if (_postProcessComponents != null)
            {
                // Runs after every transform and component exists, so each action sees the full
                // board.
                foreach (IPostProcessAction postProcessComponent in _postProcessComponents)
                {
                    postProcessComponent.DoPostProcessAction(pegboard.transform);
                }
            }
            
            // Only the parent's position is added; the board is not made a child of parent. For
            // example, a layout at (1, 2) with parent at (10, 0) ends at (11, 2).
            pegboard.transform.position += parent.position;
            return pegboard.gameObject;
        }

        public void LoadPegboardRecursive(PegboardParser.TransformData tData, Transform root)
        {
            foreach (var child in tData.child)
            {
                // A null child is skipped together with its whole subtree.
                if (child == null)
                    continue;

                Transform newParent;
                
                if (child.prefab != null)
                {
                    // A child with a prefab is built by that prefab, and the returned transform
                    // becomes the parent for the child's components and descendants.
                    newParent = child.prefab.CreateInstance(child, root);
                }
                else
                {
                    newParent = new GameObject(child.name).transform;
                    newParent.parent = root;
                    // Set after parenting through Transform.position, so this is a world position,
                    // not one relative to root.
                    newParent.position = new Vector3(child.posX, child.posY);
                    newParent.localScale = new Vector3(child.scaleX, child.scaleY);
                    newParent.gameObject.SetActive(child.enabled);
                }


                foreach (var component in child.components)
                {
                    component.CreateInstance(child, newParent);
                    
                    if (component is IPostProcessAction postProcessComponent)
                    {
                        _postProcessComponents ??= new List<IPostProcessAction>();
                        _postProcessComponents.Add(postProcessComponent);
                    }
                }

                // Depth-first: each child's subtree is finished before its next sibling is
                // created.
                LoadPegboardRecursive(child, newParent);
            }
        }
    }
}
