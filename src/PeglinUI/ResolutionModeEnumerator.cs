/*
 * Lets the player step through resolutions with arrow buttons or a controller axis, and stores the
 * shown resolution in SettingsManager. The list depends on the screen mode. Full-screen modes use
 * the monitor's Screen.resolutions, and windowed mode uses those SupportedWindowedResolutions that
 * fit the largest monitor mode. SetUpResolutions fills _activeResolutions with one entry per width
 * and height and points _displayedResolutionIndex at the current screen size. If that size is not
 * in the list, it appends a custom entry. The list is rebuilt on enable, on display change and
 * whenever SetAvailableResolutionOptions is called by the screen-mode controls.
 */
using System;
using System.Collections.Generic;
using PeglinUI.ControllerSupport;
using UnityEngine;
using TMPro;
using Rewired;
using Rewired.Integration.UnityUI;
using I2.Loc;

namespace PeglinUI
{
    public class ResolutionModeEnumerator : MonoBehaviour
    {
        public TextMeshProUGUI ResolutionText;
        public GameObject RightArrowButton;
        public GameObject LeftArrowButton;

        /// <summary>
        /// Candidate windowed sizes ordered from smallest to largest; SetupWindowedResolutions
        /// drops any that exceed the monitor.
        /// </summary>
        public static readonly Resolution[] SupportedWindowedResolutions = new Resolution[]
        {
            GetResolution(1024, 576),
            GetResolution(1152, 648),
            GetResolution(1280, 720),
            GetResolution(1366, 768),
            GetResolution(1600, 900),
            GetResolution(1920, 1080),
            GetResolution(2560, 1440),
            GetResolution(3840, 2160)
        };

        private TMP_Dropdown _dropdown;
        /// <summary>
        /// Index into _activeResolutions of the entry shown in ResolutionText; the scroll methods
        /// clamp it to between 0 and Count - 1.
        /// </summary>
        private int _displayedResolutionIndex = 0;
        private List<Resolution> _activeResolutions = new List<Resolution>();
        private List<Resolution> _windowedResolutions = new List<Resolution>();
        private RewiredEventSystem _eventSystem;
        private Player _player;
        /// <summary>
        /// Latches after one step so that a held stick moves one entry per push; it is cleared when
        /// the axis returns to zero.
        /// </summary>
        private bool _horizontalAxisDetected = false;
        /// <summary>
        /// True when the current screen size matched no listed entry and was appended at the end;
        /// SetResolutionText shows that entry with the custom label.
        /// </summary>
        private bool _isUsingCustomResolution = false;

        private void OnEnable()
        {
            if(_dropdown == null) {
                _dropdown = GetComponent<TMP_Dropdown>();
            }
            if(_eventSystem == null) {
                _eventSystem = GameObject.FindWithTag("InputSystem").GetComponent<RewiredEventSystem>();
            }
            if(_player == null) {
                _player = ReInput.players.GetPlayer(0);
            }

            SetupWindowedResolutions();
            SetUpResolutions();
            DisplayManager.OnDisplayChanged += SetUpResolutions;
        }

        private void OnDisable()
        {
            DisplayManager.OnDisplayChanged -= SetUpResolutions;
        }

        private void Update()
        {
            // check for and emulate left and right presses
            if (_eventSystem.currentSelectedGameObject == gameObject && !ControllerInputManager.IsPointerBased)
            {

                // The gameplay axis is read first, and the UI axis only when the gameplay axis is
                // zero.
                float horizontal = _player.GetAxis("Horizontal");

                if (horizontal == 0)
                {
                    horizontal = _player.GetAxis("UIHorizontal");
                }

                if (horizontal < 0 && !_horizontalAxisDetected)
                {
                    // At either end of the list the latch is not set, so nothing happens until the
                    // axis points the other way.
                    if (_displayedResolutionIndex > 0)
                    {
                        _horizontalAxisDetected = true;
                        ScrollResolutionLeft();
                    }                    
                }
                else if (horizontal > 0 && !_horizontalAxisDetected)
                {
                    if (_displayedResolutionIndex < _activeResolutions.Count - 1)
                    {
                        _horizontalAxisDetected = true;
                        ScrollResolutionRight();
                    }
                }

                if (horizontal == 0)
                {
                    _horizontalAxisDetected = false;
                }
            }
        }

        public void ScrollResolutionRight()
        {
            // Clamped, so a right step at the last entry keeps the index there; the setting is
            // still written.
            _displayedResolutionIndex = Mathf.Clamp(_displayedResolutionIndex + 1, 0, _activeResolutions.Count - 1);
            ShowActiveResolution();
            UpdateResolution();
            UI.ButtonHandleHover.OnUIButtonHover?.Invoke(2);
        }

        public void ScrollResolutionLeft()
        {
            _displayedResolutionIndex = Mathf.Clamp(_displayedResolutionIndex - 1, 0, _activeResolutions.Count - 1);
            ShowActiveResolution();
            UpdateResolution();
            UI.ButtonHandleHover.OnUIButtonHover?.Invoke(2);
        }

        public void UpdateResolution()
        {
            SettingsManager.Instance.Resolution = GetSelectedResolution();
        }

        /// <summary>
        /// The refresh rate defaults to 60, and callers overwrite it where a real rate is known.
        /// </summary>
        public static Resolution GetResolution(int width, int height){
            return new Resolution()
            {
                width = width,
                height = height,
                refreshRate = 60
            };
        }

