/*
 * Runs the pause panel and its settings. The Pause button (unless this is a sub-menu), focus loss
 * and the Pause and Resume callbacks all go through SetPaused, which writes the static Paused
 * flag, fires OnPauseToggled, refreshes the volume sliders, toggles the panel and moves controller
 * selection. LateUpdate mirrors Paused into WasPausedAtStartOfFrame. While paused, Update spaces
 * out a test sound after SFX volume changes, timed in unscaled time.
 */
using RuntimeDebugWidgets.Demo;
using Loading;
using UI;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Random = UnityEngine.Random;
using Rewired;
using Rewired.Integration.UnityUI;
using TMPro;
using UnityEngine.EventSystems;


public class PauseMenu : MonoBehaviour
{
    public string mainMenuScene = "MainMenu";

    public delegate void PauseToggle(bool pauseState);

    /// <summary>
    /// Starts as an empty handler so invoking it needs no subscribers.
    /// </summary>
    public static PauseToggle OnPauseToggled = (pauseState) => { };

    // Static variable so that other code can check for if the game is currently paused or not. 
    // While I'm sure this could be done far more elegantly with a static class or singleton, this is the simplest solution.
    public static bool Paused = false;

    /// <summary>
    /// Set in LateUpdate, so the next frame's Update still sees the state the previous frame ended
    /// with.
    /// </summary>
    public static bool WasPausedAtStartOfFrame = false;

    /// <summary>
    /// Blocks pausing but not unpausing, and is reset in every Awake.
    /// </summary>
    public static bool PauseBlock = false;

    /// <summary>
    /// When set, the Pause button and selection handling are skipped, so the owning menu calls
    /// Pause and Resume.
    /// </summary>
    [Tooltip(
        "Are we controlling this from another menu? It does not play nicely with submenu")]
    [SerializeField] private bool _isSubMenu;

    [SerializeField] private GameObject _pausePanel;
    [SerializeField] private Slider _bgmSlider;
    [SerializeField] private Slider _sfxSlider;
    [SerializeField] private Toggle _clickToAimToggle;
    [SerializeField] private AudioClip SfxTest;

    private bool pauseOnFocusLost;
    private Rewired.Player _player;
    private RewiredEventSystem _rewiredEventSystem;
    private GameObject _previouslySelected;

    /// <summary>
    /// Raised by UpdateSFXVol and consumed once by Update.
    /// </summary>
    private bool _hasUpdatedSfx;
    /// <summary>
    /// Countdown, in unscaled seconds, that spaces out test sounds.
    /// </summary>
    private float _timeToWaitSfx;


    void Awake()
    {
        PauseBlock = false;
        _player = ReInput.players.GetPlayer(0);

        _rewiredEventSystem = GameObject.FindGameObjectWithTag("InputSystem").GetComponent<RewiredEventSystem>();

        
            // Starts off on every Awake; only ToggleFocusPause turns it on.
            pauseOnFocusLost = false;

        _clickToAimToggle?.SetIsOnWithoutNotify(PeglinUI.ControllerSupport.ControllerInputManager.RequireConfirmationToFireSetting);
        
        // Starting at the clip length means the first paused frames count down silently.
        _timeToWaitSfx = SfxTest.length;
    }


    private void OnApplicationFocus(bool hasFocus)
    {
        if (!hasFocus && pauseOnFocusLost)
        {
            SetPaused(true);
        }
    }

    void Update()
    {
        if (!_isSubMenu)
        {
            if (_player.GetButtonDown("Pause"))
            {
                SetPaused(!Paused);
            }
        }

        if (Paused)
        {
            // Consumed even when the countdown below returns early, so changes made during a
            // countdown are dropped.
            bool playNow = false;
            if (_hasUpdatedSfx)
            {
                _hasUpdatedSfx = false;
                playNow = true;
            }

            // Example: a 0.5 s clip armed at 0.51 s plays on the next 60 fps frame, which leaves
            // about 0.49 s of silent countdown.
            if (_timeToWaitSfx > SfxTest.length)
            {
                _timeToWaitSfx -= Time.unscaledDeltaTime;
                UIButtonClickEventDispatcher.OnUIButtonCustomSfx.Invoke(SfxTest);
                return;
            }
            
            if (_timeToWaitSfx <= SfxTest.length && _timeToWaitSfx > 0f)
            {
                _timeToWaitSfx -= Time.unscaledDeltaTime;
                return;
            }
            

            // Arms the sound only after the countdown has dropped below zero.
            if (_timeToWaitSfx < 0f && playNow)
            {
                _timeToWaitSfx = SfxTest.length + 0.01f;
            }
            
        }
    }

