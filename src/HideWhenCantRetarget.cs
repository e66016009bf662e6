/*
 * Hides its own game object while a shot is in flight and shows it again when the turn completes,
 * and turns the lock image on whenever the enemy held by targetingUI has a target lock. Static
 * events from the ball, battle controller, input manager and pause menu all lead into one refresh
 * method.
 */
using Battle.Enemies;
using UnityEngine;
using UnityEngine.UI;

public class HideWhenCantRetarget : MonoBehaviour
{
    public TargetingUI targetingUI;
    public Image _lockImage;
    
    private Battle.TargetingManager _targetingManager;
    
    /// <summary>
    /// Set when a shot is fired and cleared when the turn completes; it alone decides the object's
    /// active state.
    /// </summary>
    private bool _shotInFlight;
    
    private void Awake()
    {
        PachinkoBall.OnShotFired += OnShotFired;
        BattleController.OnTurnComplete += OnTurnComplete;
        PeglinUI.ControllerSupport.ControllerInputManager.OnInputTypeChanged += UpdateInputType;
        // These handlers are attached in Awake and removed only in OnDestroy, so they stay
        // attached while the object is inactive, which is what lets OnTurnComplete reactivate it.
        PauseMenu.OnPauseToggled += UpdateStatusOnUnpause;
    }

    private void OnEnable()
    {
        if (_targetingManager == null)
        {
            _targetingManager = FindObjectOfType<Battle.TargetingManager>();
        }
        
        UpdateVisibility();
    }

    private void OnDestroy()
    {
        PachinkoBall.OnShotFired -= OnShotFired;
        BattleController.OnTurnComplete -= OnTurnComplete;
        PeglinUI.ControllerSupport.ControllerInputManager.OnInputTypeChanged -= UpdateInputType;
        PauseMenu.OnPauseToggled -= UpdateStatusOnUnpause;
    }

    private void OnShotFired(Vector2 aimvector)
    {
        _shotInFlight = true;
        UpdateVisibility();
    }
    
    private void OnTurnComplete()
    {
        _shotInFlight = false;
        UpdateVisibility();
    }
    
    private void UpdateInputType()
    {
        UpdateVisibility();
    }

    private void UpdateVisibility()
    {
        gameObject.SetActive(!_shotInFlight);
        // targetLock is read again on every refresh, so the icon only catches up at the next
        // event.
        _lockImage.enabled = targetingUI.Enemy.targetLock;
    }

    private void UpdateStatusOnUnpause(bool pause)
    {
        //If pausing, do nothing
        if (pause)
        {
            return;
        }
        
        // Unpausing refreshes both states.
        UpdateVisibility();
    }
}
