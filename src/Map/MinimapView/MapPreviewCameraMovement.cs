/*
 * Lets the player scroll the main camera up and down a map preview through a small state machine.
 * A button press moves it from Closed to FreeMove, a later press moves it to Closing while the
 * camera returns, and it goes back to Closed when that return finishes. In FreeMove the camera's
 * Rigidbody2D is dynamic, and FixedUpdate pushes it with forces from a mouse drag, two input axes,
 * or a fading carry-over after a drag, bouncing back at the vertical bounds set in Start. Closing
 * makes the body kinematic and hands the move to ReturnCameraToDefaultPos, whose finish event
 * hides the preview. Health running out closes the preview as well.
 */
using Battle;
using DG.Tweening;
using PeglinUtils;
using Rewired;
using UnityEngine.UI;
using UnityEngine;

namespace Map.MinimapView
{
    public class MapPreviewCameraMovement : MonoBehaviour
    {
        public float mouseDragDecaySpeed = 30f;
        public float mouseDragMult = 3f;
        public float cameraMoveSpeed = 60f;
        /// <summary>
        /// At a bound the whole velocity is multiplied by minus this value, so with 0.6 a speed of
        /// 5 toward the bound becomes 3 away from it.
        /// </summary>
        public float cameraBounceAmount = 0.6f;
        public float bossIconOffset = 5f;
        public float mouseDecayTime = 0.5f;
        public float slingshotDecayTime = 0.5f;
        public Button mapButton;

        private enum MapPreviewState
        {
            Closed,
            Panning,
            FreeMove,
            Closing
        }
        
        // Booleans
        public bool disabled = false;
        
        // Movement
        private ReturnCameraToDefaultPos _returnCamera;
        private MapPreviewState _state = MapPreviewState.Closed;
        
        // Parchment Override
        private MapController _mapController;
        private float _parchmentXPos = 0f;
        
        // preview open close script reference
        private MapPreviewOpenClose _mapPreviewOpenClose;
        
        // Peg reference
        private Transform _peglinTransform;
        
        // Input reference
        private Player _player;
        
        /// <summary>
        /// _minY and _maxY bound the camera's height; Start replaces the default of 3 with the
        /// return camera's initial y.
        /// </summary>
        private float _minY;
        private float _maxY = 3f;
        private Vector3 _mouseDragOrigin;
        
        // Camera ref
        private Camera _camera;
        
        // Rigidbody ref
        private Rigidbody2D _cameraRigidbody;
        
        // Screenshaker ref
        private ScreenShaker _screenShaker;
        
        // mouse tracking
        private Vector3 _previousMouseOrigin;
        private Vector3 _mouseDelta;
        /// <summary>
        /// Vertical mouse movement, in pixels per physics step, needed before a held drag counts as
        /// moving.
        /// </summary>
        private float _mouseDeltaThreshold = 1f;
        /// <summary>
        /// vertForce is this step's force; topSpeed and lerpedSpeed hold the last drag force, which
        /// the hold and release fades start from.
        /// </summary>
        private float vertForce;
        private float topSpeed;
        private float lerpedSpeed;
        private float _mouseDecayTimer;
        private float _slingshotDecayTimer;

        private void Start()
        {
            _camera = Camera.main;
            _cameraRigidbody = _camera.GetComponent<Rigidbody2D>();
            _screenShaker = _camera.GetComponent<ScreenShaker>();

            _mapController = GameObject.FindWithTag("MapController")?.GetComponent<MapController>();

            // Without a MapController the preview cannot open: the button is made non-interactive
            // and presses are ignored.
            if (_mapController == null)
            {
                if (mapButton != null)
                {
                    mapButton.interactable = false;
                }
                disabled = true;
                return;
            }

            var canvas = _mapController.GetComponentInChildren<Canvas>();
            
            if (canvas != null)
            {
                _parchmentXPos = canvas.transform.position.x;
            }
            
            _mapPreviewOpenClose = _mapController.GetComponent<MapPreviewOpenClose>();
            _returnCamera = GetComponent<ReturnCameraToDefaultPos>();
            _returnCamera.onCameraFinishedLerp += CloseLerpComplete;
            
            _player = ReInput.players.GetPlayer(0);

            CameraFollowPoint cameraFollowPoint = _mapController.GetComponent<CameraFollowPoint>();
            // The lower bound sits bossIconOffset above the boss icon, so the camera cannot scroll
            // down to it.
            _minY = cameraFollowPoint.bossIconTransform.position.y + bossIconOffset;
            _maxY = _returnCamera.initialPosition.y;

            _peglinTransform = cameraFollowPoint.targetTransform;
        }