    void LateUpdate()
    {
        WasPausedAtStartOfFrame = Paused;
    }

    private void SetPaused(bool paused)
    {
        // Pausing is refused while blocked.
        if ((paused && PauseBlock))
            return;

        Paused = paused;
        
        OnPauseToggled?.Invoke(paused);

        // Set without notify so the refresh fires no slider change callbacks.
        if (paused && SettingsManager.Instance
            && _bgmSlider != null
            && _sfxSlider != null)
        {
            _bgmSlider.SetValueWithoutNotify(SettingsManager.Instance.BgmVol);
            _sfxSlider.SetValueWithoutNotify(SettingsManager.Instance.SfxVol);
        }

        if (Paused) SettingsManager.Instance?.InitializePreviousSettings();

        _pausePanel.SetActive(Paused);

        if (!_isSubMenu)
        {
            if (Paused)
            {
                // Saved before focus moves so resuming restores the earlier selection.
                _previouslySelected = _rewiredEventSystem.currentSelectedGameObject;
                _rewiredEventSystem.SetSelectedGameObject(_bgmSlider.gameObject);
            }
            else
            {
                if (_previouslySelected != null)
                    _rewiredEventSystem.SetSelectedGameObject(_previouslySelected);
            }
        }
    }

    public void Pause()
    {
        SetPaused(true);
    }


    public void Resume()
    {
        SetPaused(false);
    }

    public void ToggleFocusPause(bool value)
    {
        pauseOnFocusLost = value;
        PlayerPrefs.SetInt("PauseOnFocusLost", value ? 1 : 0);
    }
    
    public void ToggleClickToFire(bool value)
    {
        PeglinUI.ControllerSupport.ControllerInputManager.RequireConfirmationToFireSetting = value;
    }

    public void AbandonRun()
    {
        // Unpausing first keeps the static Paused flag from carrying into the main menu.
        if (!StaticGameData.hasReachedBoss)
        {
            PlayerPrefs.SetInt(GameInit.BOSS_STREAK_PREF_STRING, 0);
        }

        SetPaused(false);
        SaveManager.RequestDelete();
        PeglinSceneLoader.Instance.LoadScene(PeglinSceneLoader.Scene.MAIN_MENU, LoadSceneMode.Single);
    }

    public void QuitToMenu()
    {
        SetPaused(false);
        PeglinSceneLoader.Instance.LoadScene(PeglinSceneLoader.Scene.MAIN_MENU, LoadSceneMode.Single);
    }

    public void QuitToDesktop()
    {
        Application.Quit();
    }

    private void OnApplicationQuit()
    {
        // Quitting before the boss resets the boss streak, as AbandonRun does.
        if (!StaticGameData.hasReachedBoss)
        {
            PlayerPrefs.SetInt(GameInit.BOSS_STREAK_PREF_STRING, 0);
        }
    }

    public void UpdateBGMVol(float val)
    {
        // Does nothing without a SettingsManager; otherwise it saves on every slider move.
        if (SettingsManager.Instance != null)
        {
            SettingsManager.Instance.BgmVol = val;
            SettingsManager.Instance.SaveSoundSettings();
        } 
    }

    public void UpdateSFXVol(float val)
    {
        if (SettingsManager.Instance != null)
        {
            SettingsManager.Instance.SfxVol = val;
            SettingsManager.Instance.SaveSoundSettings();
            // Lets Update play SfxTest.
            _hasUpdatedSfx = true;
        }
    }
}
