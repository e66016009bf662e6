/*
 * Moves a peg at a constant Rigidbody2D velocity and wraps it around the board. When it passes the
 * left or right boundary, or the fixed top or bottom limit, it reappears past the opposite edge by
 * the same overshoot. Dummies get no velocity, no id and no wrapping, so SetDummyStatus must be
 * called before Start for that to apply. The remaining methods read and write the transform's
 * position and scale.
 */
using System;
using UnityEngine;

namespace Battle.PegBehaviour
{
    /// <summary>
    /// This class is basically a remix of WiggleAround that removes all oscillation layers. It
    /// produces very linear, predictable movement.
    /// </summary>
    [RequireComponent(typeof(Rigidbody2D))]
    public class LinearPegMovement : MonoBehaviour, IDummiableMovingPeg
    {
        public float leftBoundary = -8.5f;
        public float rightBoundary = 8.5f;

        public float xMovement;
        public float yMovement;

        private const float _topBoundary = 5.50f;
        private const float _bottomBoundary = -9.75f;

        [HideInInspector] public string id = "";

        private bool _isDummy = false;
        private Rigidbody2D _rigid;

        private void Start()
        {
            // Turn off SnapToGrid's snapping - it chages our rigidbody behavior in unpredicatble ways.
            var snapToGrid = GetComponent<SnapToGrid>();
            if (snapToGrid != null)
            {
                snapToGrid.enabled = false;
            }

            if (!_isDummy)
            {
                // Velocity is set once here; nothing in this class changes it afterwards.
                _rigid = GetComponent<Rigidbody2D>();
                _rigid.velocity = new Vector2(xMovement, yMovement);
                id = Guid.NewGuid().ToString();
            }
        }

        /// <summary>
        /// Copies only the speed and the horizontal bounds; the vertical limits are constants
        /// shared by every instance.
        /// </summary>
        public void CopyFrom(LinearPegMovement source)
        {
            xMovement = source.xMovement;
            yMovement = source.yMovement;
            leftBoundary = source.leftBoundary;
            rightBoundary = source.rightBoundary;
        }

        private void FixedUpdate()
        {
            if (_isDummy)
                return;

            var position = transform.position;

            if (position.x <= leftBoundary)
            {
                // Keeps the overshoot: with left -8.5 and right 8.5, an x of -8.6 becomes 8.4.
                position.x = rightBoundary - (leftBoundary - position.x);
            }
            else if (position.x >= rightBoundary)
            {
                position.x = leftBoundary + (position.x - rightBoundary);
            }

            if (position.y >= _topBoundary)
            {
                // This equals the bottom plus the overshoot, so y 5.6 becomes -9.65; likewise y
                // -9.8 below the bottom becomes 5.45.
                position.y = _bottomBoundary - (_topBoundary - position.y);
            }
            else if (position.y <= _bottomBoundary)
            {
                position.y = _topBoundary + (position.y - _bottomBoundary);
            }

            // Written through the transform while the body keeps its velocity.
            transform.position = position;
        }

        public void SetDummyStatus(bool status)
        {
            _isDummy = status;
        }

        public Vector3 GetPosition()
        {
            return transform.position;
        }

        public void SetPosition(Vector3 position)
        {
            transform.position = position;
        }

        public string GetObjectName()
        {
            return gameObject.name;
        }

        public string GetId()
        {
            return id;
        }

        public void SetScale(Vector3 scale)
        {
            transform.localScale = scale;
        }

        public Vector3 GetScale()
        {
            return transform.localScale;
        }
    }
}
