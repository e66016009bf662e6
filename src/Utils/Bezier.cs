/*
 * Cubic Bézier curve that samples itself at construction into a cumulative arc-length table.
 * PlaceObjectsAlongCurve picks a spacing that divides the total length with little left over. It
 * then maps each object's distance to a parameter t through that table, so objects sit evenly by
 * length rather than by t, and stores their points and normals. Lengths and normals use only x and
 * y.
 */
using UnityEngine;
using System.Linq;
using System.Collections.Generic;

namespace Utils
{
    public class Bezier
    {
        public float TotalArcLength { get; protected set; }
        public Vector3[] ObjectPositions { get; protected set; }
        public Vector3[] Normals { get; protected set; }
        public Vector3[] MirroredNormals { get; protected set; }

        public Vector3 p0 { get; protected set; }
        public Vector3 p1 { get; protected set; }
        public Vector3 p2 { get; protected set; }
        public Vector3 p3 { get; protected set; }

        int nSegments;
        /// <summary>
        /// arcLengths[i] is the length from t = 0 to t = i / nSegments, giving nSegments + 1
        /// entries that start at 0 and never decrease.
        /// </summary>
        float[] arcLengths;

        public Bezier(Vector3 p0, Vector3 p1, Vector3 p2, Vector3 p3, int nSegments)
        {
            this.p0 = p0;
            this.p1 = p1;
            this.p2 = p2;
            this.p3 = p3;
            this.nSegments = nSegments;

            TotalArcLength = 0;
            // SampleCurve reads the control points and nSegments, so it must run after they are
            // set.
            SampleCurve();
        }

        public Vector3 GetPoint(float t)
        {
            return Bezier.GetPoint(p0, p1, p2, p3, t);
        }

        public Vector3 GetNormal(float t)
        {
            return Bezier.GetNormal(p0, p1, p2, p3, t);
        }

        #region Gameobject placement and curve signal tools

        /// <summary>
        /// Given a length and an approximate segment length, calculate the parametric values of gameobjects that would be evenly spaced
        /// along the curve with the approximate length.
        /// </summary>
        public void PlaceObjectsAlongCurve(float objectLengthMax, float objectLengthMin, bool centered = true)
        {
            float step_size = 0.05f, t_scaling = 1.0f;
            float placeableLength = objectLengthMax, remainder = TotalArcLength % placeableLength;
            float allowedOffsetFromCenter = 0.15f;

            // Shrinks the spacing from objectLengthMax toward objectLengthMin in 5% steps of that
            // range until the leftover is at most 0.15, ending near objectLengthMin if no spacing
            // qualifies. With a total of 9.1 and a max of 3, the leftover is already 0.1, so the
            // loop never runs.
            while (remainder > allowedOffsetFromCenter && t_scaling > 0.0)
            {
                placeableLength = Mathf.Lerp(objectLengthMin, objectLengthMax, t_scaling);
                remainder = TotalArcLength % placeableLength;
                t_scaling -= step_size;
            }

            // The leftover is dropped: 9.1 / 3 gives 3 objects, and a spacing longer than the
            // curve gives none and empty arrays.
            int nObjects = Mathf.FloorToInt(TotalArcLength / placeableLength);

            var tempObjPos = new List<Vector3>();
            var tempNormals = new List<Vector3>();
            Normals = new Vector3[nObjects];

            for (int objectIndex = 0; objectIndex < nObjects; objectIndex++)
            {
                // Centring puts each object in the middle of its slot: a spacing of 3 gives
                // distances 1.5, 4.5 and 7.5.
                float offset = centered ? placeableLength / 2 : 0;
                // Converting length to t keeps the spacing even along the curve, since equal steps
                // in t are not equal in length.
                float tVal = Bezier.GetParametricValueForTargetLength(placeableLength * objectIndex + offset, arcLengths);
                tempObjPos.Add(GetPoint(tVal));
                tempNormals.Add(GetNormal(tVal));
            }

            ObjectPositions = tempObjPos.ToArray();
            Normals = tempNormals.ToArray();
        }

