/*
 * Tracks which kind of device the player is using and raises OnInputTypeChanged when that changes,
 * so UI scripts can show or hide prompts and selection. Awake picks a default from the platform
 * and loads the confirm-to-fire preference. After that, Update watches touches and the last active
 * controller of Rewired player 0 every frame. Other components read the static state without
 * holding a reference to this object.
 */
using ClassSystem;
using DevionGames.UIWidgets;
using I2.Loc;
using Loading;
using PeglinUI.Encirclepedia;
using PeglinUI.MainMenu;
using Rewired;
using Rewired.UI;
using Saving;
using UI;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Serialization;
using UnityEngine.UI;
using Controller = Rewired.Controller;

namespace PeglinUI.ControllerSupport
{
    public class ControllerInputManager : MonoBehaviour
    {
        public delegate void InputTypeChanged();
        /// <summary>
        /// Starts as an empty handler, so invoking it with no subscribers does not throw.
        /// </summary>
        public static InputTypeChanged OnInputTypeChanged = () => { };
        public static InputType primaryInputType = InputType.Controller;
        private const string CONFIRM_TO_FIRE_SETTING_STRING = "ConfirmToFireSetting";
        public static bool IsPointerBased => primaryInputType == InputType.Mouse || primaryInputType == InputType.Touch;
        static bool _requireConfirmationToFireSetting = false;
        float _buttonHoldTimer = 0.0f;
        /// <summary>
        /// Seconds a keyboard key must be held before keyboard becomes the primary input. Two
        /// separate key presses also make the switch.
        /// </summary>
        float _buttonHoldTimeForKeyboardChange = 0.5f;
        int _consecutiveKeyPresses;
        Player _player;
        public static bool RequireConfirmationToFireSetting
        {
            get => _requireConfirmationToFireSetting;
            set
            {
                _requireConfirmationToFireSetting = value;
                // Saved as 1 or 0 under the same key that Awake reads, so the choice carries over
                // to later sessions.
                PlayerPrefs.SetInt(CONFIRM_TO_FIRE_SETTING_STRING, value ? 1 : 0);
            }
        }

        /// <summary>
        /// Mouse input needs confirmation only when the setting is on. Touch, keyboard and
        /// controller always need it.
        /// </summary>
        public static bool RequireConfirmationToFire =>
            _requireConfirmationToFireSetting || primaryInputType == InputType.Touch ||
            primaryInputType == InputType.Keyboard || primaryInputType == InputType.Controller;

        void Awake()
        {
            _requireConfirmationToFireSetting = PlayerPrefs.GetInt(CONFIRM_TO_FIRE_SETTING_STRING, 0) == 1;
            _player = ReInput.players.GetPlayer(0);
            if (Application.isConsolePlatform)
            {
                 primaryInputType = InputType.Controller;
            }
            else if(Application.isMobilePlatform)
            {
                 primaryInputType = InputType.Touch;
            }
            else
            {
                 primaryInputType = InputType.Mouse;
            }
        }

        void Update()
        {
            // touch input type
            if (Input.touchCount > 0 && primaryInputType != InputType.Touch)
            {
                primaryInputType = InputType.Touch;
                OnInputTypeChanged();
            }
            else
            {
                Controller controller = _player.controllers.GetLastActiveController();
                if (controller != null)
                {
                    if (controller.type == ControllerType.Joystick &&
                        primaryInputType != InputType.Controller)
                    {
                        primaryInputType = InputType.Controller;
                        OnInputTypeChanged();
                    }
                    else if (controller.type == ControllerType.Keyboard &&
                             primaryInputType != InputType.Keyboard)
                    {
                        
                        // The keyboard takes over only after deliberate use. For example, at 60
                        // fps, holding a key for about 30 frames reaches 0.5 s, or key-down
                        // happens on two frames. The counters carry over between frames until
                        // another controller type becomes active.
                        if (Input.anyKeyDown)
                        {
                            _consecutiveKeyPresses++;
                        }
                        if (Input.anyKey)
                        {
                            _buttonHoldTimer+= Time.deltaTime;
                        }

                        if (_buttonHoldTimer >= _buttonHoldTimeForKeyboardChange || _consecutiveKeyPresses >= 2)
                        {
                            primaryInputType = InputType.Keyboard;
                            OnInputTypeChanged();
                        }
                    }
                    else if (controller.type == ControllerType.Mouse &&
                             primaryInputType != InputType.Mouse && primaryInputType != InputType.Touch)
                    {
                        primaryInputType = InputType.Mouse;
                        OnInputTypeChanged();
                    }

                    // Resets the keyboard counters whenever the keyboard is not the last active
                    // controller, so presses made at separate moments do not add up.
                    if (controller.type != ControllerType.Keyboard)
                    {
                        _consecutiveKeyPresses = 0;
                        _buttonHoldTimer = 0f;
                    }
                }
            }


        }
    }
}
