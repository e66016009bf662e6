// Stand-in for Unity's Physics2D: the global settings and the queries (OverlapCircleAll, OverlapPoint(All), Raycast)
// that test the live colliders' shapes in world space. There is no simulation: Simulate advances nothing.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum SimulationMode2D
    {
        FixedUpdate = 0,
        Update = 1,
        Script = 2
    }

    public static class Physics2D
    {
        public const int IgnoreRaycastLayer = 1 << 2;
        public const int DefaultRaycastLayers = ~IgnoreRaycastLayer;

        public static SimulationMode2D simulationMode { get; set; } = SimulationMode2D.FixedUpdate;

        public static Vector2 gravity { get; set; } = new Vector2(0f, -9.81f);

        /// <summary>Whether queries report trigger colliders.</summary>
        public static bool queriesHitTriggers { get; set; } = true;

        /// <summary>Whether a ray that starts inside a collider reports it (at distance 0).</summary>
        public static bool queriesStartInColliders { get; set; } = true;

        public static PhysicsScene2D defaultPhysicsScene => new PhysicsScene2D(1);

        static Physics2D()
        {
            PlayerLoop.Resetting += () =>
            {
                simulationMode = SimulationMode2D.FixedUpdate;
                gravity = new Vector2(0f, -9.81f);
                queriesHitTriggers = true;
                queriesStartInColliders = true;
            };
        }

        /// <summary>Advances nothing: the stand-in has no simulation.</summary>
        public static bool Simulate(float step)
        {
            // Unity steps the 2D simulation by the given time here; this stub ignores step and
            // gives true whatever simulationMode holds.
            return true;
        }

        public static Collider2D[] OverlapCircleAll(Vector2 point, float radius, int layerMask = DefaultRaycastLayers)
        {
            return Query(new[] { Shape2D.Circle(point, radius) }, layerMask).ToArray();
        }

        public static Collider2D OverlapPoint(Vector2 point, int layerMask = DefaultRaycastLayers)
        {
            return Query(new[] { Shape2D.Circle(point, 0f) }, layerMask).FirstOrDefault();
        }

        public static Collider2D[] OverlapPointAll(Vector2 point, int layerMask = DefaultRaycastLayers)
        {
            return Query(new[] { Shape2D.Circle(point, 0f) }, layerMask).ToArray();
        }

        /// <summary>The nearest live collider along the ray within the distance, or an empty hit (collider null).</summary>
        public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction, float distance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
        {
            var best = new RaycastHit2D();
            Vector2 dir = direction.normalized;
            if (dir == Vector2.zero || distance < 0f)
            {
                return best;
            }
            float bestDistance = float.PositiveInfinity;
            foreach (Collider2D collider in LiveColliders())
            {
                if (!Accepts(collider, layerMask))
                {
                    continue;
                }
                foreach (Shape2D shape in collider.WorldShapes())
                {
                    if (!Geometry2D.Raycast(shape, origin, dir, distance, 0f, out float d, out Vector2 normal) || d >= bestDistance)
                    {
                        continue;
                    }
                    if (d == 0f && !queriesStartInColliders)
                    {
                        continue;
                    }
                    bestDistance = d;
                    best = new RaycastHit2D(collider, origin + dir * d, normal, d, float.IsInfinity(distance) || distance == 0f ? 0f : d / distance);
                }
            }
            return best;
        }

        /// <summary>Every live collider: enabled, on an active GameObject, its body (if any) simulated.</summary>
        internal static IEnumerable<Collider2D> LiveColliders()
        {
            foreach (GameObject go in PlayerLoop.GameObjects.ToList())
            {
                if (!go || !go.activeInHierarchy)
                {
                    continue;
                }
                foreach (Component c in go._components.ToList())
                {
                    if (c is Collider2D collider && collider && collider.IsLive)
                    {
                        yield return collider;
                    }
                }
            }
        }

        internal static bool Accepts(Collider2D collider, int layerMask)
        {
            return (layerMask & (1 << collider.gameObject.layer)) != 0 && (queriesHitTriggers || !collider.isTrigger);
        }

        internal static bool Overlaps(Collider2D collider, Shape2D[] probe)
        {
            foreach (Shape2D shape in collider.WorldShapes())
            {
                foreach (Shape2D p in probe)
                {
                    if (Geometry2D.Overlaps(shape, p))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        internal static IEnumerable<Collider2D> Query(Shape2D[] probe, int layerMask)
        {
            return LiveColliders().Where(c => Accepts(c, layerMask) && Overlaps(c, probe));
        }

        /// <summary>Fills the array with the query's results, as many as fit, and returns how many were written.</summary>
        internal static int Fill(IEnumerable<Collider2D> found, Collider2D[] results)
        {
            int count = 0;
            foreach (Collider2D c in found)
            {
                if (count >= results.Length)
                {
                    break;
                }
                results[count++] = c;
            }
            return count;
        }
    }

    /// <summary>
    /// Unity's RaycastHit2D also converts implicitly to bool (true when a collider was hit), so
    /// code can write if (hit); this stub has no such conversion, so a miss must be told by
    /// collider being null.
    /// </summary>
    public struct RaycastHit2D
    {
        private readonly Collider2D _collider;
        private readonly Vector2 _point;
        private readonly Vector2 _normal;
        private readonly float _distance;
        private readonly float _fraction;

        internal RaycastHit2D(Collider2D collider, Vector2 point, Vector2 normal, float distance, float fraction)
        {
            _collider = collider;
            _point = point;
            _normal = normal;
            _distance = distance;
            _fraction = fraction;
        }

        public Collider2D collider => _collider;

        public Vector2 point => _point;

        public Vector2 normal => _normal;

        public float distance => _distance;

        public float fraction => _fraction;
    }

    /// <summary>Filters contact results; the stand-in filters by trigger involvement only.</summary>
    public struct ContactFilter2D
    {
        public bool useTriggers;

        /// <summary>Sets the filter to accept every contact, triggers included.</summary>
        public ContactFilter2D NoFilter()
        {
            useTriggers = true;
            return this;
        }

        internal bool Accepts(Collider2D collider)
        {
            return useTriggers || !collider.isTrigger;
        }
    }
}
