// Stand-in for Unity's Collider2D: holds its settings (trigger, offset, material) and answers the shape
// tests (bounds, OverlapPoint, OverlapCollider) from its world-space shape.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Holds a 2D collider's trigger flag, offset and material, and answers shape queries from the
    /// world-space shapes a subclass returns from WorldShapes, which gives none here. The bounds
    /// enclose each shape's points grown by its radius; OverlapPoint, SurfacePoint and
    /// OverlapCollider test the same shapes, the last against the live colliders that Physics2D
    /// lists. A collider is live when active and enabled and its nearest body up the parents is
    /// absent or simulated; EffectiveMaterial falls back to that body's material.
    /// </summary>
    public class Collider2D : Behaviour
    {
        private bool _isTrigger;
        private Vector2 _offset;
        private PhysicsMaterial2D _sharedMaterial;

        public bool isTrigger
        {
            get => _isTrigger;
            set => _isTrigger = value;
        }

        public Vector2 offset
        {
            get => _offset;
            set => _offset = value;
        }

        public PhysicsMaterial2D sharedMaterial
        {
            get => _sharedMaterial;
            set => _sharedMaterial = value;
        }

        /// <summary>The Rigidbody2D on this GameObject or the nearest parent.</summary>
        public Rigidbody2D attachedRigidbody
        {
            get
            {
                for (Transform t = transform; t != null; t = t._parent)
                {
                    Rigidbody2D body = t.gameObject.GetComponent<Rigidbody2D>();
                    if (body)
                    {
                        return body;
                    }
                }
                return null;
            }
        }

        public Bounds bounds
        {
            get
            {
                Shape2D[] shapes = WorldShapes();
                if (shapes.Length == 0)
                {
                    return new Bounds(transform.position, Vector3.zero);
                }
                var min = new Vector2(float.PositiveInfinity, float.PositiveInfinity);
                var max = new Vector2(float.NegativeInfinity, float.NegativeInfinity);
                foreach (Shape2D shape in shapes)
                {
                    var r = new Vector2(shape.Radius, shape.Radius);
                    foreach (Vector2 p in shape.Points)
                    {
                        min = Vector2.Min(min, p - r);
                        max = Vector2.Max(max, p + r);
                    }
                }
                Vector2 center = (min + max) * 0.5f;
                return new Bounds(new Vector3(center.x, center.y, transform.position.z), max - min);
            }
        }

        public bool OverlapPoint(Vector2 point)
        {
            foreach (Shape2D shape in WorldShapes())
            {
                if (Geometry2D.Contains(shape, point))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>Fills results with the live colliders that overlap this one and pass the filter; returns their count.</summary>
        public int OverlapCollider(ContactFilter2D contactFilter, List<Collider2D> results)
        {
            results.Clear();
            Shape2D[] mine = WorldShapes();
            foreach (Collider2D other in Physics2D.LiveColliders())
            {
                if (other == this || !contactFilter.Accepts(other))
                {
                    continue;
                }
                if (Physics2D.Overlaps(other, mine))
                {
                    results.Add(other);
                }
            }
            return results.Count;
        }

        /// <summary>Whether the collider takes part in physics: enabled, on an active GameObject, its body simulated.</summary>
        internal bool IsLive
        {
            get
            {
                if (!isActiveAndEnabled)
                {
                    return false;
                }
                Rigidbody2D body = attachedRigidbody;
                return body == null || body.simulated;
            }
        }

        /// <summary>The collider's shapes in world space; a plain Collider2D has none.</summary>
        internal virtual Shape2D[] WorldShapes()
        {
            return Array.Empty<Shape2D>();
        }

        internal Vector2 WorldPoint(Vector2 local)
        {
            return transform.TransformPoint(new Vector3(local.x, local.y, 0f));
        }

        internal float WorldScale
        {
            get
            {
                Vector3 scale = transform.lossyScale;
                return Math.Max(Math.Abs(scale.x), Math.Abs(scale.y));
            }
        }

        /// <summary>The point of this collider's outline nearest to the given point, and the outward normal there.</summary>
        internal Vector2 SurfacePoint(Vector2 point, out Vector2 normal)
        {
            Vector2 best = transform.position;
            normal = Vector2.up;
            float bestDistance = float.PositiveInfinity;
            foreach (Shape2D shape in WorldShapes())
            {
                Vector2 p = Geometry2D.SurfacePoint(shape, point, out Vector2 n);
                float d = (p - point).sqrMagnitude;
                if (d < bestDistance)
                {
                    bestDistance = d;
                    best = p;
                    normal = n;
                }
            }
            return best;
        }

        /// <summary>The material in effect: the collider's own, else its body's.</summary>
        internal PhysicsMaterial2D EffectiveMaterial
        {
            get
            {
                if (_sharedMaterial != null)
                {
                    return _sharedMaterial;
                }
                Rigidbody2D body = attachedRigidbody;
                return body != null ? body.sharedMaterial : null;
            }
        }
    }
}
