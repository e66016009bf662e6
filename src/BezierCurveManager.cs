using System.Collections.Generic;
using UnityEngine;
using UnityEngine.U2D;
using Utils;

/// <summary>
/// Turns the spline of a long peg curve into long pegs: each pair of neighbouring points is one
/// cubic curve through their tangents, cut into pegs of about equal length.
/// </summary>
[RequireComponent(typeof(SpriteShapeController))]
[RequireComponent(typeof(BezierMeshGenerator))]
public class BezierCurveManager : MonoBehaviour
{
    [SerializeField] private LongPeg _longPegPrefab;
    [SerializeField] private float _maxPegLength = 1.2f;
    [SerializeField] private float _minPegLength = 0.8f;
    [SerializeField] private int _samplesPerCurve = 50;
    [SerializeField] private int _polygonPointsPerCurve = 10;

    /// <summary>
    /// Replaces the curve's pegs with new ones made from the current spline. The spline's outline,
    /// closed from its last point to its first, becomes the trigger polygon that tells the pegs
    /// the inside of the curve from the outside.
    /// </summary>
    public void GenerateLongPegs()
    {
        foreach (LongPeg oldPeg in GetComponentsInChildren<LongPeg>(true))
        {
            Destroy(oldPeg.gameObject);
        }

        BezierMeshGenerator meshGenerator = GetComponent<BezierMeshGenerator>();
        Spline spline = GetComponent<SpriteShapeController>().spline;
        int pointCount = spline.GetPointCount();
        int curveCount = spline.isOpenEnded ? pointCount - 1 : pointCount;

        PolygonCollider2D enclosingPolygon = GetComponent<PolygonCollider2D>();
        if (enclosingPolygon == null)
        {
            enclosingPolygon = gameObject.AddComponent<PolygonCollider2D>();
        }
        enclosingPolygon.isTrigger = true;
        List<Vector2> outline = new List<Vector2>();

        for (int i = 0; i < curveCount; i++)
        {
            int next = (i + 1) % pointCount;
            Vector3 start = spline.GetPosition(i);
            Vector3 end = spline.GetPosition(next);
            Bezier curve = new Bezier(start, start + spline.GetRightTangent(i), end + spline.GetLeftTangent(next), end, _samplesPerCurve);

            for (int p = 0; p < _polygonPointsPerCurve; p++)
            {
                outline.Add(curve.GetPoint((float)p / _polygonPointsPerCurve));
            }

            curve.PlaceObjectsAlongCurve(_maxPegLength, _minPegLength);
            Vector3[] positions = curve.ObjectPositions;
            // The pegs are evenly spaced by arc length, so the gap between two centres is one
            // peg's length; a lone peg takes the whole curve.
            float pegLength = positions.Length > 1 ? Vector3.Distance(positions[0], positions[1]) : curve.TotalArcLength;

            for (int j = 0; j < positions.Length; j++)
            {
                Vector3 normal = curve.Normals[j];
                // The normal is the tangent turned a quarter turn counter-clockwise; the peg lies
                // along the tangent.
                Vector3 tangent = new Vector3(normal.y, -normal.x);

                LongPeg peg = Instantiate(_longPegPrefab, transform);
                peg.transform.localPosition = positions[j];
                peg.transform.localRotation = Quaternion.FromToRotation(Vector3.right, tangent);
                meshGenerator.SetUpLongPeg(peg, pegLength, (transform.rotation * normal).normalized, enclosingPolygon);
            }
        }

        if (spline.isOpenEnded && pointCount > 0)
        {
            outline.Add(spline.GetPosition(pointCount - 1));
        }
        enclosingPolygon.points = outline.ToArray();
    }
}
