// Stand-in for Unity's LineRenderer and TrailRenderer: hold their points, colors and widths; render nothing.
namespace UnityEngine
{
    public class LineRenderer : Renderer
    {
        /// <summary>
        /// Both points start at the origin here; a new line in Unity runs from the origin to (0, 0,
        /// 1).
        /// </summary>
        [SerializeField] private Vector3[] _positions = new Vector3[2];
        [SerializeField] private Color _startColor = Color.white;
        [SerializeField] private Color _endColor = Color.white;
        [SerializeField] private float _startWidth = 1f;
        [SerializeField] private float _endWidth = 1f;
        [SerializeField] private bool _useWorldSpace = true;
        [SerializeField] private bool _loop;

        /// <summary>The number of points; growing it adds points at the origin, shrinking it drops the last ones.</summary>
        public int positionCount
        {
            get => _positions.Length;
            set => System.Array.Resize(ref _positions, Mathf.Max(0, value));
        }

        public Color startColor
        {
            get => _startColor;
            set => _startColor = value;
        }

        public Color endColor
        {
            get => _endColor;
            set => _endColor = value;
        }

        public float startWidth
        {
            get => _startWidth;
            set => _startWidth = value;
        }

        public float endWidth
        {
            get => _endWidth;
            set => _endWidth = value;
        }

        public bool loop
        {
            get => _loop;
            set => _loop = value;
        }

        public void SetPosition(int index, Vector3 position)
        {
            if (index < 0 || index >= _positions.Length)
            {
                Debug.LogError("LineRenderer.SetPosition index out of bounds!");
                return;
            }
            _positions[index] = position;
        }

        public Vector3 GetPosition(int index)
        {
            if (index < 0 || index >= _positions.Length)
            {
                Debug.LogError("LineRenderer.GetPosition index out of bounds!");
                return Vector3.zero;
            }
            return _positions[index];
        }

        /// <summary>Sets the first points from the array; positionCount is not changed.</summary>
        public void SetPositions(Vector3[] positions)
        {
            System.Array.Copy(positions, _positions, Mathf.Min(positions.Length, _positions.Length));
        }

        internal override bool UsesWorldSpace => _useWorldSpace;

        internal override Bounds GetLocalBounds()
        {
            if (_positions.Length == 0)
            {
                return new Bounds(_useWorldSpace && transform != null ? transform.position : Vector3.zero, Vector3.zero);
            }
            Vector3 min = _positions[0];
            Vector3 max = _positions[0];
            foreach (Vector3 p in _positions)
            {
                min = Vector3.Min(min, p);
                max = Vector3.Max(max, p);
            }
            var b = new Bounds();
            b.SetMinMax(min, max);
            return b;
        }
    }

    /// <summary>A trail behind a moving object; no trail points are simulated, so Clear has nothing to drop.</summary>
    public class TrailRenderer : Renderer
    {
        [SerializeField] private bool _emitting = true;

        public bool emitting
        {
            get => _emitting;
            set => _emitting = value;
        }

        public void Clear()
        {
        }
    }
}
