/*
 * Lets a player on a non-touch input press the "RelicAndOrbInfo" button to move UI focus through
 * three modes in turn: none, the owned-relic carousel, and the upcoming-orb display during battle.
 * Update polls the button and calls CycleInspectionState, which advances the mode, remembers the
 * previously selected object on entering relic mode, and moves the EventSystem selection.
 * ResetInspectionState returns to NONE, swaps the button prompts back and can restore the
 * remembered selection. Scene loads, battle end and fired shots always force a reset, while
 * attacks and discards do so only while upcoming orbs are shown.
 */
using Battle.Attacks;
using PeglinUI.OrbDisplay;
using Rewired;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;

public class RelicAndUpcomingOrbInspection : MonoBehaviour
{
    private enum InspectionState
    {
        NONE,
        OWNED_RELICS,
        UPCOMING_ORBS
    }


    // Components
    public GameObject _relicButtonPrompt;
    /// <summary>
    /// Looked up lazily in CycleInspectionState and only while a battle is active, so it stays null
    /// outside battle and every use checks for null first.
    /// </summary>
    private DeckInfoManager _deckInfoManager;

    // Internal Vars
    private Player _player;
    private GameObject _persistentUI;
    private RelicUI _relicUI;
    private GameObject _lastSelectedObject;
    /// <summary>
    /// Starting at NONE means the first button press goes to OWNED_RELICS.
    /// </summary>
    private InspectionState _currentState = InspectionState.NONE;
    /// <summary>
    /// Set when a battle ends and cleared on scene load, so orb inspection is refused after the
    /// fight even if a DeckInfoManager is still found.
    /// </summary>
    private bool _battleEnded;

    private void Start()
    {
        _player = ReInput.players.GetPlayer(0);
        _persistentUI = GameObject.FindWithTag("PersistentUI");
        _relicUI = _persistentUI.GetComponentInChildren<RelicUI>();
    }

    private void OnEnable()
    {
        SceneManager.sceneLoaded += OnSceneLoaded;
        BattleController.OnBattleEnded += BattleEnded;
        PachinkoBall.OnShotFired += OrbFired;
        AttackManager.OnAttackPerformed += OnAttack;
        BattleController.OnOrbDiscarded += OnDiscard;
    }

    private void OnDisable()
    {
        SceneManager.sceneLoaded -= OnSceneLoaded;
        BattleController.OnBattleEnded -= BattleEnded;
        PachinkoBall.OnShotFired -= OrbFired;
        AttackManager.OnAttackPerformed -= OnAttack;
        BattleController.OnOrbDiscarded -= OnDiscard;
    }

    private void Update()
    {
        // The button is ignored on touch input, while paused and while a game-blocking window is
        // open.
        if (!PeglinUI.ControllerSupport.ControllerInputManager.primaryInputType.Equals(PeglinUI.ControllerSupport.InputType.Touch)
            && _player.GetButtonDown("RelicAndOrbInfo")
            && !PauseMenu.Paused
            && !PeglinUI.GameBlockingWindow.windowOpen)
            CycleInspectionState();
    }

    private void OnSceneLoaded(Scene scene, LoadSceneMode mode)
    {
        // The remembered selection is cleared so the reset below selects this object rather than
        // one recorded in the previous scene.
        _lastSelectedObject = null;
        _battleEnded = false;
        ResetInspectionState(true);
    }

    private void BattleEnded()
    {
        _battleEnded = true;
        // Selection is left where it is at battle end; only the mode and the prompts are reset.
        ResetInspectionState(false);
    }

    private void OrbFired(Vector2 _vector)
    {
        // Any shot leaves inspection, whichever mode is showing.
        ResetInspectionState(true);
    }

    private void OnAttack(string trigger)
    {
        if (_currentState == InspectionState.UPCOMING_ORBS)
            ResetInspectionState(true);
    }

    private void OnDiscard()
    {
        if (_currentState == InspectionState.UPCOMING_ORBS)
            ResetInspectionState(true);
    }

    // Resets to towns behaviour
    private void ResetInspectionState(bool resetSelection)
    {
        _currentState = InspectionState.NONE;
        _relicButtonPrompt.SetActive(true);
        if (_deckInfoManager != null)
            _deckInfoManager.orbInspectionButtonPrompt.SetActive(false);

        if (resetSelection)
        {
            // Falls back to selecting this object when nothing was remembered or the remembered
            // object is this one.
            if (_lastSelectedObject != null && _lastSelectedObject != gameObject)
                EventSystem.current.SetSelectedGameObject(_lastSelectedObject);
            else
                EventSystem.current.SetSelectedGameObject(gameObject);
        }
    }

    // Cycles to the next inspection state
    private void CycleInspectionState()
    {
        if (BattleController.BattleActive && _deckInfoManager == null)
        {
            _deckInfoManager = FindObjectOfType<DeckInfoManager>();
        }

        // Advances modulo the three states, for example NONE (0) goes to OWNED_RELICS (1), then
        // UPCOMING_ORBS (2), then back to NONE (0).
        _currentState = (InspectionState)(((int)_currentState + 1) % 3);

        switch (_currentState)
        {
            case InspectionState.NONE:
                ResetInspectionState(true);
                break;
            case InspectionState.OWNED_RELICS:
                // The selection is recorded before focus moves to the carousel, so a later reset
                // can return to it; the orb mode does not overwrite it.
                _lastSelectedObject = EventSystem.current.currentSelectedGameObject;
                // With no relics the method recurses into UPCOMING_ORBS, and if that is
                // unavailable too, into NONE, which resets without recursing, so the chain ends.
                if (_relicUI.imageCarousel.elements.Count > 0)
                {
                    _relicUI.imageCarousel.SelectFirstVisibleObject();
                    // The orb prompt replaces the relic prompt only when the next press can
                    // actually reach the orb display.
                    if (CanInspectUpcomingOrbs())
                    {
                        _relicButtonPrompt.SetActive(false);
                        _deckInfoManager.orbInspectionButtonPrompt.SetActive(true);
                    }
                }
                else
                    CycleInspectionState();
                break;
            case InspectionState.UPCOMING_ORBS:
                if (CanInspectUpcomingOrbs())
                {
                    _deckInfoManager.UpdateUINavigation();
                    // Navigation is refreshed first, then focus goes to the UpcomingOrbDisplay
                    // under the current orb.
                    EventSystem.current.SetSelectedGameObject(_deckInfoManager.currentOrb.GetComponentInChildren<UpcomingOrbDisplay>().gameObject);
                    _relicButtonPrompt.SetActive(false);
                    _deckInfoManager.orbInspectionButtonPrompt.SetActive(true);
                }
                else
                    CycleInspectionState();
                break;
            default:
                break;
        }
    }

    private bool CanInspectUpcomingOrbs()
    {
        // Orb inspection needs a found DeckInfoManager, a battle that has not ended, and a current
        // orb.
        return _deckInfoManager != null && !_battleEnded && _deckInfoManager.currentOrb != null;
    }
}
