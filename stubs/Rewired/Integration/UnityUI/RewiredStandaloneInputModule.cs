// Stand-in for Rewired's RewiredStandaloneInputModule: UI navigation from Rewired actions. Each frame it sends
// the selected object a move event while the horizontal or vertical action is active (repeating after a delay),
// and a submit or cancel event when that action is pressed; the mouse's events go where the pointer is (PointerInputModule).
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Rewired.Integration.UnityUI
{
    public class RewiredStandaloneInputModule : PointerInputModule
    {
        private const float MoveDeadZone = 0.6f;

        [SerializeField] private int[] rewiredPlayerIds = { 0 };
        [SerializeField] private string horizontalAxis = "UIHorizontal";
        [SerializeField] private string verticalAxis = "UIVertical";
        [SerializeField] private string submitButton = "UISubmit";
        [SerializeField] private string cancelButton = "UICancel";
        [SerializeField] private float inputActionsPerSecond = 10f;
        [SerializeField] private float repeatDelay = 0.5f;

        [NonSerialized] private float _nextMoveTime;
        [NonSerialized] private int _consecutiveMoves;
        [NonSerialized] private Vector2 _lastMove;

        /// <summary>Selects the event system's first selected object when nothing is selected yet.</summary>
        public override void ActivateModule()
        {
            base.ActivateModule();
            EventSystem system = eventSystem;
            if (system == null)
            {
                return;
            }
            GameObject toSelect = system.currentSelectedGameObject;
            if (toSelect == null)
            {
                toSelect = system.firstSelectedGameObject;
            }
            system.SetSelectedGameObject(toSelect, GetBaseEventData());
        }

        public override void Process()
        {
            ProcessMouseEvent();
            EventSystem system = eventSystem;
            if (system == null || system.currentSelectedGameObject == null)
            {
                return;
            }
            // In this stub, move, submit and cancel events are sent even when the event system's
            // sendNavigationEvents is off, and the selected object gets no update event first.
            // Rewired's module, like Unity's StandaloneInputModule, sends the update event first
            // and navigates only when sendNavigationEvents is on.
            if (!SendMoveEventToSelectedObject())
            {
                SendSubmitEventToSelectedObject();
            }
        }

        private Player[] Players => rewiredPlayerIds.Select(id => ReInput.players.GetPlayer(id)).Where(p => p != null).ToArray();

        private bool SendSubmitEventToSelectedObject()
        {
            BaseEventData data = GetBaseEventData();
            if (Players.Any(p => p.GetButtonDown(submitButton)))
            {
                ExecuteEvents.Execute(eventSystem.currentSelectedGameObject, data, ExecuteEvents.submitHandler);
            }
            if (eventSystem.currentSelectedGameObject != null && Players.Any(p => p.GetButtonDown(cancelButton)))
            {
                ExecuteEvents.Execute(eventSystem.currentSelectedGameObject, data, ExecuteEvents.cancelHandler);
            }
            return data.used;
        }

        private bool SendMoveEventToSelectedObject()
        {
            var move = new Vector2(Players.Sum(p => p.GetAxisRaw(horizontalAxis)), Players.Sum(p => p.GetAxisRaw(verticalAxis)));
            if (move.x == 0f && move.y == 0f)
            {
                _consecutiveMoves = 0;
                return false;
            }
            // A new direction moves at once; holding the same one repeats after the delay, then at the rate.
            bool sameDirection = _consecutiveMoves > 0 && move.x * _lastMove.x + move.y * _lastMove.y > 0f;
            if (sameDirection && Time.unscaledTime < _nextMoveTime)
            {
                return false;
            }
            if (!sameDirection)
            {
                _consecutiveMoves = 0;
            }
            var data = new AxisEventData(eventSystem)
            {
                moveVector = move,
                moveDir = MoveDirectionOf(move)
            };
            if (data.moveDir != MoveDirection.None)
            {
                ExecuteEvents.Execute(eventSystem.currentSelectedGameObject, data, ExecuteEvents.moveHandler);
            }
            _nextMoveTime = Time.unscaledTime + (_consecutiveMoves == 0 ? repeatDelay : 1f / inputActionsPerSecond);
            _consecutiveMoves++;
            _lastMove = move;
            return data.used;
        }

        private static MoveDirection MoveDirectionOf(Vector2 move)
        {
            if (move.sqrMagnitude < MoveDeadZone * MoveDeadZone)
            {
                return MoveDirection.None;
            }
            if (Mathf.Abs(move.x) > Mathf.Abs(move.y))
            {
                return move.x > 0f ? MoveDirection.Right : MoveDirection.Left;
            }
            return move.y > 0f ? MoveDirection.Up : MoveDirection.Down;
        }
    }
}