        private void OnEnable()
        {
            PlayerHealthController.OnHealthDepleted += HandleGameOver;
        }

        private void OnDisable()
        {
            if (_returnCamera != null)
            {
                if (_returnCamera.onCameraFinishedLerp != null)
                {
                    _returnCamera.onCameraFinishedLerp -= CloseLerpComplete;
                }
            }
          
            PlayerHealthController.OnHealthDepleted -= HandleGameOver;
        }

        private void HandleGameOver()
        {
            CloseMapAndLockCameraMovement();
        }
        
        public void MapButtonPressed()
        {
            // PauseBlock is set while a scene loads, so presses are ignored then; presses during
            // Closing do nothing either.
            if (PauseMenu.Paused || PauseMenu.PauseBlock || disabled) return;

            if (_state == MapPreviewState.Closed && !PeglinUI.GameBlockingWindow.windowOpen)
            {
                PanToPlayer();
            }
            else if (_state == MapPreviewState.FreeMove)
            {
                CloseMapAndLockCameraMovement();
            }
        }

        private void PanToPlayer()
        {
            _mapPreviewOpenClose.Open();
            _returnCamera.SetNewDefaultPosition();
            _returnCamera.freeCameraMoving = true;

            // Stops any tweens running on the camera before the camera is moved directly.
            _camera.DOKill();

            if (_screenShaker != null) 
                _screenShaker.blocked = true;

            var currentPos = transform.position;
            
            currentPos.x = _parchmentXPos;
            // Jumps straight to the parchment's x and to the player's height clamped into the
            // bounds; no panning animation runs.
            currentPos.y = Mathf.Clamp(_peglinTransform.position.y, _minY, _maxY);
            
            transform.position = currentPos;
            
            StartFreeMove();
        }
        
        private void StartFreeMove()
        {
            _state = MapPreviewState.FreeMove;
            // Making the body dynamic lets FixedUpdate's forces move the camera.
            _cameraRigidbody.bodyType = RigidbodyType2D.Dynamic;
        }
        
        private void CloseMapAndLockCameraMovement()
        {
            if (_state == MapPreviewState.FreeMove)
            {
                _state = MapPreviewState.Closing;
                // Velocity is cleared and the body made kinematic, so physics stops moving the
                // camera while ReturnToDefault brings it back.
                _cameraRigidbody.velocity = Vector2.zero;
                _cameraRigidbody.bodyType = RigidbodyType2D.Kinematic;
                _returnCamera.ReturnToDefault(0f, true);
            }
        }
        
        private void CloseLerpComplete()
        {
            // The lerp-finished event is ignored unless a close is in progress.
            if (_state == MapPreviewState.Closing)
            {
                // returned to spot, hide map
                _mapPreviewOpenClose.Close(false);
                _state = MapPreviewState.Closed;
              
                if (_screenShaker != null)
                    _screenShaker.blocked = false;
            }
        }
        
        private void Update()
        {
            if (_state == MapPreviewState.FreeMove)
            {
                // A new press starts a drag from the current mouse position; zeroing the previous
                // position marks the first physics step, which then computes no delta.
                if (Input.GetMouseButtonDown(0))
                {
                    _mouseDragOrigin = Input.mousePosition;
                    _previousMouseOrigin = Vector3.zero;
                    _mouseDelta = Vector3.zero;
                }
                else if (Input.GetMouseButtonUp(0))
                {
                    _mouseDragOrigin = Vector3.zero;
                    _previousMouseOrigin = Vector3.zero;
                    _mouseDelta = Vector3.zero;
                }
            }
        }

