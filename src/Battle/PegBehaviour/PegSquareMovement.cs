/*
 * Moves an object around the rectangle spanned by its start position and start +
 * oppositeCornerOffset, one edge at a time. It pauses cornerDelay seconds at every corner,
 * including before the first edge. Start builds the corners from startingCorner, and FixedUpdate
 * alternates between counting the pause and stepping the Rigidbody2D toward the current corner. A
 * dummy copy skips all movement and only takes position and scale set from outside; non-dummy
 * instances get a fresh GUID as id.
 */
using DG.Tweening;
using System;
using UnityEngine;

namespace Battle.PegBehaviour
{
    public class PegSquareMovement : MonoBehaviour, IDummiableMovingPeg
    {
        public      int         startingCorner;
        public      float       edgeMoveTime    = 2f;
        public      float       cornerDelay     = 1.2f;
        public      Vector2     oppositeCornerOffset;
        private     Vector2     _oppositeCornerPosition;

        [HideInInspector]
        public      string      id              = "";
        [HideInInspector]
        public      bool        finishedMovement = true;

        private     bool        _paused         = true;
        private     Vector2     _startingPosition;
        private     Vector2     _edgeStartingPosition;
        /// <summary>
        /// Index of the next corner: 1, 2, 3, then 0, which means back to the start.
        /// </summary>
        private     int         _currentCornerTarget = 1;
        private     Vector2     _corner1;
        private     Vector2     _corner2;
        private     Vector2     _corner3;

        private     float       _timePaused;

        private     bool        _isDummy;

        private     Rigidbody2D _rb;

        void Start()
        {
            _rb = GetComponent<Rigidbody2D>();
            _startingPosition = transform.position;
            _edgeStartingPosition = _startingPosition;
            _oppositeCornerPosition = _startingPosition + oppositeCornerOffset;
            _corner2 = _oppositeCornerPosition;
            // Cases 0 and 2 run horizontally first: starting at (0,0) with offset (3,2), corner 1
            // is (3,0) and corner 3 is (0,2). Cases 1 and 3 go vertically first, giving (0,2) and
            // (3,0). Any other value leaves both corners at Vector2.zero.
            switch (startingCorner)
            {
                case 0:
                case 2:
                    _corner1 = new Vector2(_oppositeCornerPosition.x, _startingPosition.y);
                    _corner3 = new Vector2(_startingPosition.x, _oppositeCornerPosition.y);
                    break;
                case 1:
                case 3:
                    _corner1 = new Vector2(_startingPosition.x, _oppositeCornerPosition.y);
                    _corner3 = new Vector2(_oppositeCornerPosition.x, _startingPosition.y);
                    break;
            }

            if (!_isDummy)
            {
                id = System.Guid.NewGuid().ToString();
            }

        }

        private void FixedUpdate()
        {
            if (_isDummy) return;
            if (_paused)
            {
                _timePaused += Time.fixedDeltaTime;
                // The comparison is strict, so the pause lasts just over cornerDelay, counted in
                // whole physics steps.
                if (_timePaused > cornerDelay)
                {
                    _paused = false;
                    _timePaused = 0;
                }
            }
            else
            {
                MoveWithVelocity();
            }
        }

        private void MoveWithVelocity()
        {
            // Index 0 matches no case in the switch and keeps the start position as the target.
            Vector2 target = _startingPosition;
            Vector2 position = transform.position;
            switch(_currentCornerTarget)
            {
                case 1:
                    target = _corner1;
                    break;
                case 2:
                    target = _corner2;
                    break;
                case 3:
                    target = _corner3;
                    break;
            }

            // Within 0.085 units the corner counts as reached. The peg is not snapped onto it, but
            // the next edge's length is measured from the exact corner.
            if (Vector3.Distance(position, target) < 0.085f)
            {
                _edgeStartingPosition = target;
                _currentCornerTarget++;
                _currentCornerTarget = _currentCornerTarget % 4;
                _paused = true;
                finishedMovement = true;
            }
            else
            {
                Vector2 direction = (target - position).normalized;
                var distance = (target - _edgeStartingPosition).magnitude;
                // Speed is set so that every edge takes about edgeMoveTime: a 3-unit edge with
                // edgeMoveTime 2 moves at 1.5 units per second, which is 0.03 per 0.02 s step.
                float speed = distance / edgeMoveTime;
                _rb.MovePosition(position + direction * (speed * Time.fixedDeltaTime));
            }
        }

        /// <summary>
        /// Both methods only clear finishedMovement, which is set again when a corner is reached;
        /// the movement itself is governed by the pause timer.
        /// </summary>
        public void StartPause()
        {
            finishedMovement = false;
        }

        public void DoMove()
        {
            finishedMovement = false;
        }

        private void OnDrawGizmos()
        {
            foreach (Peg peg in GetComponentsInChildren<Peg>())
            {
                Gizmos.DrawSphere(peg.transform.position + (Vector3)oppositeCornerOffset, 0.2f);
            }
        }

        private void OnDisable()
        {
            transform.DOKill();
        }

        #region Dummiable
        public string GetObjectName()
        {
            return gameObject.name;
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
            if (_isDummy)
            {
                transform.position = position;
            }
        }

        public string GetId()
        {
            return id;
        }

        public Vector3 GetScale()
        {
            return transform.localScale;
        }

        public void SetScale(Vector3 scale)
        {
            if (_isDummy)
            {
                transform.localScale = scale;
            }
        }
        #endregion
    }
}
