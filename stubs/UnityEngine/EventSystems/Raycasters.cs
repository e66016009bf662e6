// Stand-in for Unity UI's BaseRaycaster (the base of the components that find what the pointer is over; the
// enabled ones are registered, as the engine's RaycasterManager holds them) and Physics2DRaycaster (on a camera:
// the 2D colliders under the pointer, on the layers of its event mask).
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.EventSystems
{
    public abstract class BaseRaycaster : UIBehaviour
    {
        private static readonly List<BaseRaycaster> Raycasters = new List<BaseRaycaster>();

        static BaseRaycaster()
        {
            PlayerLoop.Resetting += () => Raycasters.Clear();
        }

        /// <summary>The enabled raycasters, the one drawn on top first (of equal ones, the newest).</summary>
        internal static IEnumerable<BaseRaycaster> Enabled => Raycasters.Where(r => r && r.isActiveAndEnabled).Reverse().OrderByDescending(r => r.SortOrder).ToList();

        /// <summary>Where its objects are drawn: a canvas's graphics over the world's colliders.</summary>
        internal virtual int SortOrder => int.MinValue;

        /// <summary>The objects under the screen position, topmost first.</summary>
        internal virtual IEnumerable<GameObject> Raycast(Vector2 screenPosition)
        {
            return Enumerable.Empty<GameObject>();
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            Raycasters.Add(this);
        }

        protected override void OnDisable()
        {
            Raycasters.Remove(this);
            base.OnDisable();
        }
    }

    public class Physics2DRaycaster : BaseRaycaster
    {
        [SerializeField] private int m_EventMask = -1;

        /// <summary>The colliders under the point, the nearest to the camera first.</summary>
        internal override IEnumerable<GameObject> Raycast(Vector2 screenPosition)
        {
            Camera camera = GetComponent<Camera>();
            if (camera == null)
            {
                return Enumerable.Empty<GameObject>();
            }
            Vector3 world = camera.ScreenToWorldPoint(screenPosition);
            return Physics2D.OverlapPointAll(world, m_EventMask).OrderBy(c => c.transform.position.z).Select(c => c.gameObject);
        }
    }
}
