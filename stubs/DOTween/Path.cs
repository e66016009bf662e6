// Stand-in for DOTween's Path (DG.Tweening.Plugins.Core.PathCore): a DOPath tween's waypoints, walked at constant speed, straight or Catmull-Rom.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DG.Tweening.Plugins.Core.PathCore
{
    public class Path
    {
        private readonly PathType _type;
        private readonly Vector3[] _waypoints;
        private readonly int _resolution;
        private Vector3[] _samples;
        private float[] _distances;

        internal Path(PathType type, Vector3[] waypoints, int resolution)
        {
            _type = type;
            _waypoints = waypoints ?? new Vector3[0];
            _resolution = Math.Max(1, resolution);
        }

        /// <summary>Builds the path from the target's position through the waypoints.</summary>
        internal Path Build(Vector3 start)
        {
            List<Vector3> points = new List<Vector3> { start };
            points.AddRange(_waypoints);
            List<Vector3> samples = new List<Vector3>();
            if (_type == PathType.CatmullRom && points.Count > 2)
            {
                for (int i = 0; i < points.Count - 1; i++)
                {
                    Vector3 p0 = points[Math.Max(0, i - 1)];
                    Vector3 p1 = points[i];
                    Vector3 p2 = points[i + 1];
                    Vector3 p3 = points[Math.Min(points.Count - 1, i + 2)];
                    for (int s = 0; s < _resolution; s++)
                    {
                        samples.Add(CatmullRom(p0, p1, p2, p3, (float)s / _resolution));
                    }
                }
                samples.Add(points[points.Count - 1]);
            }
            else
            {
                samples.AddRange(points);
            }
            _samples = samples.ToArray();
            _distances = new float[_samples.Length];
            for (int i = 1; i < _samples.Length; i++)
            {
                _distances[i] = _distances[i - 1] + Vector3.Distance(_samples[i - 1], _samples[i]);
            }
            return this;
        }

        /// <summary>The point at a fraction (0..1) of the path's length.</summary>
        internal Vector3 GetPoint(float t)
        {
            if (_samples == null || _samples.Length == 0)
            {
                return Vector3.zero;
            }
            float total = _distances[_distances.Length - 1];
            if (t >= 1f || total <= 0f)
            {
                return _samples[_samples.Length - 1];
            }
            if (t <= 0f)
            {
                return _samples[0];
            }
            float d = t * total;
            int i = 1;
            while (i < _distances.Length - 1 && _distances[i] < d)
            {
                i++;
            }
            float segment = _distances[i] - _distances[i - 1];
            float f = segment <= 0f ? 1f : (d - _distances[i - 1]) / segment;
            return global::DG.Tweening.Core.ValuePlugins.Lerp3(_samples[i - 1], _samples[i], f);
        }

        private static Vector3 CatmullRom(Vector3 p0, Vector3 p1, Vector3 p2, Vector3 p3, float t)
        {
            float t2 = t * t;
            float t3 = t2 * t;
            return 0.5f * (2f * p1 + (p2 - p0) * t + (2f * p0 - 5f * p1 + 4f * p2 - p3) * t2 + (3f * p1 - p0 - 3f * p2 + p3) * t3);
        }
    }
}
