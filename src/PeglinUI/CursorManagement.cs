/*
 * Singleton that picks the mouse cursor texture from gameplay events: enemy hover, shot fired,
 * ball ready, turn end, playfield hover and overlay toggles each set _state, while
 * _hoveringOnEnemy, _shotInFlight and _overlayToggled carry context from one event to the next.
 * Handlers only write _state, and Update applies it when it differs from _previousState, so
 * several events in one frame lead to one SetCursor call. With the hardware cursor setting on,
 * most handlers return early and the state is forced to NONE, which passes a null texture and so
 * shows the system default cursor.
 */
using Peglin.Achievements;
using UnityEngine;
using UnityEngine.UI;
using Battle;
using Battle.Enemies;
using Map;
using Map.MinimapView;
using I2.Loc;
using DG.Tweening;

namespace PeglinUI
{
    public class CursorManagement : MonoBehaviour
    {
        public enum CursorState : int
        {
            NONE,
            REGULAR,
            AWAITING_SHOT,
            TARGETING,
            DURING_SHOT
        }
        private static CursorManagement _instance;
        
        /// <summary>
        /// Hotspot in pixels from the texture's top-left corner, shared by every cursor texture.
        /// </summary>
        private Vector2 _hotspot = new Vector2(16, 4);

        public Texture2D normalCursor;
        public Texture2D targetCursor;
        public Texture2D readyToShootCursor;
        public Texture2D duringShotCursor;

        private TargetingManager _targetingManager;

        private BattleController _battleContoller;

        private bool _hoveringOnEnemy = false;
        private bool _shotInFlight = false;

        /// <summary>
        /// helper for making sure we return to the correct cursor when we exit overlays while immediately moving the mouse out (since
        /// we switch to the pointer on hover enter, return just the mouse hover exit would snap the cursor to regular)
        /// </summary>
        private bool _overlayToggled = false;

        /// <summary>
        /// if the setting is turned on, turning the hardware cursor off
        /// </summary>
        private bool _useHardwareCursor = false;

        private CursorState _state;
        private CursorState _previousState;

        private void Awake()
        {
            if (_instance == null)
            {
                _instance = this;
                // DontDestroyOnLoad keeps the single instance and its event subscriptions alive
                // across scene loads.
                DontDestroyOnLoad(this);
            }
            else
            {
                // don't handle double subscribs or what have you, but theoretically there should only ever be one of these...
                Destroy(gameObject);
            }
        }

        private void Start()
        {
            // Update applies this on the first frame: if the setting is on, the mismatch with
            // _useHardwareCursor (false by default) forces NONE; otherwise REGULAR differs from
            // the default _previousState of NONE and gets applied.
            _state = SettingsManager.Instance.UseHardwareCursor ? CursorState.NONE : CursorState.REGULAR;

            // These events are reached through their types, so they are static and outlive this
            // object; OnDisable removes each one.
            Enemy.OnMouseHoverEnterEnemy += OnMouseHoverEnemy;
            Enemy.OnMouseHoverExitEnemy += OnMouseHoverExitEnemy;
            PachinkoBall.OnShotFired += OnShotFired;
            BattleController.OnBallCreationComplete += OnBallCreationComplete;
            BattleController.OnBattleEnded += ForceReturnToRegular;
            BattleController.OnTurnComplete += OnTurnComplete;
            PlayfieldMouseDetector.OnPlayfieldMouseHoverEnter += SwitchToShoot;
            PlayfieldMouseDetector.OnPlayfieldMouseHoverExit += ReturnToRegular;
            NavOnlyController.NavigationStarted += SwitchToShoot;
            NavOnlyController.NavigationTriggered += ForceReturnToRegular;
            DestroyMapController.OnLoadMainMenu += ForceReturnToRegular;
            InventoryViewController.onInventoryViewToggled += OnOverlayToggled;
            MapPreviewOpenClose.onMapPreviewToggled += OnOverlayToggled;
        }

        private void OnDisable()
        {
            Enemy.OnMouseHoverEnterEnemy -= OnMouseHoverEnemy;
            Enemy.OnMouseHoverExitEnemy -= OnMouseHoverExitEnemy;
            PachinkoBall.OnShotFired -= OnShotFired;
            BattleController.OnBallCreationComplete -= OnBallCreationComplete;
            BattleController.OnBattleEnded -= ForceReturnToRegular;
            BattleController.OnTurnComplete -= OnTurnComplete;
            PlayfieldMouseDetector.OnPlayfieldMouseHoverEnter -= SwitchToShoot;
            PlayfieldMouseDetector.OnPlayfieldMouseHoverExit -= ReturnToRegular;
            NavOnlyController.NavigationStarted -= SwitchToShoot;
            NavOnlyController.NavigationTriggered -= ForceReturnToRegular;
            DestroyMapController.OnLoadMainMenu -= ForceReturnToRegular;
            InventoryViewController.onInventoryViewToggled -= OnOverlayToggled;
            MapPreviewOpenClose.onMapPreviewToggled -= OnOverlayToggled;
        }

        private void Update()
        {
            // very cheesy, but allow it to update the setting on the fly if not already regular
            // don't yet have an event coming off the setter for hardware due to when it happens
            if (_useHardwareCursor != SettingsManager.Instance.UseHardwareCursor)
            {
                _useHardwareCursor = SettingsManager.Instance.UseHardwareCursor;
                // On a setting change the state is reset and applied at once; the return skips the
                // _previousState update, so the next frame applies _state again if it still
                // differs.
                _state = _useHardwareCursor ? CursorState.NONE : CursorState.REGULAR;
                SetCursorForState(_state);
                return;
            }
            
            if (_state != _previousState)
            {
                SetCursorForState(_state);
                _previousState = _state;
            }
        }

