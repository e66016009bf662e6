/*
 * Holds display, input, audio and accessibility options as a persistent singleton, loading them
 * from PlayerPrefs in Awake and writing them back through SaveSettings. Menu code edits the
 * properties. ApplySettings then pushes screen mode, vsync, resolution, fire behaviour and
 * language to the engine, saves, and snapshots the values into the _last fields. RevertSettings
 * restores that snapshot and reapplies it. Volumes are loaded in Start rather than Awake and are
 * forwarded to BGMController on every assignment.
 */
using PeglinUI.ControllerSupport;
using System;
using I2.Loc;
using UnityEngine;

using FullScreenMode = UnityEngine.FullScreenMode;

public class SettingsManager : MonoBehaviour
{
    /// <summary>
    /// Set by the first Awake; any later copy destroys its own GameObject instead.
    /// </summary>
    static SettingsManager _instance;
    public static SettingsManager Instance { get { return _instance; } }

    public delegate void SettingsChangedEvent();
    /// <summary>
    /// Raised by SaveSettings and again at the end of RevertSettings; both calls null-check it, so
    /// it may have no subscribers.
    /// </summary>
    public static SettingsChangedEvent OnSettingsChangedEvent;

    #region Private Variables

    Resolution _resolution; // Resolution Settings
    FullScreenMode _screenMode; // Screen Mode Settings
    int _targetFramerate; // Target Framerate Settings
    bool _batterySaveMode;
    bool _vsync; // VSync Settings
    bool _clickToAim; // Fire Behavior (Click To Aim) Settings
    string _language; // Language Settings
    float _sfxVol; // SFX Volume Settings
    float _bgmVol; // BGM Volume Settings
    float _screenshakeIntensity;
    float _rumbleIntensity;
    IntensityLevel _vignetteLevel;
    public IntensityLevel _screenshakeLevel;
    ButtonPromptsStyle _animateButtonPrompts;

    public enum PCControllerInputTypes
    {
        Auto,
        Xbox,
        Playstation,
        Switch
    }
    PCControllerInputTypes _controllerInput;

    /// <summary>
    /// The _last fields are the revert point written by InitializePreviousSettings and read by
    /// RevertSettings; ClearLastUsedValues refreshes only resolution, screen mode and click-to-aim.
    /// </summary>
    Resolution _lastResolutionUsed; // Last Resolution Used
    FullScreenMode _lastScreenModeUsed = FullScreenMode.FullScreenWindow; // Last Screen Mode Used
    int _lastTargetFramerateUsed; // Last Framerate Used
    bool _lastVsyncUsed; // Last VSync Used
    bool _lastClickToAimUsed; // Last Click to Aim Used
    string _lastLanguageUsed; // Last Language Used
    float _lastSFXVol; // Last SFX Volume Used
    float _lastBGMVol; // Last BGM Volume Used
    float _lastScreenshakeIntensity;
    float _lastRumbleIntensity;
    bool _lastSpeedupToggle;
    float _lastSpeedupLevel;
    bool _lastBatterySaveMode;
    ButtonPromptsStyle _lastAnimateButtonPrompts;
    IntensityLevel _lastVignetteIntensity;
    PCControllerInputTypes _lastControllerInput;
    bool _lastUseHardwareCursor;

    #endregion PrivateVariable

    #region Public Settings Variables

    // Resolution Settings
    public Resolution Resolution {
        get { return _resolution; }
        set { _resolution = value; }
    }

    // Screen Mode Settings
    public FullScreenMode ScreenMode {
        get { return _screenMode; }
        set { _screenMode = value; }
    }

    // Target Framerate Settings
    public int TargetFramerate {
        get { return _targetFramerate; }
        set {  _targetFramerate = value; }
    }

    public bool BatterySaveMode
    {
        get { return _batterySaveMode; }
        set { _batterySaveMode = value; }
    }

    // VSync Setting
    public bool Vsync {
        get { return _vsync; }
        set { _vsync = value; }
    }

    // Fire Behavior (Click To Aim) Settings
    public bool ClickToAim {
        get { return _clickToAim; }
        set { _clickToAim = value; }
    }

    // Language Settings
    public string Language {
        get { return _language; }
        set { _language = value; }
    }

    // SFX Volume Settings
    public float SfxVol {
        get { return _sfxVol; }
        set 
        { 
            _sfxVol = value;
            // Forwarded at once to BGMController.instance, so setting this needs that instance to
            // exist; Start, not Awake, does the first assignment.
            BGMController.instance.sfxVol = _sfxVol;
        }
    }

