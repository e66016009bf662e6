// Stand-in for Unity's MeshRenderer, MeshFilter and Mesh: a mesh holds its vertices and triangles; nothing is drawn.
namespace UnityEngine
{
    public class MeshRenderer : Renderer
    {
        internal override Bounds GetLocalBounds()
        {
            MeshFilter filter = gameObject != null ? gameObject.GetComponent<MeshFilter>() : null;
            return filter != null && filter.sharedMesh != null ? filter.sharedMesh.bounds : base.GetLocalBounds();
        }
    }

    public class MeshFilter : Component
    {
        [SerializeField] private Mesh _sharedMesh;
        [System.NonSerialized] private Mesh _instanceMesh;

        public Mesh sharedMesh
        {
            get => _sharedMesh;
            set => _sharedMesh = value;
        }

        /// <summary>The filter's own copy of its mesh, made on first read, so edits do not touch the shared mesh.</summary>
        public Mesh mesh
        {
            get
            {
                if (_sharedMesh != null && ReferenceEquals(_sharedMesh, _instanceMesh))
                {
                    return _sharedMesh;
                }
                _instanceMesh = _sharedMesh != null ? new Mesh(_sharedMesh) : new Mesh();
                _instanceMesh.name = (_sharedMesh != null ? _sharedMesh.name : "") + " Instance";
                _sharedMesh = _instanceMesh;
                return _instanceMesh;
            }
            set => _sharedMesh = value;
        }
    }

    public class Mesh : Object
    {
        private Vector3[] _vertices = new Vector3[0];
        /// <summary>
        /// Unity exposes triangles through Mesh.triangles, but this stub gives no way to read or
        /// set them, so they stay empty except as copied from another mesh.
        /// </summary>
        private int[] _triangles = new int[0];
        private Bounds _bounds;

        public Mesh()
        {
        }

        internal Mesh(Mesh source)
        {
            _vertices = (Vector3[])source._vertices.Clone();
            _triangles = (int[])source._triangles.Clone();
            _bounds = source._bounds;
        }

        /// <summary>A copy of the vertices; setting them recalculates the bounds.</summary>
        public Vector3[] vertices
        {
            get => (Vector3[])_vertices.Clone();
            set
            {
                _vertices = value == null ? new Vector3[0] : (Vector3[])value.Clone();
                RecalculateBounds();
            }
        }

        public Bounds bounds
        {
            get => _bounds;
            set => _bounds = value;
        }

        public void RecalculateBounds()
        {
            if (_vertices.Length == 0)
            {
                _bounds = new Bounds(Vector3.zero, Vector3.zero);
                return;
            }
            Vector3 min = _vertices[0];
            Vector3 max = _vertices[0];
            foreach (Vector3 v in _vertices)
            {
                min = Vector3.Min(min, v);
                max = Vector3.Max(max, v);
            }
            _bounds.SetMinMax(min, max);
        }
    }
}
