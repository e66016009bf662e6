// Stand-in only (no Unity counterpart): the registry of scene builders that replaces the engine's scene files.
// The host registers one builder per scene name; SceneManager and Addressables.LoadSceneAsync call it.
using System;
using System.Collections.Generic;

namespace UnityEngine.SceneManagement
{
    public static class SceneBuilders
    {
        private static readonly List<(string name, Action builder)> Builders = new List<(string, Action)>();

        /// <summary>
        /// Registers the builder that creates the scene's objects. The scene's build index is its place in the
        /// order of registration; registering a name again replaces its builder. Registrations outlive
        /// PlayerLoop.Reset.
        /// </summary>
        public static void Register(string name, Action builder)
        {
            int index = Builders.FindIndex(b => b.name == name);
            if (index >= 0)
            {
                Builders[index] = (name, builder);
            }
            else
            {
                Builders.Add((name, builder));
            }
        }

        /// <summary>Loads the registered scene at once (for the first scene); throws if no builder has that name.</summary>
        public static Scene Load(string name, LoadSceneMode mode = LoadSceneMode.Single)
        {
            if (!TryFind(name, out _, out _))
            {
                throw new ArgumentException("No scene builder is registered for '" + name + "'.", nameof(name));
            }
            return SceneManager.LoadNow(name, mode);
        }

        internal static bool TryFind(string name, out int buildIndex, out Action builder)
        {
            buildIndex = Builders.FindIndex(b => b.name == name);
            builder = buildIndex >= 0 ? Builders[buildIndex].builder : null;
            return buildIndex >= 0;
        }

        internal static string NameAt(int buildIndex)
        {
            return buildIndex >= 0 && buildIndex < Builders.Count ? Builders[buildIndex].name : null;
        }
    }
}