    // BGM Volume Settings
    public float BgmVol {
        get { return _bgmVol; }
        set 
        { 
            _bgmVol = value;
            // Same live forwarding as SfxVol.
            BGMController.instance.bgmVol = _bgmVol;
        }
    }

    public float ScreenshakeInstensity
    {
        get { return _screenshakeIntensity; }
        set { _screenshakeIntensity = value; }
    }

    public float RumbleInstensity
    {
        get { return _rumbleIntensity; }
        set { _rumbleIntensity = value; }
    }

    public IntensityLevel VignetteIntensity
    {
        get { return _vignetteLevel; }
        set { _vignetteLevel = value; }
    }

    public IntensityLevel ScreenshakeLevel
    {
        get { return _screenshakeLevel; }
        set { _screenshakeLevel = value; }
    }

    public ButtonPromptsStyle AnimateButtonPrompts
    {
        get { return _animateButtonPrompts; }
        set { _animateButtonPrompts = value; }
    }



    /// <summary>
    /// Auto-properties with no backing field; they are loaded in Awake and saved like the other
    /// settings.
    /// </summary>
    public float SpeedupLevel { get; set; }
    public bool SpeedupToggle { get; set; }
    public bool UseHardwareCursor { get; set; }

    public PCControllerInputTypes ControllerInput { 
        get { return _controllerInput; }
        set { _controllerInput = value; }
    }

    #endregion Public Settings Variables

    #region String Constants

    /// <summary>
    /// PlayerPrefs key names; these first three are public and so reachable from other classes.
    /// </summary>
    public const string KEY_CLICK_TO_AIM = "ClickToAim";
    public const string KEY_SFX_VOL = "SFXVol";
    public const string KEY_BGM_VOL = "BGMVol";
    const string KEY_RES_X = "ResolutionX";
    const string KEY_RES_Y = "ResolutionY";
    const string KEY_SCREEN_MODE = "ScreenMode";
    const string KEY_VSYNC = "VSync";
    const string KEY_SCREENSHAKE_INTENSITY = "ScreenshakeIntensity";
    const string KEY_RUMBLE_INTENSITY = "RumbleIntensity";
    const string KEY_VIGNETTE_INTENSITY = "VignetteIntensity";
    const string KEY_SPEEDUP_LEVEL = "SpeedupLevel";
    const string KEY_SPEEDUP_TOGGLE = "SpeedupToggle";
    const string KEY_CONTROLLER_TYPE = "ControllerType";
    const string KEY_ANIMATE_BUTTON_PROMPTS = "AnimateButtonPrompts";
    const string KEY_USE_HARDWARE_CURSOR = "UseHardwareCursor";
    const string KEY_BATTERY_SAVE_MODE = "BatterySaveMode";

    #endregion String Constants

