// Stand-in for Rewired's ReInput: the players, the connected controllers (one keyboard and one mouse, joysticks
// only when the host adds them; the last active one is the mouse after a pointer move or a mouse button, the keyboard
// after a key or an action), the action table, and ReInput.StandIn, through which the host feeds input.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Rewired
{
    public static class ReInput
    {
        static ReInput()
        {
            PlayerLoop.Resetting += () => controllers.Clear();
            Input.KeyPressed += key => controllers.SetLastActive(key >= KeyCode.Mouse0 && key <= KeyCode.Mouse2 ? controllers.Mouse : controllers.Keyboard);
            Input.PointerMoved += StandIn.PointerMoved;
        }

        public static PlayerHelper players { get; } = new PlayerHelper();

        public static ControllerHelper controllers { get; } = new ControllerHelper();

        public static MappingHelper mapping { get; } = new MappingHelper();

        public static event Action<ControllerStatusChangedEventArgs> ControllerConnectedEvent;

        public static event Action<ControllerStatusChangedEventArgs> ControllerDisconnectedEvent;

        public sealed class PlayerHelper
        {
            internal PlayerHelper()
            {
            }

            /// <summary>The player with this id (0, or 9999999 for the system player); null if there is none.</summary>
            public Player GetPlayer(int playerId)
            {
                return ActionTable.Players.FirstOrDefault(p => p.id == playerId);
            }

            /// <summary>The player by name or descriptive name ("Player0", "System"), ignoring case.</summary>
            public Player GetPlayer(string playerName)
            {
                return ActionTable.Players.FirstOrDefault(p =>
                    string.Equals(p.name, playerName, StringComparison.OrdinalIgnoreCase) ||
                    string.Equals(p.descriptiveName, playerName, StringComparison.OrdinalIgnoreCase));
            }
        }

        public sealed class ControllerHelper
        {
            private readonly List<Joystick> _joysticks = new List<Joystick>();
            private Controller _lastActive;
            private int _nextJoystickId;

            internal ControllerHelper()
            {
                Keyboard = new Keyboard();
                Mouse = new Mouse();
                _lastActive = Keyboard;
            }

            public Keyboard Keyboard { get; }

            public Mouse Mouse { get; }

            public IList<Joystick> Joysticks => _joysticks.ToList().AsReadOnly();

            /// <summary>The joystick with this id (ids count from 0 in the order joysticks were added); null if none.</summary>
            public Joystick GetJoystick(int joystickId)
            {
                return _joysticks.FirstOrDefault(j => j.id == joystickId);
            }

            public Controller GetLastActiveController()
            {
                return _lastActive;
            }

            internal void SetLastActive(Controller controller)
            {
                _lastActive = controller;
            }

            internal Joystick Add(string name, Guid hardwareTypeGuid, int vibrationMotorCount)
            {
                var joystick = new Joystick(_nextJoystickId++, name, hardwareTypeGuid, vibrationMotorCount);
                _joysticks.Add(joystick);
                ControllerConnectedEvent?.Invoke(new ControllerStatusChangedEventArgs(joystick));
                return joystick;
            }

            internal void Remove(Joystick joystick)
            {
                if (!_joysticks.Remove(joystick))
                {
                    return;
                }
                joystick.isConnected = false;
                joystick.StopVibration();
                if (_lastActive == joystick)
                {
                    _lastActive = Keyboard;
                }
                ControllerDisconnectedEvent?.Invoke(new ControllerStatusChangedEventArgs(joystick));
            }

            internal void Clear()
            {
                foreach (Joystick joystick in _joysticks)
                {
                    joystick.isConnected = false;
                }
                _joysticks.Clear();
                _nextJoystickId = 0;
                _lastActive = Keyboard;
            }
        }

        public sealed class MappingHelper
        {
            internal MappingHelper()
            {
            }

            /// <summary>The actions that RewiredConsts.Action lists, and those named since.</summary>
            public IEnumerable<InputAction> Actions => ActionTable.Actions;
        }

        /// <summary>
        /// Not part of Rewired: the host's way to give input. Presses, releases and axis values apply to every
        /// player (player 0 and the system player) and show from the next frame on: GetButtonDown / GetButtonUp
        /// during that one frame, GetButton while held, GetAxis the set value (1 while a button is held).
        /// Actions are named as the code names them: a RewiredConsts.Action constant or its friendly name. A name
        /// with a leading "-" ("-UIHorizontal") is the negative side of that axis: GetAxis gives -1 while it is held.
        /// </summary>
        public static class StandIn
        {
            public static void Press(string action)
            {
                if (IsNegativeSide(action))
                {
                    SetAxis(ActionTable.IdOf(action.Substring(1)), -1f);
                    return;
                }
                Press(ActionTable.IdOf(action));
            }

            public static void Press(int actionId)
            {
                Input.SetKey(KeyOf(actionId), true);
                foreach (Player player in ActionTable.Players)
                {
                    player.SetButton(actionId, true);
                }
            }

            public static void Release(string action)
            {
                if (IsNegativeSide(action))
                {
                    SetAxis(ActionTable.IdOf(action.Substring(1)), 0f);
                    return;
                }
                Release(ActionTable.IdOf(action));
            }

            private static bool IsNegativeSide(string action)
            {
                return action != null && action.Length > 1 && action[0] == '-';
            }

            /// <summary>The keyboard's key that the action is bound to, as Unity's Input sees it (not one of the named KeyCodes).</summary>
            private static KeyCode KeyOf(int actionId)
            {
                return (KeyCode)(1000 + actionId);
            }

            /// <summary>The pointer moved: the mouse becomes the last active controller, and MouseMove reads the move during the next frame.</summary>
            internal static void PointerMoved()
            {
                controllers.SetLastActive(controllers.Mouse);
                int mouseMove = ActionTable.IdOf("MouseMove");
                foreach (Player player in ActionTable.Players)
                {
                    player.SetButton(mouseMove, true);
                    player.SetButton(mouseMove, false);
                }
            }

            private static void SetAxis(int actionId, float value)
            {
                Input.SetKey(KeyOf(actionId), value != 0f);
                foreach (Player player in ActionTable.Players)
                {
                    player.SetAxis(actionId, value);
                }
            }

            public static void Release(int actionId)
            {
                Input.SetKey(KeyOf(actionId), false);
                foreach (Player player in ActionTable.Players)
                {
                    player.SetButton(actionId, false);
                }
            }
        }
    }
}