        private void SampleCurve()
        {

            float step_size = 1.0f / nSegments;
            arcLengths = new float[nSegments + 1];// This includes 0

            // Set initial segment
            arcLengths[0] = 0;

            // We need to calculate the initial previous values manually
            Vector3 iPrevPosition = Bezier.GetPoint(p0, p1, p2, p3, 0);

            float time = 0.0f;
            float runningSum = 0.0f;

            // Sample the rest of the curve
            for (int segment = 1; segment < nSegments + 1; segment++)
            {
                // Time is built by repeated float addition, so the last sample may land slightly
                // off 1; GetPoint clamps t.
                time += step_size;
                Vector3 current = Bezier.GetPoint(p0, p1, p2, p3, time);

                // Using old fashioned trigonometry
                Vector3 diff = iPrevPosition - current;
                // Only x and y enter the distance; differences in z are ignored.
                runningSum += Mathf.Sqrt(diff.x * diff.x + diff.y * diff.y);

                arcLengths[segment] = runningSum;
                iPrevPosition = current;
            }

            TotalArcLength = runningSum;
        }
        #endregion

        /// <summary>
        /// Compute the point on a bezier curve using the following formula:
        ///
        /// Third degree:
        /// P(t) = (1 - t)^3 * P0 + 3 * (1-t)^2 * t * P1 + 3 (1-t) * t^2 * P2 + t^3 * P3
        ///
        /// </summary>
        public static Vector3 GetPoint(Vector3 p0, Vector3 p1, Vector3 p2, Vector3 p3, float t)
        {
            t = Mathf.Clamp01(t);
            float oneMinusT = 1f - t;
            return oneMinusT * oneMinusT * oneMinusT * p0 + 3f * oneMinusT * oneMinusT * t * p1 + 3f * oneMinusT * t * t * p2 + t * t * t * p3;
        }

        /// <summary>
        /// Inverts the arc-length table: it finds the last sample at or below targetLength and
        /// interpolates linearly inside the next chord. With table [0, 2, 5] and target 3, the
        /// sample is index 1, giving (1 + (3 − 2) / (5 − 2)) / 2 ≈ 0.667. targetLength must not be
        /// negative, and a target past the end extrapolates beyond 1.
        /// </summary>
        public static float GetParametricValueForTargetLength(float targetLength, float[] arcLengths)
        {
            int low = 0, mid = 0, high = arcLengths.Length - 1;

            // Run a binary search through our sampled lengths
            while (low < high)
            {
                // With at least two entries, mid stays below the last index, so mid + 1 is in
                // range during the interpolation.
                mid = low + ((high - low) / 2);
                if (arcLengths[mid] < targetLength)
                {
                    low = mid + 1;
                }
                else
                {
                    high = mid;
                }
            }

            // This is floored to ensure that the element picked is the greatest that's lesser than or equal to the targetLength.
            if (arcLengths[mid] > targetLength)
            {
                --mid;
            }

            float lengthBefore = arcLengths[mid];

            // An exact hit returns the sample's own t: target 5 in [0, 2, 5, 9] gives 2 / 3.
            if (lengthBefore == targetLength)
            {
                return (float)mid / (arcLengths.Length - 1);
            }

            return (mid + (targetLength - lengthBefore) / (arcLengths[mid + 1] - lengthBefore)) / (arcLengths.Length - 1);
        }

        public static Vector3 GetFirstDerivative(Vector3 p0, Vector3 p1, Vector3 p2, Vector3 p3, float t)
        {
            t = Mathf.Clamp01(t);
            float oneMinusT = 1f - t;
            // The derivative of the cubic is a weighted sum of control-point differences, and its
            // direction is the tangent.
            return 3f * oneMinusT * oneMinusT * (p1 - p0) + 6f * oneMinusT * t * (p2 - p1) + 3f * t * t * (p3 - p2);
        }

        public static Vector3 GetNormal(Vector3 p0, Vector3 p1, Vector3 p2, Vector3 p3, float t)
        {
            Vector3 gradient = Bezier.GetFirstDerivative(p0, p1, p2, p3, t);
            float length = Mathf.Sqrt(gradient.x * gradient.x + gradient.y * gradient.y);

            // Rotates the 2D tangent a quarter turn counter-clockwise to (−y, x), normalises it in
            // the plane and scales it to 0.2 units; z is 0.
            return new Vector3(-gradient.y / length, gradient.x / length) * 0.2f;
        }
    }
}