    private void Awake()
    {
        // A duplicate instance destroys its whole GameObject and returns before reading or
        // changing any settings.
        if (Instance != null && Instance != this) {
            Destroy(this.gameObject);
            return;
        }

        _instance = this;
        DontDestroyOnLoad(this.gameObject);

        // Width and height default to 0, which the check below treats as a first launch.
        int resolutionWidth = PlayerPrefs.GetInt(KEY_RES_X, 0);
        int resolutionHeight = PlayerPrefs.GetInt(KEY_RES_Y, 0);
        int savedScreenMode = PlayerPrefs.GetInt(KEY_SCREEN_MODE, (int)FullScreenMode.ExclusiveFullScreen);
        int vsync = PlayerPrefs.GetInt(KEY_VSYNC, 1);
        float screenshakeIntensity = PlayerPrefs.GetFloat(KEY_SCREENSHAKE_INTENSITY, 0.8f);
        float rumbleIntensity = PlayerPrefs.GetFloat(KEY_RUMBLE_INTENSITY, 1.0f);
        // Clamped to 0..2, the OFF..HIGH range of IntensityLevel, so a stray stored int cannot
        // cast to an undefined level.
        int vignetteIntensity = Mathf.Clamp(PlayerPrefs.GetInt(KEY_VIGNETTE_INTENSITY, (int)IntensityLevel.HIGH), 0, 2);
        // Never below 1.5: a stored 1.0 loads as 1.5, while 2.0 stays 2.0.
        float speedupLevel = Mathf.Max(PlayerPrefs.GetFloat(KEY_SPEEDUP_LEVEL, 1.5f), 1.5f);
        // Stored as an int but read into a float; SpeedupToggle is later true only when this is
        // within 0.01 of 1, so a stored 1 means on and 0 or 2 mean off.
        float speedupMode = PlayerPrefs.GetInt(KEY_SPEEDUP_TOGGLE, 1);
        int controllerType = PlayerPrefs.GetInt(KEY_CONTROLLER_TYPE, (int)PCControllerInputTypes.Auto); 
        int animateButtonPrompts = PlayerPrefs.GetInt(KEY_ANIMATE_BUTTON_PROMPTS, (int) ButtonPromptsStyle.Animated);
        int useHardwareCursor = PlayerPrefs.GetInt(KEY_USE_HARDWARE_CURSOR, 0);

        // Only when both are zero; a saved pair such as 1920 by 0 takes the else branch.
        if (resolutionWidth == 0 && resolutionHeight == 0) // First time booting
        {
            // Takes the last entry of Screen.resolutions and starts in FullScreenWindow, ignoring
            // the ExclusiveFullScreen default read above.
            Resolution resolution = UnityEngine.Screen.resolutions[UnityEngine.Screen.resolutions.Length-1];
            _resolution = resolution;
            _screenMode = FullScreenMode.FullScreenWindow;
        }
        else
        {
            _resolution.width = resolutionWidth;
            _resolution.height = resolutionHeight;
            _screenMode = (FullScreenMode)savedScreenMode;
            // Borderless fullscreen uses the highest rounded refresh rate listed for the saved
            // size, while other modes reuse the display's current rate. If no listed mode has that
            // size, the helper returns -1.
            int refreshToUse = _screenMode == FullScreenMode.FullScreenWindow
                ? GetMaxRefreshRateForResolution(_resolution, true)
                : UnityEngine.Screen.currentResolution.refreshRate;
            // Mac builds don't report the refresh rate properly so I'm getting the highest reporte refresh rate here
            _resolution.refreshRate = refreshToUse;
        }

        // Calls Screen.SetResolution only when the loaded settings differ from what the screen
        // shows.
        SetResolutionIfNeeded();

        ClickToAim = PlayerPrefs.GetInt(KEY_CLICK_TO_AIM, 0) == 1;
        BatterySaveMode = false;
        // Framerate is not loaded from PlayerPrefs; the engine value is reset to -1 and copied
        // into TargetFramerate.
        Application.targetFrameRate = -1;
        TargetFramerate = Application.targetFrameRate;
        Vsync = vsync == 1;
        // The stored int goes to QualitySettings unchanged, while the Vsync flag is true only for
        // exactly 1.
        QualitySettings.vSyncCount = vsync;
        ScreenshakeInstensity = screenshakeIntensity;
        RumbleInstensity = rumbleIntensity;
        VignetteIntensity = (IntensityLevel)vignetteIntensity;
        // Language comes from the localization system, not from PlayerPrefs.
        Language = LocalizationManager.CurrentLanguage;
        SpeedupLevel = speedupLevel;
        SpeedupToggle = Math.Abs(speedupMode - 1.0f) < 0.01;
        ControllerInput = (PCControllerInputTypes)controllerType;
        AnimateButtonPrompts = (ButtonPromptsStyle) animateButtonPrompts;
        UseHardwareCursor = useHardwareCursor > 0;
    }

    private void Start()
    {
        float bgmVol = PlayerPrefs.GetFloat(KEY_BGM_VOL, 1.0f);
        float sfxVol = PlayerPrefs.GetFloat(KEY_SFX_VOL, 1.0f);
        // Assigned through the properties, so BGMController receives the loaded volumes here.
        BgmVol = bgmVol;
        SfxVol = sfxVol;

        // Snapshot first, then save, so the loaded or defaulted values, including first-boot
        // defaults, are written back on every launch.
        InitializePreviousSettings();
        SaveSettings();
    }

    /// <summary>
    /// Scans Screen.resolutions for entries with the same width and height and keeps the highest
    /// refresh rate, rounded up to even when reported is true. It returns -1 when nothing matches.
    /// Example: 59 and 144 Hz entries give 144; a lone 59 Hz entry gives 60 when reported is true
    /// and 59 otherwise.
    /// </summary>
    public static int GetMaxRefreshRateForResolution(Resolution res, bool reported)
    {
        int maxRefreshRate = -1;
        foreach (var r in Screen.resolutions)
        {
            if (r.width == res.width && r.height == res.height)
            {
                if (reported)
                {
                    int refreshRate = GetReportedRefreshRate(r);
                    if (refreshRate >= maxRefreshRate)
                    {
                        maxRefreshRate = refreshRate;
                    }
                }    
                else if (r.refreshRate >= maxRefreshRate)
                {
                    maxRefreshRate = r.refreshRate;
                }
            }
        }

        return maxRefreshRate;
    }

