/*
 * Slides an object back and forth between two points offset from startingPosition, driven each
 * physics step by a progress value that runs from 0 (point A) to 1 (point B). Start derives both
 * points and the starting progress. A dummy copy does not move itself and instead takes position
 * and scale through SetPosition and SetScale, while non-dummy instances get a fresh GUID as id.
 */
using DG.Tweening;
using System;
using UnityEngine;

namespace Battle.PegBehaviour
{
    public class PegMoveAndReturn : MonoBehaviour, IDummiableMovingPeg
    {
        public  float   moveToASpeed = 0.2f;
        public  float   moveToBSpeed = 0.2f;

        public      Vector2     startingPosition;
        public      Vector2     targetOffsetA;
        public      Vector2     targetOffsetB;
        private     Vector2     _targetA;
        private     Vector2     _targetB;

        [HideInInspector]
        public      string      id          = "";
        [HideInInspector]
        public      float       movementProgress;

        private     bool        _aToB;
        private     bool        _isDummy;

        void Start()
        {
            _targetA = startingPosition + targetOffsetA;
            _targetB = startingPosition + targetOffsetB;

            if (!_isDummy)
            {
                // Progress starts where startingPosition sits on the A–B line: with offsets A =
                // (-2,0) and B = (2,0), it is 2 / 4 = 0.5, the midpoint.
                movementProgress = Vector2.Distance(_targetA, startingPosition) / Vector2.Distance(_targetA, _targetB);

                id = System.Guid.NewGuid().ToString();
            }
        }

        private void FixedUpdate()
        {
            if (_isDummy) return;
            Move();
        }

        private void Move()
        {
            if (!_isDummy)
            {
                // Speeds are measured in progress per second, not in units: 0.2 crosses the whole
                // line in 5 seconds. _aToB starts false, so the first leg heads toward A.
                float distance = _aToB ? moveToBSpeed * Time.deltaTime : moveToASpeed * Time.deltaTime * -1f;
                movementProgress = Mathf.Clamp01(movementProgress + distance);
            }

            // Positions are local, so startingPosition and the offsets are measured in the
            // parent's space.
            transform.localPosition = Vector3.Lerp(_targetA, _targetB, movementProgress);

            // Direction flips only once progress is clamped at one of the ends.
            if (movementProgress <= 0f) _aToB = true;
            else if (movementProgress >= 1f) _aToB = false;
        }

        private void OnDrawGizmos()
        {
            foreach (Peg peg in GetComponentsInChildren<Peg>())
            {
                Gizmos.DrawSphere(peg.transform.position + (Vector3)targetOffsetA, 0.2f);
                if (targetOffsetB != Vector2.zero)
                {
                    Gizmos.DrawSphere(peg.transform.position + (Vector3)targetOffsetB, 0.2f);
                }
            }
        }

        void OnDisable()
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
