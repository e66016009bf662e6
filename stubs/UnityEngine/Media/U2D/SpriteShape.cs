// Stand-in for Unity's 2D SpriteShape package (UnityEngine.U2D): a spline of control points that the controller
// holds, and the renderer of the shape; no shape is generated or drawn.
using System;
using System.Collections.Generic;

namespace UnityEngine.U2D
{
    public enum ShapeTangentMode
    {
        /// <summary>
        /// Unity's SpriteShape package also has Continuous and Broken, but this stub has only
        /// Linear.
        /// </summary>
        Linear
    }

    [Serializable]
    public class SplineControlPoint
    {
        public Vector3 position;
        public Vector3 leftTangent;
        public Vector3 rightTangent;
        public ShapeTangentMode mode;
        public float height = 1f;
        public int spriteIndex;
        public bool corner = true;
    }

    /// <summary>The control points of a shape, each with its tangents, height, sprite index and corner flag.</summary>
    [Serializable]
    public class Spline
    {
        [SerializeField] private bool m_IsOpenEnded;
        [SerializeField] private List<SplineControlPoint> m_ControlPoints = new List<SplineControlPoint>();

        public bool isOpenEnded
        {
            get => m_IsOpenEnded;
            set => m_IsOpenEnded = value;
        }

        public int GetPointCount()
        {
            return m_ControlPoints.Count;
        }

        public void Clear()
        {
            m_ControlPoints.Clear();
        }

        public void InsertPointAt(int index, Vector3 point)
        {
            // The package throws an ArgumentException when a point lies too close to a neighbour,
            // but this stub inserts any position unchecked.
            m_ControlPoints.Insert(index, new SplineControlPoint { position = point });
        }

        public Vector3 GetPosition(int index)
        {
            return m_ControlPoints[index].position;
        }

        public void SetPosition(int index, Vector3 point)
        {
            m_ControlPoints[index].position = point;
        }

        public ShapeTangentMode GetTangentMode(int index)
        {
            return m_ControlPoints[index].mode;
        }

        public void SetTangentMode(int index, ShapeTangentMode mode)
        {
            m_ControlPoints[index].mode = mode;
        }

        public bool GetCorner(int index)
        {
            return m_ControlPoints[index].corner;
        }

        public void SetCorner(int index, bool value)
        {
            m_ControlPoints[index].corner = value;
        }

        public float GetHeight(int index)
        {
            return m_ControlPoints[index].height;
        }

        public void SetHeight(int index, float value)
        {
            m_ControlPoints[index].height = value;
        }

        public Vector3 GetLeftTangent(int index)
        {
            return m_ControlPoints[index].leftTangent;
        }

        public void SetLeftTangent(int index, Vector3 tangent)
        {
            m_ControlPoints[index].leftTangent = tangent;
        }

        public Vector3 GetRightTangent(int index)
        {
            return m_ControlPoints[index].rightTangent;
        }

        public void SetRightTangent(int index, Vector3 tangent)
        {
            m_ControlPoints[index].rightTangent = tangent;
        }

        public int GetSpriteIndex(int index)
        {
            return m_ControlPoints[index].spriteIndex;
        }

        public void SetSpriteIndex(int index, int value)
        {
            m_ControlPoints[index].spriteIndex = value;
        }
    }

    public class SpriteShapeController : MonoBehaviour
    {
        [SerializeField] private Spline m_Spline = new Spline();

        public Spline spline => m_Spline;
    }

    public class SpriteShapeRenderer : Renderer
    {
    }
}