    public static int GetReportedRefreshRate(Resolution r)
    {
        var refreshRate = r.refreshRate;
        // Odd rates go up by one: 59 becomes 60 and 143 becomes 144, while 60 stays 60.
        if (refreshRate % 2 != 0) refreshRate += 1;

        return refreshRate;
    }

    /// <summary>
    /// Windowed mode compares against the window's own width and height; other modes compare
    /// against the display's current mode. The comparison includes refresh rate, so a rate
    /// difference alone also triggers SetResolution, which passes only width, height and mode.
    /// </summary>
    private void SetResolutionIfNeeded()
    {
        var currentResolution = new Resolution();

        if (_screenMode == FullScreenMode.Windowed)
        {
            currentResolution.width = Screen.width;
            currentResolution.height = Screen.height;
            currentResolution.refreshRate = Screen.currentResolution.refreshRate;
        }
        else
        {
            currentResolution = Screen.currentResolution;
        }
        
        if (DisplayManager.AreResolutionsDifferent(currentResolution, _resolution))
        {
            Screen.SetResolution(_resolution.width, _resolution.height, _screenMode);
        }
    }



    /// <summary>
    /// Applies the edited values to the engine, input and localization, saves them, then
    /// re-snapshots so the applied state becomes the new revert point.
    /// </summary>
    public void ApplySettings()
    {
        _screenMode = ScreenMode;
        Screen.fullScreenMode = ScreenMode;
        QualitySettings.vSyncCount = Vsync ? 1 : 0;
        SetResolutionIfNeeded();
        ControllerInputManager.RequireConfirmationToFireSetting = ClickToAim;
        LocalizationManager.SetLanguageAndCode(Language, LocalizationManager.GetLanguageCode(Language));

        SaveSettings();
        InitializePreviousSettings();
    }

    /// <summary>
    /// Writes the stored settings to PlayerPrefs and raises OnSettingsChangedEvent before
    /// PlayerPrefs.Save flushes them. Framerate and language have no keys here.
    /// </summary>
    public void SaveSettings()
    {
        PlayerPrefs.SetInt(KEY_RES_X, Resolution.width);
        PlayerPrefs.SetInt(KEY_RES_Y, Resolution.height);
        PlayerPrefs.SetInt(KEY_SCREEN_MODE, (int)_screenMode);
        PlayerPrefs.SetInt(KEY_VSYNC, Vsync ? 1 : 0);
        PlayerPrefs.SetInt(KEY_CLICK_TO_AIM, _clickToAim ? 1 : 0);
        PlayerPrefs.SetFloat(KEY_SFX_VOL, _sfxVol);
        PlayerPrefs.SetFloat(KEY_BGM_VOL, _bgmVol);
        PlayerPrefs.SetFloat(KEY_SCREENSHAKE_INTENSITY, ScreenshakeInstensity);
        PlayerPrefs.SetFloat(KEY_RUMBLE_INTENSITY, RumbleInstensity);
        PlayerPrefs.SetInt(KEY_VIGNETTE_INTENSITY, (int)VignetteIntensity);
        PlayerPrefs.SetFloat(KEY_SPEEDUP_LEVEL, SpeedupLevel);
        PlayerPrefs.SetInt(KEY_SPEEDUP_TOGGLE, SpeedupToggle ? 1 : 0);
        PlayerPrefs.SetInt(KEY_BATTERY_SAVE_MODE, BatterySaveMode ? 1 : 0);
        PlayerPrefs.SetInt(KEY_CONTROLLER_TYPE, (int)_controllerInput);
        PlayerPrefs.SetInt(KEY_ANIMATE_BUTTON_PROMPTS, (int)_animateButtonPrompts);
        PlayerPrefs.SetInt(KEY_USE_HARDWARE_CURSOR, UseHardwareCursor ? 1 : 0);
        OnSettingsChangedEvent?.Invoke();
        PlayerPrefs.Save();
    }

    /// <summary>
    /// Saves only the two volumes and raises no event.
    /// </summary>
    public void SaveSoundSettings()
    {
        PlayerPrefs.SetFloat(KEY_SFX_VOL, _sfxVol);
        PlayerPrefs.SetFloat(KEY_BGM_VOL, _bgmVol);
        PlayerPrefs.Save();
    }

