// Stand-in for Unity's GameObject: components, tag and layer, active state in the hierarchy, the
// GetComponent family, AddComponent (Awake, then OnEnable when active) and the Find functions.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>
    /// Keeps the object's components in the order they were added, its Transform first, and
    /// registers the object and each of its behaviours with PlayerLoop. Activation changes walk the
    /// hierarchy: components become active parent first, and inactive children first. GetComponent
    /// and its family search this list and skip destroyed components, and the Find functions search
    /// PlayerLoop's registered objects that are active in the hierarchy.
    /// </summary>
    public sealed class GameObject : Object
    {
        [NonSerialized] internal readonly List<Component> _components = new List<Component>();
        [NonSerialized] internal bool _activeSelf = true;
        [NonSerialized] internal bool _dontDestroyOnLoad;
        [NonSerialized] internal int _sceneHandle;
        [NonSerialized] private Transform _transform;

        /// <summary>
        /// This stub accepts any string here, unlike Unity, which throws when the tag set is not
        /// defined in the project.
        /// </summary>
        public string tag { get; set; } = "Untagged";

        /// <summary>
        /// This stub accepts any int here, unlike Unity, which takes only layers 0 to 31 and logs
        /// an error for any other value.
        /// </summary>
        public int layer { get; set; }

        public GameObject() : this("New Game Object")
        {
        }

        public GameObject(string name) : this(name, typeof(Transform), false)
        {
        }

        public GameObject(string name, params Type[] components) : this(name, components.FirstOrDefault(t => typeof(Transform).IsAssignableFrom(t)) ?? typeof(Transform), false)
        {
            foreach (Type type in components)
            {
                AddComponent(type);
            }
        }

        internal GameObject(string name, Type transformType, bool silent)
        {
            this.name = name;
            _transform = (Transform)Activator.CreateInstance(transformType, true);
            Attach(_transform);
            PlayerLoop.GameObjects.Add(this);
            _sceneHandle = SceneManagement.SceneManager.HandleForNewObject();
        }

        public Transform transform => _transform;

        public GameObject gameObject => this;

        /// <summary>The scene the object belongs to: its root's scene (invalid for a catalogue asset).</summary>
        public SceneManagement.Scene scene => SceneManagement.SceneManager.SceneOf(this);

        public bool activeSelf => _activeSelf;

        public bool activeInHierarchy => !_destroyed && _activeSelf && (_transform._parent == null || _transform._parent.gameObject.activeInHierarchy);

        internal void Attach(Component component)
        {
            component._gameObject = this;
            _components.Add(component);
            if (component is MonoBehaviour mb)
            {
                PlayerLoop.Behaviours.Add(mb);
            }
        }

        public void SetActive(bool value)
        {
            if (value == _activeSelf)
            {
                return;
            }
            bool wasActive = activeInHierarchy;
            _activeSelf = value;
            if (!wasActive && activeInHierarchy)
            {
                ActivateTree();
            }
            else if (wasActive && !activeInHierarchy)
            {
                DeactivateTree();
            }
        }

        /// <summary>Runs Awake and OnEnable for every component that has just become active in the hierarchy.</summary>
        internal void ActivateTree()
        {
            if (!activeInHierarchy)
            {
                return;
            }
            foreach (Component c in _components.ToList())
            {
                if (c)
                {
                    c.BecomeActive();
                }
            }
            foreach (Transform child in _transform._children.ToList())
            {
                if (child && child.gameObject._activeSelf)
                {
                    child.gameObject.ActivateTree();
                }
            }
        }

        internal void DeactivateTree()
        {
            foreach (Transform child in _transform._children.ToList())
            {
                if (child && child.gameObject._activeSelf)
                {
                    child.gameObject.DeactivateTree();
                }
            }
            foreach (Component c in _components.ToList())
            {
                if (c)
                {
                    c.BecomeInactive();
                }
            }
        }

        public T AddComponent<T>() where T : Component
        {
            return (T)AddComponent(typeof(T));
        }

        public Component AddComponent(Type componentType)
        {
            foreach (RequireComponent require in componentType.GetCustomAttributes<RequireComponent>(true))
            {
                foreach (Type needed in new[] { require.m_Type0, require.m_Type1, require.m_Type2 })
                {
                    if (needed != null && GetComponent(needed) == null)
                    {
                        AddComponent(needed);
                    }
                }
            }
            if (typeof(Transform).IsAssignableFrom(componentType))
            {
                return componentType.IsInstanceOfType(_transform) ? _transform : ReplaceTransform(componentType);
            }
            var component = (Component)Activator.CreateInstance(componentType, true);
            Cloner.FillDefaults(component);
            Attach(component);
            if (activeInHierarchy)
            {
                component.BecomeActive();
            }
            return component;
        }

        /// <summary>Swaps the Transform for a RectTransform, keeping its place and values, as the engine does.</summary>
        private Transform ReplaceTransform(Type transformType)
        {
            Transform old = _transform;
            var replacement = (Transform)Activator.CreateInstance(transformType, true);
            Cloner.CopyFields(old, replacement, new Dictionary<Object, Object>());
            replacement._gameObject = this;
            replacement._parent = old._parent;
            if (old._parent != null)
            {
                old._parent._children[old._parent._children.IndexOf(old)] = replacement;
            }
            replacement._children.AddRange(old._children);
            foreach (Transform child in old._children)
            {
                child._parent = replacement;
            }
            _components[_components.IndexOf(old)] = replacement;
            old._destroyed = true;
            _transform = replacement;
            return replacement;
        }

        public T GetComponent<T>()
        {
            return (T)(object)GetComponent(typeof(T));
        }

        public Component GetComponent(Type type)
        {
            foreach (Component c in _components)
            {
                if (c && type.IsInstanceOfType(c))
                {
                    return c;
                }
            }
            return null;
        }

        public bool TryGetComponent<T>(out T component)
        {
            component = GetComponent<T>();
            return component != null;
        }

        public T[] GetComponents<T>()
        {
            return _components.Where(c => c && c is T).Cast<T>().ToArray();
        }

        public void GetComponents<T>(List<T> results)
        {
            results.Clear();
            results.AddRange(GetComponents<T>());
        }

        public T GetComponentInChildren<T>(bool includeInactive = false)
        {
            return GetComponentsInChildren<T>(includeInactive).FirstOrDefault();
        }

        public Component GetComponentInChildren(Type type, bool includeInactive = false)
        {
            return Descendants(includeInactive).Select(go => go.GetComponent(type)).FirstOrDefault(c => c != null);
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            return Descendants(includeInactive).SelectMany(go => go.GetComponents<T>()).ToArray();
        }

        public void GetComponentsInChildren<T>(bool includeInactive, List<T> results)
        {
            results.Clear();
            results.AddRange(GetComponentsInChildren<T>(includeInactive));
        }

        public T GetComponentInParent<T>(bool includeInactive = false)
        {
            return GetComponentsInParent<T>(includeInactive).FirstOrDefault();
        }

        public T[] GetComponentsInParent<T>(bool includeInactive = false)
        {
            var result = new List<T>();
            for (Transform t = _transform; t != null; t = t._parent)
            {
                if (includeInactive || t.gameObject.activeInHierarchy)
                {
                    result.AddRange(t.gameObject.GetComponents<T>());
                }
            }
            return result.ToArray();
        }

        /// <summary>
        /// The objects that GetComponent(s)InChildren search: the object asked, whatever its own state or its
        /// parents' (the game asks a hidden tooltip, or an icon just made in a closed panel, for their parts), then,
        /// unless includeInactive, only the children that are active themselves, and so on down.
        /// </summary>
        private IEnumerable<GameObject> Descendants(bool includeInactive, bool searchRoot = true)
        {
            if (!searchRoot && !includeInactive && !_activeSelf)
            {
                yield break;
            }
            yield return this;
            foreach (Transform child in _transform._children.ToList())
            {
                if (!child)
                {
                    continue;
                }
                foreach (GameObject go in child.gameObject.Descendants(includeInactive, false))
                {
                    yield return go;
                }
            }
        }

        public bool CompareTag(string tag)
        {
            return this.tag == tag;
        }

        public static GameObject Find(string name)
        {
            if (name.Contains("/"))
            {
                string[] parts = name.TrimStart('/').Split(new[] { '/' }, 2);
                GameObject root = PlayerLoop.GameObjects.FirstOrDefault(g => g && g.activeInHierarchy && g.transform._parent == null && g.name == parts[0]);
                return parts.Length == 1 ? root : root?.transform.Find(parts[1])?.gameObject;
            }
            return PlayerLoop.GameObjects.FirstOrDefault(g => g && g.activeInHierarchy && g.name == name);
        }

        public static GameObject FindWithTag(string tag)
        {
            return FindGameObjectWithTag(tag);
        }

        public static GameObject FindGameObjectWithTag(string tag)
        {
            return FindGameObjectsWithTag(tag).FirstOrDefault();
        }

        /// <summary>
        /// A tag that is not defined gives an empty array in this stub, and so null from
        /// FindWithTag, unlike Unity, which throws.
        /// </summary>
        public static GameObject[] FindGameObjectsWithTag(string tag)
        {
            return PlayerLoop.GameObjects.Where(g => g && g.activeInHierarchy && g.tag == tag).ToArray();
        }

        internal override void DestroyNow()
        {
            if (_destroyed)
            {
                return;
            }
            if (activeInHierarchy)
            {
                DeactivateTree();
            }
            foreach (Transform child in _transform._children.ToList())
            {
                child.gameObject.DestroyNow();
            }
            foreach (Component c in _components.ToList())
            {
                c.DestroyComponent();
            }
            _transform._parent?._children.Remove(_transform);
            _transform._parent = null;
            _destroyed = true;
            PlayerLoop.GameObjects.Remove(this);
        }
    }
}
