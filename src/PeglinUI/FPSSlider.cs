/*
 * Drives a framerate-cap slider paired with a vsync toggle. OnEnable sets the slider's range from
 * 30 up to the reported refresh rate of the current resolution and loads the saved values.
 * UpdateTargetFramerate and ToggleVsync write changes back to SettingsManager. Holding a
 * horizontal UI axis nudges the slider in steps of 5 once it has been held for a second. While the
 * slider is enabled, display changes resize it through UpdateSlider.
 */
using PeglinUI;
using Rewired;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace PeglinUI
{
    /// <summary>
    /// Handles the functionality of the FPS slider in the settings menu:
    ///     - updates framerate cap
    ///     - updates max framerate cap
    ///     - handles vsync
    /// </summary>
    public class FPSSlider : MonoBehaviour
    {
        public TextMeshProUGUI MaxFPSText;
        public TextMeshProUGUI CurrentFPSText;

        public Toggle VsyncToggle;

        private Slider _slider;
        private float _slidingTimer;
        private float _slidingSkipTimer;
        private Player _player;

        private void OnEnable()
        {
            if (_slider == null)
            {
                _slider = GetComponent<Slider>();
            }
            
            _slider.minValue = 30;
            // The upper bound follows the monitor's reported refresh rate, so on a 144 Hz display
            // the slider runs from 30 to 144.
            _slider.maxValue = SettingsManager.GetReportedRefreshRate(Screen.currentResolution);
            _slider.value = SettingsManager.Instance.TargetFramerate;

            MaxFPSText.text = _slider.maxValue.ToString();
            CurrentFPSText.text = _slider.value.ToString();
            VsyncToggle.isOn = SettingsManager.Instance.Vsync;
            // The slider can only be edited while vsync is off, and ToggleVsync keeps this rule in
            // step.
            _slider.interactable = !VsyncToggle.isOn;
            
            _player = ReInput.players.GetPlayer(0);
            // Subscribed here and removed in OnDisable, so only an enabled slider reacts to
            // display changes.
            DisplayManager.OnDisplayChanged += UpdateSlider;
        }

        private void OnDisable()
        {
            DisplayManager.OnDisplayChanged -= UpdateSlider;
        }

        private void Update()
        {
            float horizontal = _player.GetAxis("UIHorizontal");

            // Nothing moves during the first second of a hold, because the hold timer only
            // accumulates. After that, a step of 5 × axis is applied each time the skip timer
            // reaches 0.1 s, so full right adds 5 about ten times a second. Releasing the axis
            // resets only the hold timer.
            if(horizontal != 0){
                if(_slidingTimer >= 1 && _slidingSkipTimer >= 0.1f)
                {
                    _slidingTimer += Time.unscaledDeltaTime;
                    _slider.value += 5 * horizontal;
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

        public void UpdateTargetFramerate()
        {
            // Clamps the truncated slider value to between 30 and the current reported refresh
            // rate before storing it. The label still shows the raw slider value.
            SettingsManager.Instance.TargetFramerate = Mathf.Clamp((int)_slider.value, 30, SettingsManager.GetReportedRefreshRate(Screen.currentResolution));
            CurrentFPSText.text = _slider.value.ToString();
        }

        public void ToggleVsync()
        {
            SettingsManager.Instance.Vsync = VsyncToggle.isOn;
            _slider.interactable = !VsyncToggle.isOn;
        }

        public void UpdateMaxFramerate(int framerate)
        {
            _slider.maxValue = framerate;
            MaxFPSText.text = framerate.ToString();
        }

        /// <summary>
        /// Runs on display change. It stores the clamped target first and then resizes the slider's
        /// maximum to the new refresh rate.
        /// </summary>
        private void UpdateSlider(){
            UpdateTargetFramerate();
            UpdateMaxFramerate(SettingsManager.GetReportedRefreshRate(Screen.currentResolution));
        }
    }   
}
