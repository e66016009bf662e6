/*
 * Lets a Rewired action for player 0 press a Button, by invoking onClick from Update. The flags
 * choose the mode. A negative or positive axis fires once the axis passes 0.01 in that direction,
 * then waits for the axis to return near zero. Otherwise the button fires on press or on release
 * of the action. While the object is active in the hierarchy, UIControlsSelf.OnClosePressed also
 * makes it the event system's selection.
 */
using System;
using DG.Tweening;
using Rewired;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace PeglinUI.ControllerSupport
{
    public class MapButtonToInput : MonoBehaviour
    {
        [SerializeField] public string _rewiredAction = "UICancel";
        /// <summary>
        /// The two axis flags take precedence, and _buttonDown only decides between press and
        /// release when neither is set.
        /// </summary>
        [SerializeField] private bool _isAxisNegative;
        [SerializeField] private bool _isAxisPositive;
        [SerializeField] private bool _isBlockingWindow;
        [SerializeField] private bool _buttonDown;
        private Player _player;
        /// <summary>
        /// Latch set after an axis fire; while it is set nothing else is checked, so a held stick
        /// gives one click.
        /// </summary>
        private bool _waitForZero;
        private Button _button;
        
        void Awake()
        {
            _button = GetComponent<Button>();
        }
        
        void Start()
        {
            _player = ReInput.players.GetPlayer(0);
        }

        void OnEnable()
        {
            // Paired with the unsubscribe in OnDisable, so only enabled instances respond to the
            // close event.
            UIControlsSelf.OnClosePressed += SelectControl;
        }
        
        void OnDisable()
        {
            UIControlsSelf.OnClosePressed -= SelectControl;
        }

        void Update()
        {
            if (_waitForZero)
            {
                // For example, an axis at -0.6 fires once and stays latched until its magnitude
                // drops below 0.01.
                if (Math.Abs(_player.GetAxis(_rewiredAction)) < 0.01f)
                {
                    _waitForZero = false;
                }
                return;
            }
            // Unless marked as a blocking window itself, this skips input on a frame when
            // GameBlockingWindow.wasOpenThisFrame is set.
            if (!_isBlockingWindow && GameBlockingWindow.wasOpenThisFrame)
                return;

            // Only the Button component's enabled flag is checked here.
            if (!_button.enabled)
                return;
            
            if (_isAxisNegative && _player.GetAxis(_rewiredAction) < -0.01f)
            {
                Submit();
                _waitForZero = true;
            }
            else if (_isAxisPositive && _player.GetAxis(_rewiredAction) > 0.01f)
            {
                Submit();
                _waitForZero = true;
            }
            else if (_buttonDown && !_isAxisNegative && !_isAxisPositive && _player.GetButtonDown(_rewiredAction))
            {
                Submit();
            }
            else if (!_buttonDown && !_isAxisNegative && !_isAxisPositive && _player.GetButtonUp(_rewiredAction))
            {
                Submit();
            }
        }

        private void SelectControl()
        {
            if (gameObject.activeInHierarchy)
                EventSystem.current.SetSelectedGameObject(gameObject);
        }
        
        private void Submit()
        {
            _button.onClick.Invoke();
        }
    }
}
