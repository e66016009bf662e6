// The map scenes: the map controller with its node graph, the player walking it, and the room scenes' way back.
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Host
{
    public static partial class Scenes
    {
        static partial void RegisterMap()
        {
            SceneBuilders.Register("ForestMap", BuildForestMap);
        }

        private static void BuildForestMap()
        {
            Camera();
        }
    }
}
