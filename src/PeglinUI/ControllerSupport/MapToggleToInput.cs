/*
 * Lets a Rewired action for player 0 flip a Toggle from Update. The modes are the same as for
 * buttons: a negative or positive axis fires past 0.01 and then latches until the axis returns
 * near zero, while the other modes fire on press or on release of the action. Submit inverts isOn
 * and then invokes onValueChanged with the new value. While the object is active in the hierarchy,
 * UIControlsSelf.OnClosePressed makes it the current selection.
 */
using System;
using Rewired;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace PeglinUI.ControllerSupport
{
    public class MapToggleToInput : MonoBehaviour
    {
        [SerializeField] private string _rewiredAction = "UICancel";
        [SerializeField] private bool _isAxisNegative;
        [SerializeField] private bool _isAxisPositive;
        [SerializeField] private bool _isBlockingWindow;
        /// <summary>
        /// Used only when both axis flags are false; true fires on press and false fires on
        /// release.
        /// </summary>
        [SerializeField] private bool _buttonDown;
        private Player _player;
        /// <summary>
        /// After an axis flip, this blocks all further flips until the axis magnitude falls below
        /// 0.01, so holding a direction flips once.
        /// </summary>
        private bool _waitForZero;
        private Toggle _toggle;
        
        void Awake()
        {
            _toggle = GetComponent<Toggle>();
        }

        void Start()
        {
            _player = ReInput.players.GetPlayer(0);
        }

        void OnEnable()
        {
            // Subscribed on enable and removed on disable, so inactive toggles do not take
            // selection on close.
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
                // For example, an axis held at 0.8 flips the toggle once, and a new flip needs it
                // to pass back under 0.01 first.
                if (Math.Abs(_player.GetAxis(_rewiredAction)) < 0.01f)
                {
                    _waitForZero = false;
                }
                return;
            }
            // Non-blocking-window toggles ignore input on frames when a blocking window was open.
            if (!_isBlockingWindow && GameBlockingWindow.wasOpenThisFrame)
                return;

            if (!_toggle.enabled)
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
            // An off toggle becomes on, and the new value is then passed to the listeners.
            _toggle.isOn = !_toggle.isOn;
            _toggle.onValueChanged.Invoke(_toggle.isOn);
        }
    }
}