        public void SetCursorForState(CursorState state)
        {
            // The setting overrides any requested state, so callers may pass any value.
            if (SettingsManager.Instance.UseHardwareCursor)
            {
                state = CursorState.NONE;
            }
            
            Texture2D texture = null;
            switch (state)
            {
                case CursorState.REGULAR:
                    texture = normalCursor;
                    break;
                case CursorState.TARGETING:
                    texture = targetCursor;
                    break;
                case CursorState.AWAITING_SHOT:
                    texture = readyToShootCursor;
                    break;
                case CursorState.DURING_SHOT:
                    texture = duringShotCursor;
                    break;
                case CursorState.NONE:
                    texture = null;
                    break;
            }
            Cursor.SetCursor(texture, _hotspot, CursorMode.Auto);
        }

        /// <summary>
        /// When an overlay opens the cursor goes to regular; when it closes, the state is rebuilt
        /// from the remembered flags in priority order: shot in flight, enemy hover, another
        /// cursor-changing window still open, and otherwise awaiting shot.
        /// </summary>
        private void OnOverlayToggled(bool open)
        {
            _overlayToggled = open;

            if (open)
            {
                _state = CursorState.REGULAR;
            } else if (_shotInFlight)
            {
                _state = CursorState.DURING_SHOT;
            } else if (_hoveringOnEnemy)
            {
                _state = CursorState.TARGETING;
            } else if (GameBlockingWindow.cursorChangeWindowOpen)
            {
                _state = CursorState.REGULAR;
            }
            else
            {
                _state = CursorState.AWAITING_SHOT;
            }
        }

        private void SwitchToShoot() 
        { 
            if (SettingsManager.Instance.UseHardwareCursor)
            {
                return;
            }

            // Hovering the playfield shows the aiming cursor, unless a shot is already travelling.
            _state = _shotInFlight ? CursorState.DURING_SHOT : CursorState.AWAITING_SHOT;
        }

        private void ReturnToRegular()
        {
            if (SettingsManager.Instance.UseHardwareCursor)
            {
                return;
            }
            
            // On leaving the playfield with no shot, the cursor falls back to targeting if it is
            // still over an enemy and to regular otherwise; with a shot in flight, the during-shot
            // cursor is kept while it is over an enemy.
            if (!_shotInFlight)
            {
                _state = _hoveringOnEnemy ? CursorState.TARGETING : CursorState.REGULAR;
            }
            else if (_shotInFlight && !_hoveringOnEnemy)
            {
                _state = CursorState.REGULAR;
            }
        }

        /// <summary>
        /// Unconditional reset for battle end, navigation and menu load that also clears the hover
        /// and shot flags; it skips the hardware check because SetCursorForState overrides the
        /// state anyway.
        /// </summary>
        private void ForceReturnToRegular()
        { 
            _state = CursorState.REGULAR;
            _hoveringOnEnemy = false;
            _shotInFlight = false;
        }

        private void OnBallCreationComplete()
        {
            if (SettingsManager.Instance.UseHardwareCursor)
            {
                return;
            }
            
            // A new ball means the next shot is ready, but an open overlay keeps the regular
            // cursor it set.
            if (!_shotInFlight && !_overlayToggled)
            {
                _state = _hoveringOnEnemy ? CursorState.TARGETING : CursorState.AWAITING_SHOT;
            }
        }

        private void OnShotFired(Vector2 aimvector)
        {
            if (SettingsManager.Instance.UseHardwareCursor)
            {
                return;
            }
            
            // The flag keeps the during-shot cursor while the ball moves; OnTurnComplete or
            // ForceReturnToRegular clears it.
            _shotInFlight = true;
            _state = CursorState.DURING_SHOT;
        }

        private void OnTurnComplete()
        {
            if (SettingsManager.Instance.UseHardwareCursor)
            {
                return;
            }
            
            // Only the enemy-hover case changes the cursor here; otherwise the state stays as it
            // is until another event, such as OnBallCreationComplete.
            if (_hoveringOnEnemy)
            {
                _state = CursorState.TARGETING;
            }
            _shotInFlight = false;
        }

        private void OnMouseHoverEnemy()
        {
            if (SettingsManager.Instance.UseHardwareCursor)
            {
                return;
            }
            
            _hoveringOnEnemy = true;
            // The TargetingManager is looked up on the first hover and then cached; while it
            // cannot target, hovering leaves the state unchanged unless a shot is in flight.
            if (_targetingManager == null)
            {
                _targetingManager = FindObjectOfType<TargetingManager>();
            }

            if (!_shotInFlight && _targetingManager != null && _targetingManager.canTarget && _state != CursorState.DURING_SHOT)
            {
                _state = CursorState.TARGETING;
            }
            else if (_shotInFlight)
            {
                _state = CursorState.DURING_SHOT;
            }
        }

        private void OnMouseHoverExitEnemy()
        {
            if (SettingsManager.Instance.UseHardwareCursor)
            {
                return;
            }
            
            if (_hoveringOnEnemy && !_shotInFlight && !_overlayToggled)
            {
                // The cursor is only reset if this hover had set the context; mid-shot or with an
                // overlay open, the current cursor is kept.
                _state = BattleController.CurrentBattleState == BattleController.BattleState.AWAITING_SHOT ? CursorState.AWAITING_SHOT : CursorState.REGULAR;
            }
            _hoveringOnEnemy = false;
        }
    }
}
