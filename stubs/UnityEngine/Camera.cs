// Stand-in for Unity's Camera: holds its settings and maps between screen, viewport and world points with a
// plain orthographic projection from the Screen size and the camera's transform. Camera.main is the first
// enabled camera tagged "MainCamera".
namespace UnityEngine
{
    public class Camera : Behaviour
    {
        private float _orthographicSize = 5f;
        private bool _orthographic = true;
        private float _aspect = -1f;
        private Color _backgroundColor = new Color(0.19f, 0.3f, 0.47f, 0f);

        /// <summary>The first enabled camera on an active GameObject tagged "MainCamera", or null.</summary>
        public static Camera main
        {
            get
            {
                foreach (GameObject go in PlayerLoop.GameObjects)
                {
                    if (go && go.tag == "MainCamera" && go.activeInHierarchy)
                    {
                        foreach (Component c in go._components)
                        {
                            if (c is Camera camera && camera && camera.enabled)
                            {
                                return camera;
                            }
                        }
                    }
                }
                return null;
            }
        }

        /// <summary>Half the height of the view, in world units.</summary>
        public float orthographicSize
        {
            get => _orthographicSize;
            set => _orthographicSize = value;
        }

        public bool orthographic
        {
            get => _orthographic;
            set => _orthographic = value;
        }

        /// <summary>Width over height: the Screen's unless set.</summary>
        public float aspect
        {
            get => _aspect > 0f ? _aspect : Screen.height > 0 ? (float)Screen.width / Screen.height : 1f;
            set => _aspect = value;
        }

        public Color backgroundColor
        {
            get => _backgroundColor;
            set => _backgroundColor = value;
        }

        /// <summary>Screen pixels (z: distance in front of the camera) to a world point.</summary>
        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            return ViewportToWorldPoint(ScreenToViewportPoint(position));
        }

        public Vector3 ScreenToViewportPoint(Vector3 position)
        {
            return new Vector3(Divide(position.x, Screen.width), Divide(position.y, Screen.height), position.z);
        }

        /// <summary>Viewport (0..1 across the view, z: distance in front of the camera) to a world point.</summary>
        public Vector3 ViewportToWorldPoint(Vector3 position)
        {
            float halfHeight = _orthographicSize;
            float halfWidth = halfHeight * aspect;
            var local = new Vector3((position.x - 0.5f) * 2f * halfWidth, (position.y - 0.5f) * 2f * halfHeight, position.z);
            return transform.position + transform.rotation * local;
        }

        private static float Divide(float value, float by)
        {
            return by == 0f ? 0f : value / by;
        }
    }
}
