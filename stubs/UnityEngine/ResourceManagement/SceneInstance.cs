// Stand-in for Unity Addressables' SceneInstance: the scene that Addressables.LoadSceneAsync loaded, activated by
// ActivateAsync when it was loaded with activateOnLoad false.
using UnityEngine.SceneManagement;

namespace UnityEngine.ResourceManagement.ResourceProviders
{
    public struct SceneInstance
    {
        private readonly LoadSceneMode _mode;

        internal SceneInstance(Scene scene, LoadSceneMode mode)
        {
            Scene = scene;
            _mode = mode;
        }

        public Scene Scene { get; }

        /// <summary>Builds the scene in the next frame, if it is not built yet, then completes the operation.</summary>
        public AsyncOperation ActivateAsync()
        {
            return SceneManager.ActivateLater(Scene, _mode);
        }
    }
}
