// Stand-in for Unity's Renderer and SortingLayer: holds what is set (enabled, sorting, materials), renders nothing.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Renderer : Component
    {
        [SerializeField] private bool _enabled = true;
        [SerializeField] private int _sortingLayerID;
        [SerializeField] private int _sortingOrder;
        [SerializeField] private Material[] _sharedMaterials = new Material[0];
        [NonSerialized] private readonly HashSet<Material> _instanceMaterials = new HashSet<Material>();

        public bool enabled
        {
            get => _enabled;
            set => _enabled = value;
        }

        public int sortingOrder
        {
            get => _sortingOrder;
            set => _sortingOrder = value;
        }

        public int sortingLayerID
        {
            get => _sortingLayerID;
            set => _sortingLayerID = value;
        }

        public string sortingLayerName
        {
            get => SortingLayer.IDToName(_sortingLayerID);
            set => _sortingLayerID = SortingLayer.NameToID(value);
        }

        public Material sharedMaterial
        {
            get => _sharedMaterials.Length > 0 ? _sharedMaterials[0] : null;
            set
            {
                if (_sharedMaterials.Length == 0)
                {
                    _sharedMaterials = new Material[1];
                }
                _sharedMaterials[0] = value;
            }
        }

        /// <summary>The renderer's own copy of its first material, made on first read, as the engine does.</summary>
        public Material material
        {
            get
            {
                if (_sharedMaterials.Length == 0)
                {
                    sharedMaterial = null;
                }
                return OwnCopy(0);
            }
            set => sharedMaterial = value;
        }

        private Material OwnCopy(int index)
        {
            Material shared = _sharedMaterials[index];
            if (shared != null && _instanceMaterials.Contains(shared))
            {
                return shared;
            }
            Material copy = shared != null ? new Material(shared) : new Material();
            copy.name = (shared != null ? shared.name : "Default-Material") + " (Instance)";
            _instanceMaterials.Add(copy);
            _sharedMaterials[index] = copy;
            return copy;
        }

        /// <summary>The world-space box of what is drawn, from the transform.</summary>
        public Bounds bounds
        {
            get
            {
                Bounds local = GetLocalBounds();
                Transform t = transform;
                if (t == null)
                {
                    return local;
                }
                Vector3 min = local.min;
                Vector3 max = local.max;
                bool first = true;
                Vector3 worldMin = Vector3.zero;
                Vector3 worldMax = Vector3.zero;
                for (int i = 0; i < 8; i++)
                {
                    Vector3 corner = new Vector3((i & 1) == 0 ? min.x : max.x, (i & 2) == 0 ? min.y : max.y, (i & 4) == 0 ? min.z : max.z);
                    Vector3 p = UsesWorldSpace ? corner : t.TransformPoint(corner);
                    worldMin = first ? p : Vector3.Min(worldMin, p);
                    worldMax = first ? p : Vector3.Max(worldMax, p);
                    first = false;
                }
                Bounds result = new Bounds();
                result.SetMinMax(worldMin, worldMax);
                return result;
            }
        }

        /// <summary>The box of what is drawn, in the transform's local space (or world space when UsesWorldSpace).</summary>
        internal virtual Bounds GetLocalBounds()
        {
            return new Bounds(Vector3.zero, Vector3.zero);
        }

        internal virtual bool UsesWorldSpace => false;
    }

    /// <summary>The sorting layers, by name and id; "Default" is id 0 and other names get ids as they are first named.</summary>
    public struct SortingLayer
    {
        private static readonly Dictionary<string, int> Ids = new Dictionary<string, int> { { "Default", 0 } };
        private static readonly Dictionary<int, string> Names = new Dictionary<int, string> { { 0, "Default" } };

        public static int NameToID(string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                return 0;
            }
            // Unlike Unity, where sorting layers are set up in the project and are not added at
            // runtime, a name not seen before becomes a new layer here, with the next id (1, 2,
            // ...).
            if (!Ids.TryGetValue(name, out int id))
            {
                id = Ids.Count;
                Ids[name] = id;
                Names[id] = name;
            }
            return id;
        }

        public static string IDToName(int id)
        {
            return Names.TryGetValue(id, out string name) ? name : "";
        }
    }
}
