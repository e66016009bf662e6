// Stand-in for Unity's SceneManagement.SceneManager: scenes are built by the builders registered in
// SceneBuilders; a Single load destroys every root object that is not DontDestroyOnLoad, objects created while a
// builder runs belong to its scene, and sceneLoaded fires after the build.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;
using UnityEngine.ResourceManagement;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode
    {
        Single,
        Additive
    }

    /// <summary>
    /// This stub's LocalPhysicsMode has only None and Physics2D, while Unity's enum also has
    /// Physics3D.
    /// </summary>
    public enum LocalPhysicsMode
    {
        None,
        Physics2D
    }

    public struct CreateSceneParameters
    {
        public LocalPhysicsMode localPhysicsMode;

        public CreateSceneParameters(LocalPhysicsMode physicsMode)
        {
            localPhysicsMode = physicsMode;
        }
    }

    public static class SceneManager
    {
        internal sealed class SceneRecord
        {
            public string Name;
            public int BuildIndex = -1;
            public bool Valid = true;
            public bool Loaded;
        }

        private const int DontDestroyOnLoadHandle = -1;

        private static readonly Dictionary<int, SceneRecord> Records = new Dictionary<int, SceneRecord>();
        private static readonly List<int> LoadedScenes = new List<int>();
        private static int _nextHandle = 1;
        private static int _active;
        private static int _building;

        static SceneManager()
        {
            PlayerLoop.Resetting += Clear;
            Clear();
        }

        public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;

        public static Scene GetActiveScene()
        {
            return new Scene(EnsureActive());
        }

        /// <summary>Creates an empty loaded scene beside the others; it does not become active.</summary>
        public static Scene CreateScene(string sceneName, CreateSceneParameters parameters)
        {
            // The parameters are ignored in this stub, so Physics2D creates no local physics scene
            // as it would in Unity. A name that is already in use is also accepted here, where
            // Unity throws an ArgumentException.
            EnsureActive();
            int handle = NewRecord(sceneName, -1);
            Records[handle].Loaded = true;
            return new Scene(handle);
        }

        public static void MoveGameObjectToScene(GameObject go, Scene scene)
        {
            if (!go)
            {
                throw new ArgumentException("The GameObject is null.");
            }
            if (go.transform._parent != null)
            {
                throw new ArgumentException("Gameobject is not a root in a scene");
            }
            if (!scene.IsValid())
            {
                throw new ArgumentException("The scene is invalid.");
            }
            go._dontDestroyOnLoad = scene._handle == DontDestroyOnLoadHandle;
            if (!go._dontDestroyOnLoad)
            {
                SetHandle(go, scene._handle);
            }
        }

        /// <summary>Loads the scene in the next frame, as the engine does.</summary>
        public static void LoadScene(string sceneName, LoadSceneMode mode = LoadSceneMode.Single)
        {
            if (Known(sceneName))
            {
                Deferred.NextFrame(() => LoadNow(sceneName, mode));
            }
        }

        /// <summary>Loads the scene in the next frame in which allowSceneActivation is set.</summary>
        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode = LoadSceneMode.Single)
        {
            if (!Known(sceneName))
            {
                return null;
            }
            var operation = new AsyncOperation();
            void Run()
            {
                if (!operation.allowSceneActivation)
                {
                    Deferred.NextFrame(Run);
                    return;
                }
                try
                {
                    LoadNow(sceneName, mode);
                }
                finally
                {
                    operation.Complete();
                }
            }
            Deferred.NextFrame(Run);
            return operation;
        }

        internal static SceneRecord Record(int handle)
        {
            return handle != 0 && Records.TryGetValue(handle, out SceneRecord record) ? record : null;
        }

        /// <summary>The scene that an object created now belongs to: the one being built, else the active one.</summary>
        internal static int HandleForNewObject()
        {
            return _building != 0 ? _building : EnsureActive();
        }

        /// <summary>An object belongs to its root's scene; catalogue assets (handle 0) belong to none.</summary>
        internal static Scene SceneOf(GameObject go)
        {
            GameObject root = go.transform.root.gameObject;
            return new Scene(root._dontDestroyOnLoad ? DontDestroyOnLoadHandle : root._sceneHandle);
        }

        internal static GameObject[] RootsOf(int handle)
        {
            return PlayerLoop.GameObjects
                .Where(g => g && g.transform._parent == null && SceneOf(g)._handle == handle)
                .ToArray();
        }

        /// <summary>Loads the registered scene at once: the builder runs, then sceneLoaded fires.</summary>
        internal static Scene LoadNow(string name, LoadSceneMode mode)
        {
            Scene scene = Prepare(name, -1);
            if (scene.IsValid())
            {
                Activate(scene._handle, mode);
            }
            return scene;
        }

        /// <summary>Makes a scene that is loading but not built yet (activateOnLoad false); an unknown name logs an error.</summary>
        internal static Scene Prepare(string name, int buildIndex)
        {
            name = name ?? SceneBuilders.NameAt(buildIndex);
            if (!Known(name))
            {
                return default;
            }
            SceneBuilders.TryFind(name, out int index, out _);
            EnsureActive();
            return new Scene(NewRecord(name, index));
        }

        internal static bool Known(string name)
        {
            if (name != null && SceneBuilders.TryFind(name, out _, out _))
            {
                return true;
            }
            Debug.LogError("Scene '" + name + "' couldn't be loaded because it has not been added to the build settings or the AssetBundle has not been loaded.");
            return false;
        }

        internal static AsyncOperation ActivateLater(Scene scene, LoadSceneMode mode)
        {
            var operation = new AsyncOperation();
            Deferred.NextFrame(() =>
            {
                try
                {
                    SceneRecord record = Record(scene._handle);
                    if (record != null && record.Valid && !record.Loaded)
                    {
                        Activate(scene._handle, mode);
                    }
                }
                finally
                {
                    operation.Complete();
                }
            });
            return operation;
        }

        /// <summary>Builds a prepared scene. Single mode first destroys every root that is not DontDestroyOnLoad.</summary>
        internal static void Activate(int handle, LoadSceneMode mode)
        {
            SceneRecord record = Records[handle];
            if (mode == LoadSceneMode.Single)
            {
                List<GameObject> doomed = PlayerLoop.GameObjects
                    .Where(g => g && g.transform._parent == null && !g._dontDestroyOnLoad)
                    .ToList();
                _active = handle;
                // Scenes dropped by a Single load here raise no sceneUnloaded, and the change of
                // active scene raises no activeSceneChanged, unlike Unity, which fires both; this
                // stub offers only sceneLoaded.
                foreach (int other in LoadedScenes.Where(h => h != handle).ToList())
                {
                    Records[other].Valid = false;
                    Records[other].Loaded = false;
                    LoadedScenes.Remove(other);
                }
                foreach (GameObject go in doomed)
                {
                    go.DestroyNow();
                }
                PlayerLoop.LevelLoadTime = Time.time;
            }
            SceneBuilders.TryFind(record.Name, out _, out Action builder);
            int previous = _building;
            _building = handle;
            try
            {
                builder?.Invoke();
            }
            finally
            {
                _building = previous;
            }
            record.Loaded = true;
            if (Record(_active) == null || !Records[_active].Valid)
            {
                _active = handle;
            }
            if (sceneLoaded == null)
            {
                return;
            }
            foreach (UnityAction<Scene, LoadSceneMode> handler in sceneLoaded.GetInvocationList())
            {
                try
                {
                    handler(new Scene(handle), mode);
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
        }

        /// <summary>The active scene; before any load, an empty "Untitled" scene, as the engine always has one.</summary>
        private static int EnsureActive()
        {
            SceneRecord active = Record(_active);
            if (active == null || !active.Valid)
            {
                _active = LoadedScenes.FirstOrDefault(h => Records[h].Loaded);
                if (_active == 0)
                {
                    _active = NewRecord("Untitled", -1);
                    Records[_active].Loaded = true;
                }
            }
            return _active;
        }

        private static int NewRecord(string name, int buildIndex)
        {
            int handle = _nextHandle++;
            Records[handle] = new SceneRecord { Name = name, BuildIndex = buildIndex };
            LoadedScenes.Add(handle);
            return handle;
        }

        private static void SetHandle(GameObject go, int handle)
        {
            go._sceneHandle = handle;
            foreach (Transform child in go.transform._children)
            {
                SetHandle(child.gameObject, handle);
            }
        }

        private static void Clear()
        {
            sceneLoaded = null;
            Records.Clear();
            LoadedScenes.Clear();
            Records[DontDestroyOnLoadHandle] = new SceneRecord { Name = "DontDestroyOnLoad", Loaded = true };
            _active = 0;
            _building = 0;
        }
    }
}
