// Stand-in for Unity's 2D collider shapes (CircleCollider2D, BoxCollider2D, PolygonCollider2D, EdgeCollider2D and
// UnityEngine.Tilemaps.TilemapCollider2D): each holds its values and gives its shape in world space through the transform.
using System;
using System.Linq;

namespace UnityEngine
{
    public class CircleCollider2D : Collider2D
    {
        private float _radius = 0.5f;

        public float radius
        {
            get => _radius;
            set => _radius = value;
        }

        /// <summary>The centre moves with the transform; the radius is scaled by the transform's largest scale.</summary>
        internal override Shape2D[] WorldShapes()
        {
            return new[] { Shape2D.Circle(WorldPoint(offset), _radius * WorldScale) };
        }
    }

    public class BoxCollider2D : Collider2D
    {
        private Vector2 _size = Vector2.one;

        public Vector2 size
        {
            get => _size;
            set => _size = value;
        }

        /// <summary>The rectangle, rotated and scaled with the transform.</summary>
        internal override Shape2D[] WorldShapes()
        {
            Vector2 h = _size * 0.5f;
            Vector2 c = offset;
            Vector2[] corners =
            {
                WorldPoint(c + new Vector2(-h.x, -h.y)),
                WorldPoint(c + new Vector2(h.x, -h.y)),
                WorldPoint(c + new Vector2(h.x, h.y)),
                WorldPoint(c + new Vector2(-h.x, h.y))
            };
            return new[] { new Shape2D(corners, true, 0f) };
        }
    }

    public class PolygonCollider2D : Collider2D
    {
        private Vector2[] _points =
        {
            new Vector2(-0.5f, -0.5f), new Vector2(0.5f, -0.5f), new Vector2(0.5f, 0.5f), new Vector2(-0.5f, 0.5f)
        };

        /// <summary>The outline, in the collider's local space.</summary>
        public Vector2[] points
        {
            get => (Vector2[])_points.Clone();
            set => _points = value == null ? Array.Empty<Vector2>() : (Vector2[])value.Clone();
        }

        internal override Shape2D[] WorldShapes()
        {
            if (_points.Length == 0)
            {
                return Array.Empty<Shape2D>();
            }
            return new[] { new Shape2D(_points.Select(p => WorldPoint(p + offset)).ToArray(), true, 0f) };
        }
    }
}

namespace UnityEngine.Tilemaps
{
    /// <summary>A collider built from a tilemap's tiles; the stand-in has no tiles, so it has no shape and is never hit.</summary>
    public class TilemapCollider2D : Collider2D
    {
    }
}
