/*
 * Base class for 0 to 1 settings sliders shown as percentages. OnEnable fixes the range and the
 * max label. While the slider is the selected object, Update lets a held horizontal axis move it.
 * The rumble and screenshake subclasses load their stored value with UpdateValue and then add
 * their own change listener.
 */
using Rewired;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace PeglinUI
{
    public class SettingsSlider : MonoBehaviour
    {
        public TextMeshProUGUI MaxValueText;
        public TextMeshProUGUI CurrentValueText;

        protected Slider _slider;
        protected float _slidingTimer;
        protected float _slidingSkipTimer;
        protected Player _player;

        protected virtual void OnEnable()
        {
            if (_slider == null)
            {
                _slider = GetComponent<Slider>();
            }
            
            _slider.minValue = 0;
            _slider.maxValue = 1;
            _player = ReInput.players.GetPlayer(0);
            MaxValueText.text = "100%";
        }

        private void Update()
        {
            // Losing selection resets the hold timer, so the next push starts again with a single
            // step.
            if (EventSystem.current.currentSelectedGameObject != gameObject)
            {
                _slidingTimer = 0;
                return;
            }
            
            float horizontal = _player.GetAxis("UIHorizontal");

            if(horizontal == 0)
            {
             // Falls back to the gameplay axis when the UI axis is idle.
             horizontal = _player.GetAxis("Horizontal");   
            }
            
            if (horizontal != 0) {
                // The first frame of a push moves the slider once by 0.05 × axis, which is 5% at
                // full tilt. Later frames only add time until a second has passed. After that, a
                // 0.05 × axis step is applied each time the skip timer reaches 0.1 s. Releasing
                // the axis does not reset the skip timer.
                if (_slidingTimer == 0)
                {
                    _slider.value += 0.05f * horizontal;
                    _slidingTimer += Time.unscaledDeltaTime;
                }
                else if(_slidingTimer >= 1 && _slidingSkipTimer >= 0.1f)
                {
                    _slidingTimer += Time.unscaledDeltaTime;
                    _slider.value += 0.05f * horizontal;
                    _slidingSkipTimer = 0;
                }
                else if(_slidingTimer >= 1 && _slidingSkipTimer < 0.1f)
                {
                    _slidingSkipTimer += Time.unscaledDeltaTime;
                }
                else
                {
                    _slidingTimer += Time.unscaledDeltaTime;
                }
            }
            else{
                _slidingTimer = 0;
            }
        }

        public void UpdateValue(float value){
            _slider.value = value;
            // The label rounds to a whole percent, so 0.333 shows as 33%.
            CurrentValueText.text = $"{Mathf.RoundToInt(_slider.value * 100)}%";
        }
    }   
}
