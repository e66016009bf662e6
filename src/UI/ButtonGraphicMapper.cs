/*
 * Shows the on-screen button prompt sprite that matches the current input device, and can flip
 * between a normal and a pressed sprite on a fixed interval of unscaled time. UpdateInputType
 * picks the sprite pair from the assigned icon mapping. It tries the runtime platform first, then
 * the PC controller setting, then the hardware type of the first joystick. It runs on enable, on
 * Start, when the mapping is replaced, and whenever the input manager raises its change event.
 * Update applies the prompt-style setting each frame, either hiding the image or animating and
 * resetting the sprite pair that UpdateInputType left in place.
 */
using PeglinUI;
using PeglinUI.ControllerSupport;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace UI
{
    public class ButtonGraphicMapper : MonoBehaviour
    {
        /// <summary>
        /// When set, Update keeps the image hidden for as long as the mouse is the primary input.
        /// </summary>
        [SerializeField]
        private bool _hideIfUsingMouse;
        [Tooltip("If we want to have text in place of this button")]
        [SerializeField]
        private TMP_Text _mouseText;
        [Tooltip("Is there a Mouse graphic we want to hide if this is controller?")]
        [SerializeField]
        private Image _mouseIcon;
        [Tooltip("Effectively what type of button this is. Accept, Back, etc.")]
        [SerializeField]
        public ControllerIconMapping _controllerIconMapping;
        [Tooltip("How long to toggle the up & down state for anim. -1 for no anim.")]
        [SerializeField]
        private float _animationFrameTime = 0.65f;

        /// <summary>
        /// Image on this same GameObject, fetched in OnEnable, so UpdateInputType and Update both
        /// need one to be present.
        /// </summary>
        private Image _image;
        /// <summary>
        /// Sprite pair chosen by UpdateInputType; a null secondary sprite turns off the flip
        /// animation in Update.
        /// </summary>
        private Sprite _primarySprite;
        private Sprite _secondarySprite;
        /// <summary>
        /// Tracks which sprite of the pair is showing, while _toggleTimer counts down the unscaled
        /// seconds left until the next flip.
        /// </summary>
        private bool _isPrimary = true;
        private float _toggleTimer;
 
        private void OnEnable()
        {
            // Subscribing here and unsubscribing in OnDisable keeps the handler attached only
            // while the prompt is enabled.
            ControllerInputManager.OnInputTypeChanged += UpdateInputType;
            _image = GetComponent<Image>();
            UpdateInputType();
        }

        private void OnDisable()
        {
            ControllerInputManager.OnInputTypeChanged -= UpdateInputType;
        }

        private void Start()
        {
            // Repeats the selection after OnEnable, so it picks up the input type and settings as
            // they stand at Start.
            UpdateInputType();
        }

        public void SetIconMapping(ControllerIconMapping mapping)
        {
            // Rebuilds the sprite pair at once for the new role instead of waiting for the next
            // input change.
            _controllerIconMapping = mapping;
            UpdateInputType();
        }

        private void Update()
        {
            // Visibility pass, where only the first matching branch runs: prompt style 0 hides the
            // image, the hide-on-mouse flag hides it for mouse input, and otherwise a hidden image
            // comes back when a settings instance exists and input is not touch.
            if (_image.enabled && SettingsManager.Instance != null && SettingsManager.Instance.AnimateButtonPrompts == 0)
            {
                _image.enabled = false;
            }
            else if (_hideIfUsingMouse && ControllerInputManager.primaryInputType == InputType.Mouse)
            {
                _image.enabled = false;
            }
            else if (!_image.enabled && SettingsManager.Instance != null && SettingsManager.Instance.AnimateButtonPrompts != 0 && ControllerInputManager.primaryInputType != InputType.Touch)
            {
                _image.enabled = true;
            }

            // Animated style, or no settings instance: each time the timer drops below zero the
            // sprite flips and the timer reloads. With the default 0.65 s, the sprite changes
            // every 0.65 s of unscaled time, so it keeps animating even at timeScale 0.
            if (SettingsManager.Instance == null || SettingsManager.Instance.AnimateButtonPrompts == SettingsManager.ButtonPromptsStyle.Animated)
            {

                if (_image.enabled && _animationFrameTime > 0f && _secondarySprite != null)
                {
                    _toggleTimer -= Time.unscaledDeltaTime;
                    if (_toggleTimer < 0f)
                    {
                        if (_isPrimary)
                        {
                            _image.sprite = _secondarySprite;
                        }
                        else
                        {
                            _image.sprite = _primarySprite;
                        }

                        _isPrimary = !_isPrimary;
                        _toggleTimer = _animationFrameTime;
                    }

                    // Returning here skips the static-style reset below while the animation is
                    // running.
                    return;
                }
            }

            // Static style, or no settings instance with the animation idle: puts the primary
            // sprite back if the pressed one was left showing.
            if (SettingsManager.Instance == null || SettingsManager.Instance.AnimateButtonPrompts == SettingsManager.ButtonPromptsStyle.Static)
            {
                if (!_isPrimary)
                {
                    _image.sprite = _primarySprite;
                    _isPrimary = true;
                }
            }
        }


        private void UpdateInputType()
        {
            // Each case fills the sprite pair and sets visibility; touch hides the image and keeps
            // whatever pair was set before.
            switch (ControllerInputManager.primaryInputType)
            {
                case InputType.Controller:
                    SetButtonsForController();
                    _image.enabled = true;
                    break;
                case InputType.Mouse:
                case InputType.Keyboard:
                    _primarySprite = _controllerIconMapping.keyboardIcon;
                    _secondarySprite = _controllerIconMapping.keyboardIconPressed;
                    _image.enabled = true;
                    break;
                case InputType.Touch:
                    _image.enabled = false;
                    break;
            }

            // Restarts the animation from the primary sprite with a full frame interval, so a
            // device change never leaves a pressed sprite showing.
            _image.sprite = _primarySprite;
            _isPrimary = true;
            _toggleTimer = _animationFrameTime;

            // When a text alternative is assigned, the image stays hidden for every input type,
            // and the text appears only for mouse input.
            if (_mouseText != null)
            {
                _image.enabled = false;
                _mouseText.gameObject.SetActive(ControllerInputManager.primaryInputType == InputType.Mouse);
            }

            if (_mouseIcon != null)
            {
                _mouseIcon.enabled = ControllerInputManager.primaryInputType == InputType.Mouse;
            }

            // The prompt-style setting has the last word: style 0 hides the image whatever the
            // switch above chose.
            if (_image.enabled && SettingsManager.Instance != null && SettingsManager.Instance.AnimateButtonPrompts == 0)
            {
                _image.enabled = false;
            }
        }

        private void SetButtonsForController()
        {
            // Console platforms get their own icon set. Any other platform uses the player's PC
            // controller setting, and falls back to hardware detection when that setting names
            // none of the three.
            switch (Application.platform)
            {
                case RuntimePlatform.XboxOne:
                    _primarySprite = _controllerIconMapping.xboxIcon;
                    _secondarySprite = _controllerIconMapping.xboxIconPressed;
                    break;
                case RuntimePlatform.PS4:
                    _primarySprite = _controllerIconMapping.psIcon;
                    _secondarySprite = _controllerIconMapping.psIconPressed;
                    break;
                case RuntimePlatform.Switch:
                    _primarySprite = _controllerIconMapping.switchIcon;
                    _secondarySprite = _controllerIconMapping.switchIconPressed;
                    break;
                default:
                    //On other platforms, display based on the settings
                    switch (SettingsManager.Instance.ControllerInput)
                    {
                        case SettingsManager.PCControllerInputTypes.Xbox:
                            _primarySprite = _controllerIconMapping.xboxIcon;
                            _secondarySprite = _controllerIconMapping.xboxIconPressed;
                            break;
                        case SettingsManager.PCControllerInputTypes.Playstation:
                            _primarySprite = _controllerIconMapping.psIcon;
                            _secondarySprite = _controllerIconMapping.psIconPressed;
                            break;
                        case SettingsManager.PCControllerInputTypes.Switch:
                            _primarySprite = _controllerIconMapping.switchIcon;
                            _secondarySprite = _controllerIconMapping.switchIconPressed;
                            break;
                        default:
                            SetButtonsFromJoystickDetection();
                            break;
                    }
                    break;
            }

            // Controller input never shows the mouse graphic.
            if (_mouseIcon != null)
            {
                _mouseIcon.enabled = false;
            }
        }

        private void SetButtonsFromJoystickDetection()
        {
            // Reads the hardware type GUID of joystick 0 as text; when no joystick is found, the
            // value matches no listed case.
            string controllerType = Rewired.ReInput.controllers.GetJoystick(0)?.hardwareTypeGuid.ToString() ?? "";
            switch (controllerType)
            {
                //PlayStation
                case "c3ad3cad-c7cf-4ca8-8c2e-e3df8d9960bb": //PS4 or PS5 Controller
                case "71dfe6c8-9e81-428f-a58e-c7e664b7fbed": //PS5 Accessory
                case "cd9718bf-a87a-44bc-8716-60a0def28a9f":
                case "5286706d-19b4-4a45-b635-207ce78d8394":
                case "d2aef070-7caa-42ff-b2dc-daac7e4a62b4":
                case "a75d195b-27a8-41ac-97db-2bd5a649a817":
                case "1b5a521b-6833-4c54-ab6c-bac653c93e9c":
                case "7c338d42-ec21-4402-84ed-7ab547343c19":
                case "274096a0-b4d5-413f-bb4c-7dd68cae6f0f":
                case "65ea105c-6390-4d11-a49b-13a402b1f2d9":
                    // Any of the GUIDs listed above selects the psIcon pair.
                    _primarySprite = _controllerIconMapping.psIcon;
                    _secondarySprite = _controllerIconMapping.psIconPressed;
                    break;
                //Switch
                case "1fbdd13b-0795-4173-8a95-a2a75de9d204":
                case "521b808c-0248-4526-bc10-f1d16ee76bf1":
                case "3eb01142-da0e-4a86-8ae8-a15c2b1f2a04":
                case "605dc720-1b38-473d-a459-67d5857aa6ea":
                case "7bf3154b-9db8-4d52-950f-cd0eed8a5819":
                    // Any of the GUIDs listed above selects the switchIcon pair.
                    _primarySprite = _controllerIconMapping.switchIcon;
                    _secondarySprite = _controllerIconMapping.switchIconPressed;
                    break;
                // Unlisted hardware, including the case with no joystick, falls back to the
                // xboxIcon pair.
                default:
                    _primarySprite = _controllerIconMapping.xboxIcon;
                    _secondarySprite = _controllerIconMapping.xboxIconPressed;
                    break;
            } ;
        }
    }
}