    /// <summary>
    /// Copies current values into the _last fields; screen mode is read from Screen.fullScreenMode,
    /// not from _screenMode.
    /// </summary>
    public void InitializePreviousSettings()
    {
        _lastResolutionUsed = Resolution;
        _lastScreenModeUsed = Screen.fullScreenMode;
        _lastClickToAimUsed = ClickToAim;
        _lastLanguageUsed = Language;
        _lastBGMVol = BgmVol;
        _lastSFXVol = SfxVol;
        _lastTargetFramerateUsed = TargetFramerate;
        _lastVsyncUsed = Vsync;
        _lastScreenshakeIntensity = ScreenshakeInstensity;
        _lastRumbleIntensity = RumbleInstensity;
        _lastVignetteIntensity = VignetteIntensity;
        _lastSpeedupLevel = SpeedupLevel;
        _lastSpeedupToggle = SpeedupToggle;
        _lastBatterySaveMode = BatterySaveMode;
        _lastControllerInput = ControllerInput;
        _lastAnimateButtonPrompts = AnimateButtonPrompts;
        _lastUseHardwareCursor = UseHardwareCursor;
    }

    public void RevertSettings()
    {
        // A zero width or height means no usable snapshot, so the current resolution is kept.
        if (_lastResolutionUsed.width != 0 && _lastResolutionUsed.height != 0)
        {
            Resolution = _lastResolutionUsed;
        }
        if (_screenMode != _lastScreenModeUsed)
        {
            ScreenMode = _lastScreenModeUsed;
        }
        TargetFramerate = _lastTargetFramerateUsed;
        Vsync = _lastVsyncUsed;
        ClickToAim = _lastClickToAimUsed;
        Language = _lastLanguageUsed;
        // Language is applied here, and ApplySettings below applies it again along with the rest.
        LocalizationManager.SetLanguageAndCode(Language, LocalizationManager.GetLanguageCode(Language));

        BgmVol = _lastBGMVol;
        SfxVol = _lastSFXVol;
        VignetteIntensity = _lastVignetteIntensity;
        ScreenshakeInstensity = _lastScreenshakeIntensity;
        RumbleInstensity = _lastRumbleIntensity;
        SpeedupToggle = _lastSpeedupToggle;
        SpeedupLevel = _lastSpeedupLevel;
        BatterySaveMode = _lastBatterySaveMode;
        ControllerInput = _lastControllerInput;
        AnimateButtonPrompts = _lastAnimateButtonPrompts;
        UseHardwareCursor = _lastUseHardwareCursor;

        // ApplySettings saves and re-snapshots, which raises OnSettingsChangedEvent once; the line
        // below raises it a second time.
        ApplySettings();
        ClearLastUsedValues();

        OnSettingsChangedEvent?.Invoke();
    }

    /// <summary>
    /// Resets only the resolution, screen mode and click-to-aim snapshots to current values.
    /// Windowed and MaximizedWindow are not recorded, so a later revert returns to the last
    /// fullscreen-style mode.
    /// </summary>
    public void ClearLastUsedValues()
    {
        _lastResolutionUsed = _resolution;
        if (_screenMode != FullScreenMode.Windowed && _screenMode != FullScreenMode.MaximizedWindow)
        {
            _lastScreenModeUsed = _screenMode;
        }
        _lastClickToAimUsed = _clickToAim;
    }

    /// <summary>
    /// Maps a vignette level to a strength: HIGH 1, LOW 0.75, OFF 0; any undefined enum value falls
    /// back to 0.75.
    /// </summary>
    public static float VignetteLevelToIntensity(IntensityLevel vignetteLevel)
    {
        switch (vignetteLevel)
        {
            case IntensityLevel.HIGH:
                return 1.0f;
            case IntensityLevel.LOW:
                return 0.75f;
            case IntensityLevel.OFF:
                return 0.0f;
            default:
                return 0.75f;
        }
    }

    /// <summary>
    /// Screenshake counterpart: OFF 0, LOW 0.25, HIGH 1, and 0.25 for undefined values.
    /// </summary>
    private float ScreenshakeIntensityToValue(IntensityLevel level)
    {
        switch (level)
        {
            case IntensityLevel.OFF:
                return 0.0f;
            case IntensityLevel.LOW:
                return 0.25f;
            case IntensityLevel.HIGH:
                return 1.0f;
            default:
                return 0.25f;
        }
    }

    /// <summary>
    /// OFF=0, LOW=1, HIGH=2; Awake's clamp to 0..2 and the stored ints depend on this order.
    /// </summary>
    public enum IntensityLevel
    {
        OFF,
        LOW,
        HIGH
    }

    public enum ButtonPromptsStyle
    {
        Off,
        Static,
        Animated
    }
}
