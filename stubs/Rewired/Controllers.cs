// Stand-in for Rewired's controllers: Controller and its kinds (Keyboard, Mouse, Joystick with vibration),
// ControllerType and the connection event arguments.
using System;
using UnityEngine;

namespace Rewired
{
    public enum ControllerType
    {
        Keyboard,
        Mouse,
        Joystick,
        Custom
    }

    public abstract class Controller
    {
        internal Controller(int id, string name, ControllerType type, Guid hardwareTypeGuid)
        {
            this.id = id;
            this.name = name;
            this.type = type;
            this.hardwareTypeGuid = hardwareTypeGuid;
        }

        public int id { get; }

        public string name { get; }

        public ControllerType type { get; }

        /// <summary>Identifies the hardware model (Guid.Empty for the keyboard and mouse).</summary>
        public Guid hardwareTypeGuid { get; }

        public bool isConnected { get; internal set; } = true;

        public bool enabled { get; set; } = true;
    }

    public sealed class Keyboard : Controller
    {
        internal Keyboard() : base(0, "Keyboard", ControllerType.Keyboard, Guid.Empty)
        {
        }
    }

    public sealed class Mouse : Controller
    {
        internal Mouse() : base(0, "Mouse", ControllerType.Mouse, Guid.Empty)
        {
        }
    }

    public sealed class Joystick : Controller
    {
        private readonly float[] _motorLevels;
        private readonly float[] _motorEnds;

        internal Joystick(int id, string name, Guid hardwareTypeGuid, int vibrationMotorCount) : base(id, name, ControllerType.Joystick, hardwareTypeGuid)
        {
            _motorLevels = new float[vibrationMotorCount];
            _motorEnds = new float[vibrationMotorCount];
        }

        public bool supportsVibration => _motorLevels.Length > 0;

        public int vibrationMotorCount => _motorLevels.Length;

        /// <summary>Sets a motor's level (0 to 1) until stopped.</summary>
        public void SetVibration(int motorIndex, float motorLevel)
        {
            SetVibration(motorIndex, motorLevel, 0f);
        }

        /// <summary>Sets a motor's level (0 to 1) for a duration in seconds of unscaled time (0: until stopped).</summary>
        public void SetVibration(int motorIndex, float motorLevel, float duration)
        {
            if (motorIndex < 0 || motorIndex >= _motorLevels.Length)
            {
                return;
            }
            // The level is only recorded here. No device vibrates, unlike Rewired, which drives
            // the joystick's motors.
            _motorLevels[motorIndex] = Mathf.Clamp01(motorLevel);
            _motorEnds[motorIndex] = duration > 0f ? Time.unscaledTime + duration : float.PositiveInfinity;
        }

        public void StopVibration()
        {
            Array.Clear(_motorLevels, 0, _motorLevels.Length);
            Array.Clear(_motorEnds, 0, _motorEnds.Length);
        }
    }

    public sealed class ControllerStatusChangedEventArgs : EventArgs
    {
        internal ControllerStatusChangedEventArgs(Controller controller)
        {
            this.controller = controller;
        }

        public Controller controller { get; }

        public string name => controller.name;

        public ControllerType controllerType => controller.type;
    }
}
