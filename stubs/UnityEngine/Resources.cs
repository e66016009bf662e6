// Stand-in for Unity's Resources: assets are served by path from the same AssetCatalogue as Addressables; a
// missing path gives null, as the engine does.
using System.Linq;
using UnityEngine.AddressableAssets;

namespace UnityEngine
{
    public static class Resources
    {
        public static T Load<T>(string path) where T : Object
        {
            return AssetCatalogue.FindByKey(key => key == path).OfType<T>().FirstOrDefault();
        }

        /// <summary>Every asset of type T whose path is the given path or lies in that folder.</summary>
        public static T[] LoadAll<T>(string path) where T : Object
        {
            string folder = path.TrimEnd('/');
            return AssetCatalogue.FindByKey(key => folder.Length == 0 || key == folder || key.StartsWith(folder + "/"))
                .OfType<T>()
                .ToArray();
        }
    }
}
