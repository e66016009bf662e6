/*
 * Makes an object hop between its start position and start + teleportOffset after completed turns,
 * with chance percentMovement each time. Each hop shrinks the transform to disappearVector with
 * DOTween, moves it when that tween ends, then scales it back to the size it had at Start. Only
 * non-dummy instances listen to BattleController.OnTurnComplete or get a GUID id; a dummy copy
 * takes position and scale set from outside.
 */
using DG.Tweening;
using NaughtyAttributes;
using System;
using UnityEngine;
using UnityEngine.Events;

namespace Battle.PegBehaviour
{
    public class PegTeleport : MonoBehaviour, IDummiableMovingPeg
    {
        [Range(0, 1)][Tooltip("The percent chance this will teleport")] public float percentMovement = 0.5f;
        public float disappearTime = 0.35f;

        [Tooltip("What will this scale down to when disappearing? Can be both for a shrinking effect or just vert/horizfor more of a mirror teleport effect.")]
        [Dropdown(nameof(GetDisappearVectors))] public Vector2 disappearVector;

        private bool    _atInitial      = true;
        [HideInInspector]
        public string   id;

        private     bool        _isDummy;

        [Tooltip("Will move this to position + offset")]
        public Vector2 teleportOffset;
        private Vector2 _initialPos;
        private Vector3 _initialScale;

        private DropdownList<Vector2> GetDisappearVectors()
        {
            DropdownList<Vector2> vectorList = new DropdownList<Vector2>();

            // Each vector sets the scale reached while vanishing: Vector2.up gives x = 0 for a
            // horizontal squash, Vector2.right gives y = 0, and zero shrinks to a point. The z
            // scale also goes to 0 as the Vector2 converts.
            vectorList.Add("Horizontal", Vector2.up);
            vectorList.Add("Vertical", Vector2.right);
            vectorList.Add("Shrink", Vector2.zero);

            return vectorList;
        }

        void Start()
        {
            _initialPos = transform.position;
            _initialScale = transform.localScale;

            if (!_isDummy)
            {
                id = System.Guid.NewGuid().ToString();
            }
        }

        private void OnEnable()
        {
            // This subscription is paired with the removal in OnDisable, so a disabled peg stops
            // reacting to turns.
            if (!_isDummy)
            {
                BattleController.OnTurnComplete += StartTeleport;
            }
        }

        private void OnDisable()
        {
            if (!_isDummy)
            {
                BattleController.OnTurnComplete -= StartTeleport;
            }
        }

        private void StartTeleport()
        {
            if (_isDummy) return;

            // Random.value lies in [0, 1], so 0.5 teleports on about half the turns and 0 on none.
            if (UnityEngine.Random.value < percentMovement)
            {
                Vector2 teleportTarget;
                if (_atInitial)
                {
                    teleportTarget = _initialPos + teleportOffset;
                    // The side is flipped when the hop starts, before the tween ends, so the next
                    // roll already aims at the other position.
                    _atInitial = false;
                }
                else
                {
                    teleportTarget = _initialPos;
                    _atInitial = true;
                }

                transform.DOScale(disappearVector, disappearTime).
                    onComplete += () =>
                    {
                        DisappearComplete(teleportTarget);
                    };
            }
        }

        private void DisappearComplete(Vector2 target)
        {
            transform.position = target;
            // Position is set while the scale is still at disappearVector, so the jump is hidden;
            // the Vector2 target puts z at 0.
            transform.DOScale(_initialScale, disappearTime);
        }

        private void OnDrawGizmos()
        {
            foreach (Peg peg in GetComponentsInChildren<Peg>())
            {
                Gizmos.DrawSphere(peg.transform.position + (Vector3)teleportOffset, 0.2f);
            }
        }

        #region Dummiable

        public string GetId()
        {
            return id;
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

        public string GetObjectName()
        {
            return gameObject.name;
        }
        #endregion
    }
}
