/*
 * Controls Time.timeScale for the speed-up feature through one persistent instance. Update reads
 * the speed-up action from Rewired player 0. Depending on the SpeedupToggle setting, each press
 * either flips speed-up or speed-up holds only while the button is down, and separate manual
 * toggle requests are also handled there. Pausing sets the scale to zero and unpausing restores
 * the current speed. Scene loads reset to normal speed on the main menu, restore the previous
 * run's speed-up on PostMainMenu, and unblock input elsewhere.
 */
using PeglinUI;
using Rewired;
using UnityEngine;
using UnityEngine.SceneManagement;

public class TimescaleManager : MonoBehaviour
{
    public static TimescaleManager Instance;

    //Rewired action id of the speedup button
    private const int SpeedupActionId = 24;

    /// <summary>
    /// Starts true, so the button does nothing until a scene other than MainMenu loads.
    /// </summary>
    private bool _speedupToggleBlocked = true;

    private Player _player;
    private bool _isSpedUp;
    /// <summary>
    /// Remembers whether speed-up was on, so the next PostMainMenu load can start sped up.
    /// </summary>
    private bool _spedUpPrevRun;

    //Manual speedup toggle while modifier key is held down
    private bool _manualToggleRequested;
    /// <summary>
    /// Tracks speed set through ManualSpeedupToggle apart from _isSpedUp, so releasing the hold
    /// button does not cancel it.
    /// </summary>
    private bool _isSpedUpManualToggle;

    private void Awake()
    {
        // Later copies destroy themselves, so only the first instance survives scene loads and
        // reads input.
        if(Instance == null)
        {
            DontDestroyOnLoad(gameObject);
            _player = ReInput.players.GetPlayer(0);
            Instance = this;
        }
        else
        {
            Destroy(gameObject);
        }
    }

    private void OnEnable()
    {
        PauseMenu.OnPauseToggled += HandlePauseToggle;
        SceneManager.sceneLoaded += HandleSceneLoaded;
    }

    private void OnDisable()
    {
        PauseMenu.OnPauseToggled -= HandlePauseToggle;
        SceneManager.sceneLoaded -= HandleSceneLoaded;
    }

    public void HandlePauseToggle(bool paused)
    {
        if(paused)
        {
            Time.timeScale = 0f;
        }
        else
        {
            ReturnToNormalSpeed();
        }
    }

    //Call this if a script wants forcibly return to normal time (ex: when entering a battle);
    public void ReturnToNormalSpeed()
    {
        Time.timeScale = _isSpedUp ? SettingsManager.Instance.SpeedupLevel : 1f;
    }

    public void ManualSpeedupToggle()
    {
        _manualToggleRequested = true;
    }

    private void HandleSceneLoaded(Scene scene, LoadSceneMode loadMode)
    {
        if(scene.name == "MainMenu")
        {
            Time.timeScale = 1;
            _isSpedUp = false;
            _isSpedUpManualToggle = false;
            _speedupToggleBlocked = true;
        }

        else if (scene.name == "PostMainMenu")
        {
            if (ReleaseDemoManager.ReleaseDemoActive)
            {
                // Example: with SpeedupLevel at 1.5, the demo runs at Max(1.5, 2) = 2; with
                // SpeedupLevel at 3, it runs at 3.
                Time.timeScale = Mathf.Max(SettingsManager.Instance.SpeedupLevel, 2f);
                _isSpedUp = true;
            }

            else if (_spedUpPrevRun)
            {
                Time.timeScale = SettingsManager.Instance.SpeedupLevel;
                _isSpedUp = true;
            }
            
            _speedupToggleBlocked = false;
        }

        else
        {
            _speedupToggleBlocked = false;
        }
    }

    private void Update()
    {
        // No changes happen while blocked or paused, so the zero scale set by pausing is not
        // overwritten.
        if (_speedupToggleBlocked || PauseMenu.Paused)
            return;

        // Toggle mode: each press flips between SpeedupLevel and 1 and stores the state for the
        // next run.
        if(_player.GetButtonDown(SpeedupActionId) && SettingsManager.Instance.SpeedupToggle)
        {
            if (!_isSpedUp)
            {
                Time.timeScale = SettingsManager.Instance.SpeedupLevel;
                _isSpedUp = true;
                _spedUpPrevRun = true;
            }
            else
            {
                Time.timeScale = 1;
                _isSpedUp = false;
                _spedUpPrevRun = false;
            }
        }

        else if (_player.GetButton(SpeedupActionId) && !SettingsManager.Instance.SpeedupToggle && !_isSpedUp)
        {
            // Hold mode: speeds up while the button is down. The next branch drops back to 1 on
            // release unless the manual toggle set the speed.
            Time.timeScale = SettingsManager.Instance.SpeedupLevel;
            _isSpedUp = true;
            _isSpedUpManualToggle = false;
        }

        else if (!_player.GetButton(SpeedupActionId) && !SettingsManager.Instance.SpeedupToggle && _isSpedUp && !_isSpedUpManualToggle)
        {
            Time.timeScale = 1;
            _isSpedUp = false;
        }

        else if (_manualToggleRequested && !_isSpedUpManualToggle)
        {
            // Manual requests are consumed only in a frame where no button branch above fires, and
            // each request flips between SpeedupLevel and 1.
            Time.timeScale = SettingsManager.Instance.SpeedupLevel;
            _isSpedUpManualToggle = true;
            _manualToggleRequested = false;
            _spedUpPrevRun = true;
        }

        else if (_manualToggleRequested && _isSpedUpManualToggle)
        {
            Time.timeScale = 1f;
            _isSpedUpManualToggle = false;
            _manualToggleRequested = false;
            _spedUpPrevRun = false;
        }
    }
}
