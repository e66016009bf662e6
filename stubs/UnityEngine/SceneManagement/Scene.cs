// Stand-in for Unity's SceneManagement.Scene: a handle to a scene that the scene manager has loaded (or is
// loading), with its name, build index, load state and root objects.
namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        internal readonly int _handle;

        internal Scene(int handle)
        {
            _handle = handle;
        }

        public string name => SceneManager.Record(_handle)?.Name;

        public bool isLoaded
        {
            get
            {
                SceneManager.SceneRecord record = SceneManager.Record(_handle);
                return record != null && record.Valid && record.Loaded;
            }
        }

        public bool IsValid()
        {
            SceneManager.SceneRecord record = SceneManager.Record(_handle);
            return record != null && record.Valid;
        }

        public GameObject[] GetRootGameObjects()
        {
            return IsValid() ? SceneManager.RootsOf(_handle) : new GameObject[0];
        }
    }
}
