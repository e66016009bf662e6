// Stand-in only (no Unity counterpart): the catalogue of assets that replaces the Addressables build and the
// Resources folders. The host adds each asset under a key (an address, a path, or an AssetReference's GUID) and
// labels; it is emptied by PlayerLoop.Reset.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.AddressableAssets
{
    public static class AssetCatalogue
    {
        private sealed class Entry
        {
            public object Key;
            public Object Asset;
            public string[] Labels;
        }

        private static readonly List<Entry> Entries = new List<Entry>();

        static AssetCatalogue()
        {
            PlayerLoop.Resetting += Entries.Clear;
        }

        /// <summary>
        /// Adds an asset under a key and labels. A GameObject (or a component's GameObject) becomes a prefab: it
        /// leaves the live scene and its parent, so it is not updated, found or destroyed by a scene load, and a load
        /// hands it out as it is (Instantiate clones it into the scene).
        /// </summary>
        public static void Add(object key, Object asset, params string[] labels)
        {
            GameObject go = asset as GameObject ?? (asset as Component)?.gameObject;
            if (go != null)
            {
                // A prefab asset stands alone, outside any scene's hierarchy (its parts do not run).
                go.transform.SetParentSilently(null, true);
                MakePrefab(go);
            }
            Entries.Add(new Entry { Key = Evaluate(key), Asset = asset, Labels = labels ?? new string[0] });
        }

        /// <summary>
        /// A ScriptableObject asset as the engine loads it from its file: its data is filled in before its Awake and
        /// OnEnable run (ScriptableObject.CreateInstance sends them at once, to an empty asset).
        /// </summary>
        public static T LoadAsset<T>(string name, System.Action<T> data) where T : ScriptableObject
        {
            var asset = (T)System.Activator.CreateInstance(typeof(T), true);
            Cloner.FillDefaults(asset);
            asset.name = name;
            data(asset);
            asset.Created();
            return asset;
        }

        /// <summary>An AssetReference used as a key stands for its RuntimeKey, as in Addressables.</summary>
        internal static object Evaluate(object key)
        {
            return key is AssetReference reference ? reference.RuntimeKey : key;
        }

        /// <summary>The live assets whose key is the given key or whose labels hold it, in the order added.</summary>
        internal static List<Object> Find(object key)
        {
            key = Evaluate(key);
            return Entries
                .Where(e => e.Asset && (Equals(e.Key, key) || (key is string label && e.Labels.Contains(label))))
                .Select(e => e.Asset)
                .Distinct()
                .ToList();
        }

        private static void MakePrefab(GameObject go)
        {
            PlayerLoop.GameObjects.Remove(go);
            go._sceneHandle = 0;
            go._dontDestroyOnLoad = false;
            foreach (Component c in go._components)
            {
                if (c is MonoBehaviour mb)
                {
                    PlayerLoop.Behaviours.Remove(mb);
                    PlayerLoop.Coroutines.RemoveAll(routine => routine.Owner == mb);
                }
            }
            foreach (Transform child in go.transform._children)
            {
                MakePrefab(child.gameObject);
            }
        }
    }
}
