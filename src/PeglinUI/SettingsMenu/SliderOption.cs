/*
 * Moves the linked slider with player 0's horizontal input while its object is selected. The first
 * frame of a push steps 0.05 per unit of axis, and after half a second of holding, another step
 * comes about every 0.1 s. The slider's range is set from minValue and maxValue on enable.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using Rewired;

namespace PeglinUI.SettingsMenu
{
    public class SliderOption : MonoBehaviour
    {
        [Header("Prefab References")]
        public Slider slider;
        
        public float minValue;
        public float maxValue = 1f;

        private Player _player;

        /// <summary>
        /// The sliding timer measures the current push, with zero meaning no push is in progress.
        /// The skip timer paces the repeats once the push passes 0.5 s.
        /// </summary>
        protected float _slidingTimer;
        protected float _slidingSkipTimer;

        private void OnEnable()
        {
            slider.minValue = minValue;
            slider.maxValue = maxValue;
            
            _player = ReInput.players.GetPlayer(0);
        }

        private void Update()
        {
            if (EventSystem.current.currentSelectedGameObject != gameObject)
            {
                _slidingTimer = 0f;
                return;
            }

            // Here UIHorizontal is read first, and Horizontal only when UIHorizontal is exactly
            // zero.
            float horizontal = _player.GetAxis("UIHorizontal");
            if (horizontal == 0) {
                horizontal = _player.GetAxis("Horizontal");
            }
            if (horizontal != 0f)
            {
                if (_slidingTimer == 0f)
                {
                    // The step scales with the axis, so half a stick tilt moves 0.025.
                    slider.value += 0.05f * horizontal;
                    _slidingTimer += Time.unscaledDeltaTime;
                }
                else
                {
                    // Example at 0.02 s frames: the skip timer reaches 0.1 after 5 frames, the
                    // slider steps 0.05 and the skip timer resets. It is not reset on release, so
                    // a later hold can repeat as soon as 0.5 s is reached.
                    if (_slidingTimer >= 0.5f && _slidingSkipTimer >= 0.1f)
                    {
                        _slidingTimer += Time.unscaledDeltaTime;
                        slider.value += 0.05f * horizontal;
                        _slidingSkipTimer = 0f;
                    }
                    else if (_slidingTimer >= 0.5f && _slidingSkipTimer < 0.1f)
                    {
                        _slidingSkipTimer += Time.unscaledDeltaTime;
                    }
                    else
                    {
                        _slidingTimer += Time.unscaledDeltaTime;
                    }
                }

            }
            else
            {
                _slidingTimer = 0f;
            }
        }
    }
}
