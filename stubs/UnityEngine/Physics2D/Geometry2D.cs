// Stand-in for the shape tests behind Unity's 2D physics queries: world-space shapes (a point, an open
// polyline or a closed polygon, each widened by a radius) and the distance, overlap and ray tests on them.
using System;

namespace UnityEngine
{
    /// <summary>A collider shape in world space: its skeleton points, whether they close a polygon with an interior, and a radius around them.</summary>
    internal sealed class Shape2D
    {
        public readonly Vector2[] Points;
        public readonly bool Closed;
        public readonly float Radius;

        public Shape2D(Vector2[] points, bool closed, float radius)
        {
            Points = points;
            Closed = closed && points.Length >= 3;
            Radius = radius;
        }

        public static Shape2D Circle(Vector2 center, float radius)
        {
            return new Shape2D(new[] { center }, false, radius);
        }

        public static Shape2D Rectangle(Vector2 a, Vector2 b)
        {
            Vector2 min = Vector2.Min(a, b);
            Vector2 max = Vector2.Max(a, b);
            return new Shape2D(new[] { min, new Vector2(max.x, min.y), max, new Vector2(min.x, max.y) }, true, 0f);
        }

        public int SegmentCount => Points.Length == 1 ? 1 : Closed ? Points.Length : Points.Length - 1;

        public void Segment(int i, out Vector2 p, out Vector2 q)
        {
            p = Points[i];
            q = Points.Length == 1 ? p : Points[(i + 1) % Points.Length];
        }
    }

    internal static class Geometry2D
    {
        private static float Cross(Vector2 a, Vector2 b)
        {
            return a.x * b.y - a.y * b.x;
        }

        public static bool InsidePolygon(Vector2[] polygon, Vector2 point)
        {
            bool inside = false;
            for (int i = 0, j = polygon.Length - 1; i < polygon.Length; j = i++)
            {
                Vector2 a = polygon[i];
                Vector2 b = polygon[j];
                if ((a.y > point.y) != (b.y > point.y) && point.x < (b.x - a.x) * (point.y - a.y) / (b.y - a.y) + a.x)
                {
                    inside = !inside;
                }
            }
            return inside;
        }

        public static Vector2 ClosestOnSegment(Vector2 p, Vector2 q, Vector2 point)
        {
            Vector2 e = q - p;
            float lengthSq = e.sqrMagnitude;
            if (lengthSq <= 0f)
            {
                return p;
            }
            float t = Mathf.Clamp01(Vector2.Dot(point - p, e) / lengthSq);
            return p + e * t;
        }

        /// <summary>The nearest point of the shape's skeleton (its points and edges, not its interior).</summary>
        public static Vector2 ClosestOnSkeleton(Shape2D shape, Vector2 point)
        {
            Vector2 best = shape.Points[0];
            float bestDistance = float.PositiveInfinity;
            for (int i = 0; i < shape.SegmentCount; i++)
            {
                shape.Segment(i, out Vector2 p, out Vector2 q);
                Vector2 c = ClosestOnSegment(p, q, point);
                float d = (point - c).sqrMagnitude;
                if (d < bestDistance)
                {
                    bestDistance = d;
                    best = c;
                }
            }
            return best;
        }

        /// <summary>Distance from the point to the shape's skeleton; 0 inside a closed polygon.</summary>
        public static float SkeletonDistance(Shape2D shape, Vector2 point)
        {
            if (shape.Closed && InsidePolygon(shape.Points, point))
            {
                return 0f;
            }
            return (point - ClosestOnSkeleton(shape, point)).magnitude;
        }

        public static bool Contains(Shape2D shape, Vector2 point)
        {
            return SkeletonDistance(shape, point) <= shape.Radius;
        }

        /// <summary>The point of the shape's outline nearest to the given point, and the outward normal there.</summary>
        public static Vector2 SurfacePoint(Shape2D shape, Vector2 point, out Vector2 normal)
        {
            Vector2 q = ClosestOnSkeleton(shape, point);
            Vector2 away = point - q;
            if (shape.Closed && InsidePolygon(shape.Points, point))
            {
                away = -away;
            }
            normal = away.sqrMagnitude > 1e-12f ? away.normalized : Vector2.up;
            return q + normal * shape.Radius;
        }