        /// <summary>
        /// Clears the list first, because SetUpResolutions only appends. FullScreenWindow and
        /// ExclusiveFullScreen list every monitor mode, and all other modes use the filtered
        /// windowed list.
        /// </summary>
        public void SetAvailableResolutionOptions(FullScreenMode screenMode)
        {
            _activeResolutions.Clear();
            if(screenMode == FullScreenMode.FullScreenWindow || screenMode == FullScreenMode.ExclusiveFullScreen){
                SetUpResolutions(Screen.resolutions);
            }
            else{
                SetUpResolutions(_windowedResolutions.ToArray());
            }
        }

        private void SetUpResolutions()
        {
            SetupWindowedResolutions();
            SetAvailableResolutionOptions(SettingsManager.Instance.ScreenMode);
        }

        private void SetupWindowedResolutions() {
            _windowedResolutions.Clear();
            // Uses the last entry of Screen.resolutions as the upper bound. A windowed size is
            // kept only if both its width and height fit, and every kept size takes the maximum
            // refresh rate of that monitor mode.
            Resolution maxMonitorRes = Screen.resolutions[Screen.resolutions.Length-1];
            int refreshRate = SettingsManager.GetMaxRefreshRateForResolution(maxMonitorRes, false);
            foreach(Resolution res in SupportedWindowedResolutions){
                if(res.width <= maxMonitorRes.width && res.height <= maxMonitorRes.height){
                    Resolution resolution = GetResolution(res.width, res.height);
                    resolution.refreshRate = refreshRate;
                    _windowedResolutions.Add(resolution);
                }
            }
        }

        private void SetUpResolutions(Resolution[] resolutions)
        {
            // Counts only the entries actually added, so it matches positions in
            // _activeResolutions even when duplicates are skipped.
            int index = -1;
            bool currentResolutionFound = false;
            for (int i = 0; i < resolutions.Length; i++)
            {
                Resolution resolution = resolutions[i];
                int maxRefreshRate = SettingsManager.GetMaxRefreshRateForResolution(resolution, false);
                // When entries of equal size are adjacent, this walks forward through the run
                // until it reaches the maximum refresh rate or the run ends. For example,
                // 1920x1080 at 60, 120 and 144 with a maximum of 144 keeps the 144 entry.
                while(resolution.refreshRate < maxRefreshRate && i + 1 < resolutions.Length && AreResolutionsEqual(resolutions[i + 1], resolution)){
                    i++;
                    resolution = resolutions[i];
                }
                
                // Sizes that are already listed are skipped, so each width and height appears once
                // and the first refresh rate kept for it wins.
                if (!ResolutionExists(resolution))
                {
                    index++;
                    _activeResolutions.Add(resolution);
                    // Matched by size only, against the window's current width and height.
                    if (Screen.width == resolution.width && Screen.height == resolution.height)
                    {
                        _displayedResolutionIndex = index;
                        _isUsingCustomResolution = false;
                        currentResolutionFound = true;
                    }
                }
            }

            // Example: a 1500x800 window in windowed mode matches no entry, so it is appended with
            // the monitor's current refresh rate and shown with the custom label.
            if(!currentResolutionFound){
                Resolution currentResolution = GetResolution(Screen.width, Screen.height);
                currentResolution.refreshRate = Screen.currentResolution.refreshRate;
                _activeResolutions.Add(currentResolution);
                _displayedResolutionIndex = _activeResolutions.Count - 1;
                _isUsingCustomResolution = true;
            }

            ShowActiveResolution();
        }

        private void ShowActiveResolution()
        {
            SetResolutionText();
            // Showing runs before hiding, so a list with one entry ends with both arrows hidden.
            CheckShowArrows();
            CheckHideArrows();
        }

        private Resolution GetSelectedResolution()
        {
            if (_activeResolutions.Count > _displayedResolutionIndex)
            {
                return _activeResolutions[_displayedResolutionIndex];
            }
            else if(IsWindowed() && _displayedResolutionIndex == _activeResolutions.Count)
            {
                return Screen.currentResolution;
            }

            Debug.LogWarning("Null selected option!");
            // Any other out-of-range index logs a warning and yields a default Resolution.
            return new Resolution();
        }

        private bool ResolutionExists(Resolution res)
        {
            foreach (var option in _activeResolutions)
            {
                if (AreResolutionsEqual(option, res))
                {
                    return true;
                }
            }
            return false;
        }

        private void SetResolutionText()
        {
            // The custom label applies only while the appended last entry is shown; any other
            // entry shows plain width x height text.
            if(_isUsingCustomResolution && _displayedResolutionIndex == _activeResolutions.Count - 1){
                ResolutionText.text = LocalizationManager.GetTranslation("Menu/custom_windowed_res_label");
            }else
            {
                ResolutionText.text = $"{_activeResolutions[_displayedResolutionIndex].width}x{_activeResolutions[_displayedResolutionIndex].height}";
            }
        }

        private void CheckShowArrows()
        {
            if(_displayedResolutionIndex < _activeResolutions.Count - 1){
                RightArrowButton.SetActive(true);
            }
            if(_displayedResolutionIndex > 0){
                LeftArrowButton.SetActive(true);
            }
        }

        private void CheckHideArrows()
        {
            if(_displayedResolutionIndex == _activeResolutions.Count - 1){
                RightArrowButton.SetActive(false);
            }
            if(_displayedResolutionIndex == 0){
                LeftArrowButton.SetActive(false);
            }
        }

        /// <summary>
        /// The refresh rate is ignored, so two modes of the same size count as equal.
        /// </summary>
        private static bool AreResolutionsEqual(Resolution r1, Resolution r2)
        {
            return r1.width == r2.width && r1.height == r2.height;
        }

        private bool IsWindowed(){
            return SettingsManager.Instance.ScreenMode == FullScreenMode.Windowed;
        }
    }
}
