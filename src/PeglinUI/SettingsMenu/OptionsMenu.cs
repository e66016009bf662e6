/*
 * Runs the settings menu. On enable it loads each control from the settings manager, subscribes
 * handlers that write changes straight back to it, selects the first control and arms an sfx
 * preview timer. Accept copies the slider volumes and calls ApplySettings, and cancel calls
 * RevertSettings. Either way it then resumes the pause menu or deactivates this object, and
 * restores hovering. Carousel handlers convert indices to enums or screen modes. The sfx slider
 * callback flags a preview that Update replays on a timer.
 */
using PeglinUI.ControllerSupport;
using Rewired;
using UI;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace PeglinUI.SettingsMenu
{
    public class OptionsMenu : MonoBehaviour
    {
        [Header("Prefab References")]
        public GameObject firstSelectable;

        public PeglinUI.SettingsMenu.Options.CarouselOptionsBoolean ControlModeOption;
        public PeglinUI.SettingsMenu.Options.CarouselOptionsBoolean SpeedupControlsOption;
        public PeglinUI.SettingsMenu.Options.CarouselOptionsBoolean VsyncOption;
        public PeglinUI.SettingsMenu.Options.CarouselOptionsFloat SpeedupAmountOption;
        /// <summary>
        /// Display indices are 0 exclusive full screen, 1 full screen window and 2 windowed, as
        /// produced by ScreenModeToDisplayIndex.
        /// </summary>
        public PeglinUI.SettingsMenu.Options.CarouselOptionsInt ScreenModeOption;
        public PeglinUI.SettingsMenu.Options.CarouselOptionsInt VignetteIntensity;
        public PeglinUI.SettingsMenu.Options.CarouselOptionsInt ControlTypeOption;
        public GameObject ResolutionOptions;
        public Slider BgmSlider;
        public Slider SfxSlider;
        public PeglinUI.SettingsMenu.Options.CarouselOptionsBoolean BatterySavingMode;
        public PeglinUI.SettingsMenu.Options.CarouselOptionsInt AnimateButtonPrompts;
        public PeglinUI.SettingsMenu.Options.CarouselOptionsBoolean UseHardwareCursor;

        [Header("Scene Refs")]
        public HoverManager HoverManager;
        public AudioClip SfxTest;
        
        [Header("Parameters")]
        public bool unpauseOnExit = true;
        
        /// <summary>
        /// Found once and cached. Used only when unpauseOnExit is true.
        /// </summary>
        private PauseMenu _pauseMenu;
        private Player _player;
        /// <summary>
        /// Set by UpdateSfxVol and consumed by the next Update.
        /// </summary>
        private bool _hasUpdatedSfx;
        
        /// <summary>
        /// Countdown in unscaled seconds. Above the test clip length, the clip plays. Between zero
        /// and the length, a preview is still cooling down. Below zero, a new volume change can
        /// start a preview.
        /// </summary>
        private float _timeToWaitSfx;

        private void OnEnable()
        {
            if (_pauseMenu == null)
            {
                _pauseMenu = FindObjectOfType<PauseMenu>();
            }

            var settings = SettingsManager.Instance;
            // ShowOption only updates each carousel's display and does not call ApplyOption, so
            // loading values here writes nothing back.
            ControlModeOption.ShowOption(settings.ClickToAim);
            SpeedupControlsOption.ShowOption(settings.SpeedupToggle);
            VsyncOption.ShowOption(settings.Vsync);
            SpeedupAmountOption.ShowOption(settings.SpeedupLevel);
            // The stored FullScreenMode is converted to the carousel's display index, so
            // MaximizedWindow shows as the full screen window entry.
            ScreenModeOption.ShowOption(ScreenModeToDisplayIndex(settings.ScreenMode));
            VignetteIntensity.ShowOption((int)settings.VignetteIntensity);
            BatterySavingMode.ShowOption(settings.BatterySaveMode);
            BgmSlider.value = settings.BgmVol;
            SfxSlider.value = settings.SfxVol;
            ControlTypeOption.ShowOption((int)settings.ControllerInput);
            AnimateButtonPrompts.ShowOption((int)settings.AnimateButtonPrompts);
            UseHardwareCursor.ShowOption(settings.UseHardwareCursor);

            // Add option listeners
            VsyncOption.changeSettingAction += ApplyVsync;
            SpeedupControlsOption.changeSettingAction += ApplySpeedupControls;
            ControlModeOption.changeSettingAction += ApplyControlMode;
            SpeedupAmountOption.changeSettingAction += ApplySpeedupAmount;
            ScreenModeOption.changeSettingAction += ApplyScreenModeOptions;
            VignetteIntensity.changeSettingAction += ApplyVignetteIntensity;
            ControlTypeOption.changeSettingAction += ApplyControllerType;
            AnimateButtonPrompts.changeSettingAction += ApplyAnimateButtonPrompts;
            UseHardwareCursor.changeSettingAction += ApplyHardwareCursor;
            
            // The battery saving control is hidden each time the menu opens, and no handler is
            // subscribed for it.
            BatterySavingMode.gameObject.SetActive(false);
            
            if (_player == null)
            {
                _player = ReInput.players.GetPlayer(0);
            }

            if (HoverManager != null)
            {
                HoverManager.SetHover(false);
            }
            
            // Carousels and sliders read controller input only while selected, so something inside
            // the menu must be selected for navigation to start.
            EventSystem.current.SetSelectedGameObject(firstSelectable.gameObject);
            
            // Starting exactly at the clip length puts the timer in the cooldown band, so opening
            // the menu does not play the test sound.
            _timeToWaitSfx = SfxTest.length;
        }

        private void ApplyHardwareCursor(bool value)
        {
            SettingsManager.Instance.UseHardwareCursor = value;
        }

        private void ApplyAnimateButtonPrompts(int value)
        {
            SettingsManager.Instance.AnimateButtonPrompts = (SettingsManager.ButtonPromptsStyle)value;
        }

        /// <summary>
        /// Unsubscribing mirrors OnEnable. Without it, reopening the menu would add a second
        /// handler to each carousel and every change would be applied twice.
        /// </summary>
        private void OnDisable()
        {
            // Remove option listeners
            VsyncOption.changeSettingAction -= ApplyVsync;
            SpeedupControlsOption.changeSettingAction -= ApplySpeedupControls;
            ControlModeOption.changeSettingAction -= ApplyControlMode;
            SpeedupAmountOption.changeSettingAction -= ApplySpeedupAmount;
            ScreenModeOption.changeSettingAction -= ApplyScreenModeOptions;
            VignetteIntensity.changeSettingAction -= ApplyVignetteIntensity;
            ControlTypeOption.changeSettingAction -= ApplyControllerType;
            AnimateButtonPrompts.changeSettingAction -= ApplyAnimateButtonPrompts;
            UseHardwareCursor.changeSettingAction -= ApplyHardwareCursor;
        }

        private void Update()
        {
            // The pause button cancels the menu only when unpauseOnExit is false.
            if(_player != null && !unpauseOnExit)
            {
                if(_player.GetButtonDown("Pause"))
                {
                    CancelOptions();
                }
            }

            // The flag is consumed every frame, so a volume change made while the timer is still
            // counting down is dropped.
            var updateSfx = false;
            if (_hasUpdatedSfx)
            {
                _hasUpdatedSfx = false;
                updateSfx = true;
            }

            // Trace with a 0.5 s clip: a change with the timer below zero sets it to 0.51. The
            // next frame it is above 0.5, so the clip plays and the timer drops by the frame time,
            // say to 0.49. It then counts down for about 0.49 s before another change can replay
            // it.
            if (_timeToWaitSfx > SfxTest.length)
            {
                _timeToWaitSfx -= Time.unscaledDeltaTime;
                UIButtonClickEventDispatcher.OnUIButtonCustomSfx.Invoke(SfxTest);
            }
            else if (_timeToWaitSfx <= SfxTest.length && _timeToWaitSfx > 0)
            {
                _timeToWaitSfx -= Time.unscaledDeltaTime;
            }
            else if (_timeToWaitSfx < 0f && updateSfx)
            {
                _timeToWaitSfx = SfxTest.length + 0.01f;
            }
        }

        private void FixedUpdate()
        {
        }

        public void ApplyOptions()
        {
            var settingsManager = SettingsManager.Instance;
            // Only the volumes are copied here, because the carousel handlers already set each
            // other property as it changed.
            settingsManager.BgmVol = BgmSlider.value;
            settingsManager.SfxVol = SfxSlider.value;
            settingsManager.ApplySettings();
        }

        public void AcceptOptions()
        {
            ApplyOptions();

            if (unpauseOnExit)
            {
                _pauseMenu.Resume();
            }
            else
            {
                gameObject.SetActive(false);
            }

            if (HoverManager != null)
            {
                HoverManager.SetHover(true);
            }
        }

        public void CancelOptions()
        {
            // revert all Peglin settings
            SettingsManager.Instance.RevertSettings();

            if (unpauseOnExit)
            {
                _pauseMenu.Resume();
            }
            else
            {
                gameObject.SetActive(false);
            }

            if (HoverManager != null)
            {
                HoverManager.SetHover(true);
            }
        }

        #region Settings Functions

        public void ApplyControlMode(bool value)
        {
            SettingsManager.Instance.ClickToAim = value;
        }

        public void ApplySpeedupAmount(float value)
        {
            SettingsManager.Instance.SpeedupLevel = value;
        }

        public void ApplySpeedupControls(bool value)
        {
            SettingsManager.Instance.SpeedupToggle = value;
        }

        public void ApplyScreenModeOptions(int value)
        {
            // The index is cast straight to FullScreenMode, whose values are 0 exclusive, 1 full
            // screen window, 2 maximized window and 3 windowed. The windowed display index 2
            // therefore arrives as MaximizedWindow and is turned into Windowed here.
            var screenMode = (FullScreenMode)value;

            if (screenMode == FullScreenMode.MaximizedWindow)
            {
                screenMode = FullScreenMode.Windowed;
            }

            SettingsManager.Instance.ScreenMode = screenMode;
        }

        public void ApplyVignetteIntensity(int value)
        {
            // The index is cast to the enum, so carousel entries must be listed in the enum's
            // order. The same holds for the prompt style and controller type handlers.
            SettingsManager.Instance.VignetteIntensity = (SettingsManager.IntensityLevel)value;
        }

        public void ApplyVsync(bool value)
        {
            SettingsManager.Instance.Vsync = value;
        }

        public void ApplyControllerType(int value)
        {
            var newSetting = (SettingsManager.PCControllerInputTypes)value;
            SettingsManager.Instance.ControllerInput = newSetting;
            // Raised only after the new type is stored, so listeners read the updated setting.
            ControllerInputManager.OnInputTypeChanged.Invoke();
        }

        public void ApplyBatterySaveMode(bool value)
        {
            SettingsManager.Instance.BatterySaveMode = value;
        }

        public void UpdateBGMVol(float value)
        {
            // The volume callbacks skip the write when no settings manager instance exists.
            if (SettingsManager.Instance != null)
            {
                SettingsManager.Instance.BgmVol = value;
            }
        }

        public void UpdateSfxVol(float value)
        {
            if (SettingsManager.Instance != null)
            {
                SettingsManager.Instance.SfxVol = value;
                _hasUpdatedSfx = true;
            }
        }

        /// <summary>
        /// MaximizedWindow shares index 1 with full screen window, and any unlisted mode falls back
        /// to index 0.
        /// </summary>
        private int ScreenModeToDisplayIndex(FullScreenMode screenMode)
        {
            return screenMode switch
            {
                FullScreenMode.ExclusiveFullScreen => 0,
                FullScreenMode.FullScreenWindow or FullScreenMode.MaximizedWindow => 1,
                FullScreenMode.Windowed => 2,
                _ => 0
            };
        }

        #endregion
    }
}
