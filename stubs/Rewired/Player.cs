// Stand-in for Rewired's Player: the actions' button and axis state that the host sets through ReInput.StandIn
// (a change shows from the next frame on), and its controllers.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Rewired
{
    public class Player
    {
        private readonly Dictionary<int, ActionState> _states = new Dictionary<int, ActionState>();

        internal Player(int id, string name, string descriptiveName)
        {
            this.id = id;
            this.name = name;
            this.descriptiveName = descriptiveName;
            controllers = new ControllerHelper();
        }

        public int id { get; }

        public string name { get; }

        public string descriptiveName { get; }

        public bool isPlaying { get; set; } = true;

        public ControllerHelper controllers { get; }

        private static int Frame => Time.frameCount;

        public bool GetButton(int actionId) => State(actionId).Active(Frame);

        public bool GetButton(string actionName) => GetButton(ActionTable.IdOf(actionName));

        public bool GetButtonDown(int actionId) => State(actionId).Active(Frame) && !State(actionId).Active(Frame - 1);

        public bool GetButtonDown(string actionName) => GetButtonDown(ActionTable.IdOf(actionName));

        public bool GetButtonUp(int actionId) => !State(actionId).Active(Frame) && State(actionId).Active(Frame - 1);

        public bool GetButtonUp(string actionName) => GetButtonUp(ActionTable.IdOf(actionName));

        public float GetAxis(int actionId) => State(actionId).Value(Frame);

        public float GetAxis(string actionName) => GetAxis(ActionTable.IdOf(actionName));

        public float GetAxisRaw(string actionName) => GetAxis(actionName);

        public float GetAxisPrev(int actionId) => State(actionId).Value(Frame - 1);

        public float GetAxisPrev(string actionName) => GetAxisPrev(ActionTable.IdOf(actionName));

        public bool GetAnyButtonDown() => _states.Values.Any(s => s.AnyActive(Frame) && !s.AnyActive(Frame - 1));

        private ActionState State(int actionId)
        {
            if (!_states.TryGetValue(actionId, out ActionState state))
            {
                state = new ActionState();
                _states[actionId] = state;
            }
            return state;
        }

        internal void SetButton(int actionId, bool pressed)
        {
            State(actionId).Button.Set(pressed ? 1f : 0f);
        }

        internal void SetAxis(int actionId, float value)
        {
            State(actionId).Axis.Set(value);
        }

        internal void Clear()
        {
            _states.Clear();
        }

        public sealed class ControllerHelper
        {
            internal ControllerHelper()
            {
            }

            public Keyboard Keyboard => ReInput.controllers.Keyboard;

            public Mouse Mouse => ReInput.controllers.Mouse;

            /// <summary>Every connected joystick is assigned to every player.</summary>
            public IList<Joystick> Joysticks => ReInput.controllers.Joysticks;

            public Controller GetLastActiveController()
            {
                return ReInput.controllers.GetLastActiveController();
            }
        }

        /// <summary>One action's button and axis, each a track of the values the host set.</summary>
        private sealed class ActionState
        {
            internal readonly Track Button = new Track();
            internal readonly Track Axis = new Track();

            /// <summary>Held, tapped (pressed and released before the frame), or its axis positive.</summary>
            internal bool Active(int frame)
            {
                return Button.At(frame) != 0f || Button.Touched(frame) || Axis.At(frame) > 0f;
            }

            /// <summary>Active, or its axis negative (the negative button held).</summary>
            internal bool AnyActive(int frame)
            {
                return Active(frame) || Axis.At(frame) < 0f;
            }

            /// <summary>The axis's value, or 1 while the button is active.</summary>
            internal float Value(int frame)
            {
                float axis = Axis.At(frame);
                if (axis != 0f)
                {
                    return axis;
                }
                return Button.At(frame) != 0f || Button.Touched(frame) ? 1f : 0f;
            }
        }

        /// <summary>
        /// Values set over time: a value set during frame N (or between frames N and N+1) holds from frame N+1 on,
        /// as the engine samples input at the start of a frame.
        /// </summary>
        private sealed class Track
        {
            private readonly List<(int frame, float value)> _changes = new List<(int, float)>();
            private float _settled;

            internal void Set(float value)
            {
                int now = Time.frameCount;
                while (_changes.Count > 0 && _changes[0].frame < now - 1)
                {
                    _settled = _changes[0].value;
                    _changes.RemoveAt(0);
                }
                float latest = _changes.Count > 0 ? _changes[_changes.Count - 1].value : _settled;
                if (value != latest)
                {
                    _changes.Add((now + 1, value));
                }
            }

            internal float At(int frame)
            {
                float value = _settled;
                foreach ((int changeFrame, float changeValue) in _changes)
                {
                    if (changeFrame <= frame)
                    {
                        value = changeValue;
                    }
                }
                return value;
            }

            /// <summary>Whether a non-zero value was set for this frame, even if it was set back to zero.</summary>
            internal bool Touched(int frame)
            {
                return _changes.Any(c => c.frame == frame && c.value != 0f);
            }
        }
    }
}