        private void FixedUpdate()
        {
            if (_state == MapPreviewState.FreeMove)
            {
                // Input is picked in this order: a held mouse drag, then the VerticalSlow axis
                // scaled by 5 and clamped to ±8, then the UIVertical axis, and otherwise the
                // release fade.
                var verticalInput = _player.GetAxis("VerticalSlow");
                
                if (Input.GetMouseButton(0))
                {
                    _slingshotDecayTimer = slingshotDecayTime; // refresh it so it forces decay only after lifting finger
                    
                    if (_previousMouseOrigin != Vector3.zero)
                    {
                        _mouseDelta = Input.mousePosition - _previousMouseOrigin;
                    }
                    
                    _previousMouseOrigin = Input.mousePosition;
                    
                    if (Mathf.Abs(_mouseDelta.y) > _mouseDeltaThreshold)
                    {
                        // The drag offset from its origin becomes a screen fraction: 108 pixels on
                        // a camera filling a 1080-pixel-high screen gives 0.1, so with
                        // mouseDragMult 3 the force is -0.3, opposite to the drag.
                        Vector3 pos = _camera.ScreenToViewportPoint(Input.mousePosition - _mouseDragOrigin);
                        vertForce = -pos.y * mouseDragMult;

                        // Moving the origin toward the mouse shrinks a held offset at
                        // mouseDragDecaySpeed pixels per second.
                        _mouseDragOrigin = Vector3.MoveTowards(_mouseDragOrigin, Input.mousePosition, mouseDragDecaySpeed * Time.unscaledDeltaTime);
                        _mouseDecayTimer = mouseDecayTime;
                        lerpedSpeed = vertForce;
                        topSpeed = vertForce;
                    }
                    else
                    {
                        // Holding still fades the last drag force to zero over mouseDecayTime;
                        // Lerp clamps its factor, so once the timer goes negative the force stays
                        // at zero.
                        _mouseDecayTimer -= Time.unscaledDeltaTime;
                        vertForce = Mathf.Lerp(0f, lerpedSpeed, _mouseDecayTimer / mouseDecayTime);
                        topSpeed = vertForce;
                    }
                }
                else if (Mathf.Abs(verticalInput) > 0.01f)
                {
                    vertForce = Mathf.Clamp(verticalInput * 5f, -8f, 8f);
                }
                else
                {
                    float vert = _player.GetAxis("UIVertical");
                    if (vert != 0f)
                    {
                        vertForce = vert;
                    }
                    else
                    {
                        // After release the last force fades along 1 - (1 - t)^5 with t = timer /
                        // slingshotDecayTime; at t = 0.5 that keeps about 97% of topSpeed, and at
                        // t ≤ 0 the clamped Lerp gives zero.
                        _slingshotDecayTimer -= Time.unscaledDeltaTime;
                        float fixedSpeed = EaseOutQuint(_slingshotDecayTimer / slingshotDecayTime);
                        vertForce = Mathf.Lerp(0f, topSpeed, fixedSpeed);
                    }
                }

                var currentYVelocity = _cameraRigidbody.velocity.y;
                
                // don't allow the camera to go outside its bounds
                if (transform.position.y > _maxY)
                {
                    // Moving further past the top bound reverses and damps the velocity and skips
                    // this step's force; once the camera is moving back, only force pointing
                    // further out is dropped.
                    if (currentYVelocity > 0f)
                    {
                        _cameraRigidbody.velocity *= -cameraBounceAmount;
                        return;
                    }
                    
                    vertForce = vertForce > 0f ? 0f : vertForce;
                }
                else if (transform.position.y < _minY)
                {
                    if (currentYVelocity < 0f)
                    {
                        _cameraRigidbody.velocity *= -cameraBounceAmount;
                        return;
                    }
                    
                    vertForce = vertForce < 0f ? 0f : vertForce;
                }

                if (Mathf.Abs(vertForce) > 0.02f)
                {
                    // Force is divided by the time scale when it is above 1, so a faster game
                    // speed does not speed up the camera: vertForce 2 at speed 60 and time scale 2
                    // gives 60.
                    _cameraRigidbody.AddForce(Vector2.up * (vertForce * cameraMoveSpeed) / Mathf.Max(1f, Time.timeScale));
                }
            }
        }

        private float EaseOutQuint(float t)
        {
            return 1f - Mathf.Pow(1f - t, 5f);
        }
    }
}