        private static float SegmentDistance(Vector2 a, Vector2 b, Vector2 c, Vector2 d)
        {
            Vector2 r = b - a;
            Vector2 s = d - c;
            float denom = Cross(r, s);
            if (Math.Abs(denom) > 1e-12f)
            {
                float t = Cross(c - a, s) / denom;
                float u = Cross(c - a, r) / denom;
                if (t >= 0f && t <= 1f && u >= 0f && u <= 1f)
                {
                    return 0f;
                }
            }
            float best = (ClosestOnSegment(c, d, a) - a).magnitude;
            best = Math.Min(best, (ClosestOnSegment(c, d, b) - b).magnitude);
            best = Math.Min(best, (ClosestOnSegment(a, b, c) - c).magnitude);
            return Math.Min(best, (ClosestOnSegment(a, b, d) - d).magnitude);
        }

        /// <summary>Distance between the two shapes' skeletons (0 when one holds a point of the other's).</summary>
        public static float SkeletonDistance(Shape2D a, Shape2D b)
        {
            if ((a.Closed && InsidePolygon(a.Points, b.Points[0])) || (b.Closed && InsidePolygon(b.Points, a.Points[0])))
            {
                return 0f;
            }
            float best = float.PositiveInfinity;
            for (int i = 0; i < a.SegmentCount; i++)
            {
                a.Segment(i, out Vector2 p, out Vector2 q);
                for (int j = 0; j < b.SegmentCount; j++)
                {
                    b.Segment(j, out Vector2 r, out Vector2 s);
                    best = Math.Min(best, SegmentDistance(p, q, r, s));
                }
            }
            return best;
        }

        public static bool Overlaps(Shape2D a, Shape2D b)
        {
            return SkeletonDistance(a, b) <= a.Radius + b.Radius;
        }

        /// <summary>
        /// Casts a ray (unit direction) widened by castRadius against the shape; returns the distance along the
        /// ray to the first touch and the surface normal there, or false. A ray starting inside reports 0.
        /// </summary>
        public static bool Raycast(Shape2D shape, Vector2 origin, Vector2 direction, float maxDistance, float castRadius, out float distance, out Vector2 normal)
        {
            float radius = shape.Radius + castRadius;
            distance = float.PositiveInfinity;
            normal = -direction;
            if (SkeletonDistance(shape, origin) <= radius)
            {
                distance = 0f;
                return true;
            }
            for (int i = 0; i < shape.SegmentCount; i++)
            {
                shape.Segment(i, out Vector2 p, out Vector2 q);
                if (radius > 0f)
                {
                    RayCircle(origin, direction, p, radius, ref distance, ref normal);
                    RayCircle(origin, direction, q, radius, ref distance, ref normal);
                }
                Vector2 e = q - p;
                if (e.sqrMagnitude > 0f)
                {
                    Vector2 n = new Vector2(-e.y, e.x).normalized;
                    if (Vector2.Dot(n, direction) > 0f)
                    {
                        n = -n;
                    }
                    RaySegment(origin, direction, p + n * radius, e, n, ref distance, ref normal);
                }
            }
            return distance <= maxDistance;
        }

        private static void RayCircle(Vector2 origin, Vector2 direction, Vector2 center, float radius, ref float distance, ref Vector2 normal)
        {
            Vector2 m = origin - center;
            float b = Vector2.Dot(m, direction);
            float c = m.sqrMagnitude - radius * radius;
            float disc = b * b - c;
            if ((c > 0f && b > 0f) || disc < 0f)
            {
                return;
            }
            float t = Math.Max(0f, -b - (float)Math.Sqrt(disc));
            if (t < distance)
            {
                distance = t;
                normal = (origin + direction * t - center).normalized;
            }
        }

        private static void RaySegment(Vector2 origin, Vector2 direction, Vector2 start, Vector2 edge, Vector2 edgeNormal, ref float distance, ref Vector2 normal)
        {
            float denom = Cross(direction, edge);
            if (Math.Abs(denom) < 1e-12f)
            {
                return;
            }
            float t = Cross(start - origin, edge) / denom;
            float s = Cross(start - origin, direction) / denom;
            if (t >= 0f && s >= 0f && s <= 1f && t < distance)
            {
                distance = t;
                normal = edgeNormal;
            }
        }
    }
}
