/*
 * Drives one launched orb through a four-state cycle: WAITING, then AIMING once Arm is called,
 * FIRING after Fire, and AWAITING_RESULTS after StartDestroy. Each LateUpdate turns mouse, touch
 * or controller input into an aim vector, feeds the prediction manager, and latches clicks or
 * button presses until the orb fires. In flight the same update caps speed and ends lost or stuck
 * orbs, while collision callbacks raise events, apply relic effects and spawn child orbs that are
 * tracked for later destruction. Init must run before Unity calls Start, because InitializeMembers
 * reads the relic manager that Init stores. Dummy instances skip input and events and only report
 * contact through HasDummyCollided.
 */
using System.Collections;
using System.Collections.Generic;
using Battle;
using PeglinUI.ControllerSupport;
using Rewired;
using UnityEngine;
using MoreMountains;
using MoreMountains.Tools;
using Battle.Pachinko.BallBehaviours;
using Relics;
using Battle.Attacks;
using Battle.StatusEffects;
using PeglinUI;
using PeglinUtils;

[RequireComponent(typeof(AudioSource))]
public class PachinkoBall : MonoBehaviour
{
    // Pachinko orb events
    public delegate void PachinkoBallDummyBounce(Vector3 collisionPoint, Vector3 collisionOrbPosition);
    public delegate void PachinkoBallGameObjectEvent(GameObject obj);
    /// <summary>
    /// Static and shared by every orb. It is raised when an orb carrying EggPachinko cracks on a
    /// collision. The empty default lets call sites invoke it without a null check.
    /// </summary>
    public static PachinkoBallGameObjectEvent OnPachinkoBallPermanentDestruction = obj => { };

    /// <summary>
    /// Raised only by dummy orbs, once per new collision, with the first contact point and the
    /// orb's own position.
    /// </summary>
    public PachinkoBallDummyBounce OnPachinkoBallDummyBounce = (a, b) => { };

    public delegate void PachinkoBallDummyDestroyed(Vector3 destroyedPos);
    public PachinkoBallDummyDestroyed OnPachinkoBallDummyDestroyed = a => { };

    public delegate void PachinkoBallFired(Vector2 aimVector);
    /// <summary>
    /// Raised from Fire unless notifyFire is false. DelayedFire always passes false, so WaitAndFire
    /// shots stay silent.
    /// </summary>
    public static PachinkoBallFired OnShotFired = a => { };

    public delegate void PachinkoBallWallBounce(Vector3 pos);
    public static PachinkoBallWallBounce OnPachinkoBallWallBounce = a => { };

    public delegate void PachinkoBallBouncerBounce(Vector3 pos);
    public static PachinkoBallBouncerBounce OnPachinkoBallBouncerBounce = a => { };

    public delegate void PachinkoBallPegHit(Peg peg);
    /// <summary>
    /// Raised for non-dummy orbs on every peg contact, except a LongPeg that has already registered
    /// its hit.
    /// </summary>
    public PachinkoBallPegHit OnPachinkoBallPegHit = a => { };

    /// <summary>
    /// Raised from OnTriggerEnter2D when a non-dummy orb enters a SlimeOnlyPeg trigger.
    /// </summary>
    public PachinkoBallPegHit OnPachinkoBallSlimeOnlyPegHit = peg => {};

    public delegate void PachinkoWallBounceAudio(float volume);
    /// <summary>
    /// Receives a volume already clamped to the range 0.05 to 0.65 from the orb's speed.
    /// </summary>
    public static PachinkoWallBounceAudio OnPachinkoWallBounceAudio = a => { };

    public delegate void PachinkoBallCreated();
    /// <summary>
    /// Raised once for each extra orb spawned. SpawnOnFiredMultiball raises it itself, then calls
    /// SpawnMultiballFromLocation with callCreatedDelegate left false, so the event is not raised
    /// twice.
    /// </summary>
    public static PachinkoBallCreated OnAdditionalPachinkoBallCreated = () => { };

    public delegate void PachinkoBallDestroyed(PachinkoBall pBall);
    public static PachinkoBallDestroyed OnPachinkoBallDestroyed = a => { };

    public delegate void PachinkoBallArmed();
    /// <summary>
    /// Raised by Arm just before the state changes from WAITING to AIMING.
    /// </summary>
    public PachinkoBallArmed OnPachinkoBallArmed = () => { };

    /// <summary>
    /// While firing, a non-dummy orb slower than this adds the frame time to its stuck timer.
    /// </summary>
    private const float STUCK_BALL_SPEED_THRESHOLD = 0.25f;
    /// <summary>
    /// Together with the next constant this bounds the playable height; a non-dummy battle orb
    /// outside the range is destroyed.
    /// </summary>
    private const float LOST_BALL_Y_THRESHOLD = -15;
    private const float LOST_BALL_Y_THRESHOLD_POS = 5.5f;
    /// <summary>
    /// Speed at which the volume ratio reaches 1 before clamping. For example, speed 8.75 gives
    /// 0.5, and speed 17.5 gives 1, which is clamped to 0.65.
    /// </summary>
    private const float WALL_BOUNCE_AUDIO_MAX_VELO = 17.5f;

    /// <summary>
    /// Dummy orbs are forced into FIRING every LateUpdate, read no input, raise no hit events, and
    /// signal contact by setting HasDummyCollided instead of being destroyed.
    /// </summary>
    public bool IsDummy;
    /// <summary>
    /// Set when a dummy touches a Destroyer trigger, reaches MaxBounceCount collisions, or takes an
    /// egg-orb collision.
    /// </summary>
    public bool HasDummyCollided;
    public FireballState CurrentState { get; protected set; }
    public virtual Sprite sprite => _renderer.sprite;
    public Color color => _renderer.color;
    /// <summary>
    /// Degrees per second of automatic spin while the player is confused; 375 gives roughly one
    /// turn every 0.96 seconds.
    /// </summary>
    public float confusionRotateSpeed = 375.0f;
    /// <summary>
    /// Controller rotation ramps from the base toward the max by the ramp amount per second. At 30
    /// per second, going from 160 to 225 takes about 2.2 seconds of continuous hold.
    /// </summary>
    public float controllerRotateSpeedBase = 160.0f;
    public float controllerRotateSpeedMax = 225.0f;
    public float controllerRotateRampSpeed = 30.0f;
    /// <summary>
    /// Reset to the base when no aim input is held, and set to zero on a horizontal direction flip
    /// or on any slow-axis adjustment. After a zero reset the ramp climbs from 0 instead of from
    /// the base.
    /// </summary>
    protected float _currentControllerRotateSpeed = 160.0f;
    /// <summary>
    /// Multiplier in degrees per second for the slow vertical and horizontal axes, which bypass the
    /// ramp.
    /// </summary>
    public float smallMovementForce = 4.0f;
    public bool faceVelocity = true;
    /// <summary>
    /// Number of collisions a dummy counts before it sets HasDummyCollided and restarts its count.
    /// </summary>
    [HideInInspector] public int MaxBounceCount = 1;
    /// <summary>
    /// Speed cap applied every LateUpdate while firing; the velocity is rescaled, and its direction
    /// is kept.
    /// </summary>
    private const float MaxSpeed = 50;
    /// <summary>
    /// World-space collider radius computed in OnEnable. ClearOverlappingPegs uses it to find pegs
    /// under the orb.
    /// </summary>
    private float _radius;
    /// <summary>
    /// Starting direction for the next aim. Fire overwrites it, and spawned children receive it
    /// through Init.
    /// </summary>
    protected Vector2 _previousAimVector = Vector2.zero;
    public AudioClip _launchSound;

    /// <summary>
    /// Applied in a single AddForce call when firing. InitializeMembers may double or halve it
    /// before it is copied into the trajectory simulation.
    /// </summary>
    [Header("Physics")] public float FireForce = 400;
    public float GravityScale = 1.2f;
    /// <summary>
    /// Scales the contact-derived force that flings orbs spawned by HandleSpawningMultiballs.
    /// </summary>
    public float MultiballForceMod = 0.65f;

    /// <summary>
    /// Layer names that InitializeMembers converts into the mask for the overlap check in
    /// ClearOverlappingPegs.
    /// </summary>
    [SerializeField] protected string[] _layerMasksToClearWhenPoppingPegs = { "PegCollider", "Bombs" };

    protected TrajectorySimulation _trajectorySimulation;
    private Rigidbody2D _rigid;

    [SerializeField] protected SpriteRenderer _renderer;
    protected AudioSource _wallbounceAudioSource;
    protected Vector2 _aimVector;
    public Vector2 aimVector => _aimVector;
    private const float STUCK_KILL_TIME = 2.5f;
    private float _stuckTimer;
    private Camera _mainCamera;
    private Rewired.Player _player;
    protected RelicManager _relicManager;
    protected PlayerStatusEffectController _playerStatusEffectController;
    private TrailRenderer _trailRenderer;
    /// <summary>
    /// Input latches set by event handlers or the Confirm button and consumed in DoLateUpdate. Fire
    /// clears both.
    /// </summary>
    protected bool _mouseDownOnPlayfield;
    protected bool _fireButtonPressed;
    /// <summary>
    /// Remaining peg hits that each spawn a copy. For example, level 2 drops to 1 on the first hit,
    /// and the copy inherits 1. Each of the two then spawns one more copy at level 0 on its next
    /// hit.
    /// </summary>
    public int multiballLevel;
    /// <summary>
    /// Every orb spawned by this one. DestroyMultiballs walks it recursively.
    /// </summary>
    protected List<PachinkoBall> _childMultiballs;
    /// <summary>
    /// Accumulated from frame time in LateUpdate while firing, and reset to zero by Fire and
    /// FireDummy.
    /// </summary>
    public float shotTime { get; set; }
    /// <summary>
    /// Accumulated from fixed time in FixedUpdate while firing, and reset to zero by Fire.
    /// </summary>
    protected float _fixedShotTime;

    protected PredictionManager _predictionManager;

    public bool isBattleOrb = true;

    /// <summary>
    /// Dummy-only collision counter, compared against MaxBounceCount.
    /// </summary>
    private int _bounceCount;
    /// <summary>
    /// Dummy-only guard that counts one collision per contact until OnCollisionExit2D clears it.
    /// </summary>
    private bool _isColliding;
    /// <summary>
    /// Set by Arm so that the first AIMING frame initializes the prediction manager exactly once.
    /// </summary>
    private bool _shouldInitPrediction;

    public enum OrbRarity { NOT_PRESENT, COMMON, UNCOMMON, RARE, SPECIAL };
    public OrbRarity orbRarity = OrbRarity.COMMON;
    private LayerMask _circleCastLayerMask;

    public float fixedShotTime
    {
        get => _fixedShotTime;
        set => _fixedShotTime = value;
    }

    /// <summary>
    /// Set when a board refresh happens mid-flight. It is copied onto orbs spawned by
    /// SpawnMultiball, disables the BOMB_FORCE_ALWAYS extra fling, and turns meteoriteEnabled off.
    /// Init resets it.
    /// </summary>
    private bool _refreshPegHitThisTurn;
    /// <summary>
    /// Consumed by CheckForApplyingFirstPegHitBuff and reset by Fire, so each shot gets one true
    /// result.
    /// </summary>
    private bool _hasBuffedFirstPegHit;

    public bool meteoriteEnabled => !_refreshPegHitThisTurn;

    /// <summary>
    /// True before firing, meaning either waiting to be armed or being aimed.
    /// </summary>
    public bool available => CurrentState == FireballState.WAITING || CurrentState == FireballState.AIMING;

    /// <summary>
    /// For use with aim limiter relics. Reads the orb's aim vector BEFORE it is rotated by the aim limiter offset.
    /// </summary>
    /// <value>Prerotated aim vector</value>
    public Vector2 preRotatedAimVector => _preRotatedAimVector;

    /// <summary>
    /// Under an aim-limiter relic this holds one of four diagonals with components of plus or minus
    /// 0.5. The actual aim is this vector rotated by _aimLimiterOffsetAngle.
    /// </summary>
    private Vector2 _preRotatedAimVector;
    private float _aimLimiterOffsetAngle;

    private void Awake()
    {
        // Cached once, because TeleportTo, DisablePachinkoTrail and StartDestroy all toggle the
        // trail.
        _trailRenderer = GetComponentInChildren<TrailRenderer>();
    }

    /// <summary>
    /// Battle end and navigation both end the orb, the refresh potion triggers HandleBoardRefresh,
    /// and playfield mouse and fire-button events set the input latches. The radius here uses only
    /// the x scale.
    /// </summary>
    void OnEnable()
    {
        BattleController.OnBattleEnded += StartDestroy;
        NavOnlyController.NavigationTriggered += StartDestroy;
        BattleController.onRefreshPotionActivated += HandleBoardRefresh;
        PlayfieldMouseDetector.OnMouseClicked += MouseDownOnPlayfield;
        PlayfieldMouseDetector.OnMouseDragged += MouseDraggedOnPlayfield;
        PachinkoFireButton.OnFireButtonPressed += FireButtonPressed;
        _radius = GetComponent<CircleCollider2D>().radius * transform.localScale.x;
    }

    /// <summary>
    /// Mirrors every subscription from OnEnable. StartDestroy also removes the refresh handler
    /// early, and removing a delegate that is not subscribed has no effect in C#.
    /// </summary>
    private void OnDisable()
    {
        BattleController.OnBattleEnded -= StartDestroy;
        NavOnlyController.NavigationTriggered -= StartDestroy;
        BattleController.onRefreshPotionActivated -= HandleBoardRefresh;
        PachinkoFireButton.OnFireButtonPressed -= FireButtonPressed;
        PlayfieldMouseDetector.OnMouseClicked -= MouseDownOnPlayfield;
        PlayfieldMouseDetector.OnMouseDragged -= MouseDraggedOnPlayfield;
    }

    /// <summary>
    /// Called by spawners right after instantiation and before Start. The aim-limiter check
    /// short-circuits, so the multiball variant is only attempted when the plain aim limiter fails.
    /// </summary>
    public virtual void Init(RelicManager relicManager, Vector2 previousAimDir, PredictionManager predictionManager,
        PlayerStatusEffectController playerStatusEffectController)
    {
        // relics should be initialized BEFORE trajectory simulation on start!
        _relicManager = relicManager;
        _previousAimVector = previousAimDir;
        _predictionManager = predictionManager;
        _playerStatusEffectController = playerStatusEffectController;
        _refreshPegHitThisTurn = false;

        if (_relicManager != null)
        {
            if (_relicManager.AttemptUseRelic(RelicEffect.AIM_LIMITER) ||
                _relicManager.AttemptUseRelic(RelicEffect.AIM_LIMITER_MULTIBALL))
            {
                if (previousAimDir.magnitude < 0.01f)
                {
                    // With no usable previous aim, the default is the down-right diagonal rotated
                    // by whatever angle InitAimLimiterValues stored. That angle is 0 if
                    // InitAimLimiterValues was never called.
                    _preRotatedAimVector =
                        new Vector2(0.5f, -0.5f).MMRotate(_aimLimiterOffsetAngle);
                    _aimVector = _preRotatedAimVector;
                }
            }
        }

        // Orbs with ResetPegOnCollision are skipped. Otherwise a MorbidPachinkoBehaviour is added,
        // or an existing one has its level raised by one, so a prefab that already has morbidLevel
        // 1 ends at 2.
        if (_relicManager != null && _relicManager.RelicEffectActive(RelicEffect.ALL_ORBS_MORBID))
        {
            if (GetComponent<ResetPegOnCollision>() == null)
            {
                MorbidPachinkoBehaviour morbidPachinko = gameObject.GetComponent<MorbidPachinkoBehaviour>();
                if (morbidPachinko == null)
                {
                    gameObject.AddComponent<MorbidPachinkoBehaviour>();
                }
                else
                {
                    morbidPachinko.morbidLevel++;
                }
            }
        }

        // Adds DestroyPegsOnHit only when the orb does not already carry it.
        if (_relicManager != null && _relicManager.RelicEffectActive(RelicEffect.ALL_ORBS_DELETE_PEGS))
        {
            if (GetComponent<DestroyPegsOnHit>() == null)
            {
                gameObject.AddComponent<DestroyPegsOnHit>();
            }
        }
    }

    /// <summary>
    /// Stores the limiter rotation and keeps the previous diagonal only when it is non-zero. It
    /// must run before Init for Init's default diagonal to use this angle.
    /// </summary>
    public void InitAimLimiterValues(Vector2 previousPreModAim, float currentRotation)
    {
        _aimLimiterOffsetAngle = currentRotation;
        if (previousPreModAim.magnitude > 0.01f)
        {
            _preRotatedAimVector = previousPreModAim;
        }
    }

    public void SetRelicManager(RelicManager relicManager)
    {
        _relicManager = relicManager;
    }

    /// <summary>
    /// Restarts the dummy collision count toward MaxBounceCount.
    /// </summary>
    public void ResetBounces()
    {
        _bounceCount = 0;
    }

    void Start()
    {
        InitializeMembers();
    }

    /// <summary>
    /// Runs from Start after Init. It caches components and input, adjusts fire force, seeds the
    /// trajectory simulation and chooses the starting aim.
    /// </summary>
    public virtual void InitializeMembers()
    {
        _mainCamera = Camera.main;
        _player = ReInput.players.GetPlayer(0);
        _rigid = GetComponent<Rigidbody2D>();
        if (CurrentState == FireballState.WAITING || CurrentState == FireballState.AIMING)
        {
            if (!IsDummy)
            {
                // Real orbs hang in place with physics off until Fire turns simulation back on.
                _rigid.simulated = false;
            }
        }

        _trajectorySimulation = GetComponent<TrajectorySimulation>();
        _wallbounceAudioSource = GetComponent<AudioSource>();
        _circleCastLayerMask = LayerMask.GetMask(_layerMasksToClearWhenPoppingPegs);

        if (!IsDummy)
        {
            // A successful AttemptUseRelic doubles the force. If the relic is active but the
            // attempt fails, the force is halved instead, so the two outcomes alternate with the
            // relic's own state.
            if (_relicManager != null && _relicManager.AttemptUseRelic(RelicEffect.ALTERNATE_SHOT_POWER))
            {
                FireForce *= 2;
            }
            else if (_relicManager != null && _relicManager.RelicEffectActive(RelicEffect.ALTERNATE_SHOT_POWER))
            {
                FireForce *= 0.5f;
            }
        }

        // The simulation copies force, mass and gravity so that the previewed path matches the
        // real launch.
        _trajectorySimulation.fireForce = FireForce;
        _trajectorySimulation.mass = _rigid.mass;
        _trajectorySimulation.gravityMod = GravityScale;

        _childMultiballs = new List<PachinkoBall>();

        // adjust position to account for sub-pixel differences between dummy and non dummy on the x axis
        Vector3 temp = transform.position;
        temp.x -= .0005f;
        transform.position = temp;

        // if confused give a random aim
        if (_playerStatusEffectController != null && _playerStatusEffectController.HasEffect(StatusEffectType.Confusion))
        {
            // Confusion replaces any stored aim with a random unit direction. Otherwise a zero aim
            // falls back to straight down.
            _previousAimVector = Random.insideUnitCircle.normalized;
        }
        else if (_previousAimVector == Vector2.zero)
        {
            _previousAimVector = Vector2.down;
        }

        // Pointer input that fires without confirmation aims at the cursor immediately. All other
        // input resumes the previous aim.
        if (ControllerInputManager.IsPointerBased && !ControllerInputManager.RequireConfirmationToFire)
        {
            transform.right = _aimVector =
                (Vector2)(_mainCamera.ScreenToWorldPoint(Input.mousePosition) - transform.position).normalized;
        }
        else
        {
            transform.right = _aimVector = _previousAimVector;
        }

        _currentControllerRotateSpeed = controllerRotateSpeedBase;
    }

    public virtual void SetTrajectorySimulationRadius()
    {
        _trajectorySimulation.radius = transform.localScale.x * GetComponent<CircleCollider2D>().radius;
    }

    void LateUpdate()
    {
        DoLateUpdate();
    }

    /// <summary>
    /// Nothing updates while paused or while a blocking window is open, so aiming and in-flight
    /// checks both freeze.
    /// </summary>
    public void DoLateUpdate()
    {
        if (PauseMenu.WasPausedAtStartOfFrame)
            return;

        if (GameBlockingWindow.windowOpen)
            return;

        if (IsDummy && CurrentState != FireballState.FIRING)
        {
            // Dummies never aim and enter FIRING on their first update.
            SetFiring();
        }

        switch (CurrentState)
        {
            case FireballState.AIMING:
                // While confused, the orb spins continuously and ignores aim input, and the aim
                // simply follows the rotated transform.
                bool isConfused = _playerStatusEffectController != null && _playerStatusEffectController.HasEffect(StatusEffectType.Confusion);

                Transform orbTf = transform;

                if (isConfused)
                {
                    transform.Rotate(0, 0, confusionRotateSpeed * Time.unscaledDeltaTime);
                    _aimVector = orbTf.right;
                }
                else
                {
                    // The aim limiter snaps the aim to four diagonals. Mouse movement picks the
                    // quadrant from the cursor direction. Stick axes set each component
                    // separately, and an axis below 0.01 keeps its old sign.
                    if (_relicManager != null &&
                        (_relicManager.RelicEffectActive(RelicEffect.AIM_LIMITER) ||
                         _relicManager.RelicEffectActive(RelicEffect.AIM_LIMITER_MULTIBALL)))
                    {
                        var hModRot = _preRotatedAimVector.x;
                        var vModRot = _preRotatedAimVector.y;

                        if (!_mouseDownOnPlayfield && (ControllerInputManager.primaryInputType == InputType.Mouse ||
                            ControllerInputManager.primaryInputType == InputType.Touch) &&
                            Mathf.Abs(_player.GetAxis("MouseMove")) > 0)
                        {
                            var direction = (Vector2)(_mainCamera.ScreenToWorldPoint(Input.mousePosition) - orbTf.position)
                                .normalized;
                            // For example, a cursor direction of (-0.3, 0.9) gives the diagonal
                            // (-0.5, 0.5).
                            hModRot = direction.x < 0 ? -0.5f : 0.5f;
                            vModRot = direction.y > 0 ? 0.5f : -0.5f;
                        }
                        else if (!PeglinUI.GameBlockingWindow.windowOpen)
                        {
                            var horizontal = _player.GetAxis("Horizontal");
                            var vertical = _player.GetAxis("Vertical");


                            if (Mathf.Abs(horizontal) >= 0.01f)
                            {
                                hModRot = horizontal < 0 ? -0.5f : 0.5f;
                            }

                            if (Mathf.Abs(vertical) >= 0.01f)
                            {
                                vModRot = vertical < 0 ? -0.5f : 0.5f;
                            }
                        }

                        // Once fire is latched the aim is no longer updated, so the orb launches
                        // along the direction shown on that frame.
                        if (!_fireButtonPressed)
                        {
                            _preRotatedAimVector = new Vector2(hModRot, vModRot);
                            _aimVector = _preRotatedAimVector.MMRotate(_aimLimiterOffsetAngle);
                            _trajectorySimulation.enabled = true;
                            orbTf.right = _aimVector;
                        }
                    }
                    else
                    {
                        // Free aiming follows the cursor on mouse movement, unless confirmation is
                        // required and the button is not held.
                        if (ControllerInputManager.primaryInputType == InputType.Mouse &&
                            Mathf.Abs(_player.GetAxis("MouseMove")) > 0 &&
                            (!ControllerInputManager.RequireConfirmationToFire || PlayfieldMouseDetector.IsMouseDown))
                        {
                            _aimVector =
                                (Vector2)(_mainCamera.ScreenToWorldPoint(Input.mousePosition) - orbTf.position)
                                .normalized;
                            _trajectorySimulation.enabled = true;
                            orbTf.right = _aimVector;
                        }
                        else if (!PeglinUI.GameBlockingWindow.windowOpen)
                        {
                            var horizontal = _player.GetAxis("Horizontal");
                            var vertical = _player.GetAxis("VerticalSlow");
                            var horizontalSlow = _player.GetAxis("HorizontalSlow");

                            // Unity's Mathf.Sign returns 1 for zero, so the speed resets whenever
                            // the axis crosses from zero or positive to negative, or back.
                            if (Mathf.Abs(Mathf.Sign(_player.GetAxisPrev("Horizontal")) - Mathf.Sign(horizontal)) >
                                .02f)
                            {
                                _currentControllerRotateSpeed = 0;
                            }

                            // The slow vertical axis takes priority. Its direction is inverted
                            // when the aim points into the left half (z between 90 and 270), so
                            // the same stick push moves the aim the same vertical way on either
                            // side.
                            if (Mathf.Abs(vertical) > 0.065f)
                            {
                                float degZ = orbTf.localRotation.eulerAngles.z;
                                float cor = 1;
                                if (degZ > 90 && degZ < 270)
                                {
                                    cor = -1;
                                }

                                ApplyRotationToAimer(vertical * cor * smallMovementForce, false);
                            }
                            else if (Mathf.Abs(horizontal) > 0.065f)
                            {
                                // Held horizontal input ramps the rotation speed toward the max,
                                // and keepAccel preserves that ramp.
                                _currentControllerRotateSpeed = Mathf.MoveTowards(_currentControllerRotateSpeed,
                                    controllerRotateSpeedMax, controllerRotateRampSpeed * Time.unscaledDeltaTime);
                                ApplyRotationToAimer(horizontal * _currentControllerRotateSpeed, true);
                            }
                            else if (Mathf.Abs(horizontalSlow) > 0.065f)
                            {
                                ApplyRotationToAimer(horizontalSlow * smallMovementForce, false);
                            }
                            else
                            {
                                // With no input, the next horizontal hold starts again from the
                                // base speed.
                                _currentControllerRotateSpeed = controllerRotateSpeedBase;
                            }
                        }
                    }
                }

                // On the first aiming frame after Arm, the prediction manager is set up for this
                // orb, or for the orb a summoning-circle subclass will summon. It also gets one
                // static line per previous-path multiplier. After that the path is predicted every
                // frame.
                if (!IsDummy && _predictionManager != null)
                {
                    if (_shouldInitPrediction)
                    {
                        GameObject orb = gameObject;

                        if (this is SummoningCirclePachinkoBall summoningCirclePachinkoBall)
                        {
                            orb = summoningCirclePachinkoBall.orbToSummon;
                        }

                        _predictionManager.InitializePachinko(orb, orbTf.position);
                        MultiballOnPrevFiredPath multiballOnPrevFiredPath =
                            GetComponent<MultiballOnPrevFiredPath>();
                        if (multiballOnPrevFiredPath != null && multiballOnPrevFiredPath.multiballFireForceMultipliers
                            .Count > 0)
                        {
                            foreach (var multiballFireForceMultiplier in multiballOnPrevFiredPath
                                .multiballFireForceMultipliers)
                            {
                                // These lines use the same direction and force formula as
                                // HandleMultiballsOnFired, so the preview matches the extra orbs
                                // fired later.
                                _predictionManager.AddStaticPredictionLine(gameObject, orbTf.position,
                                    multiballOnPrevFiredPath.multiballDirection.normalized * FireForce *
                                    multiballFireForceMultiplier);
                            }
                        }

                        _shouldInitPrediction = false;
                    }

                    _predictionManager.Predict(gameObject, orbTf.position,
                        _aimVector.normalized * FireForce);
                }

                // keyboard input fires immediatly
                if (_player.GetButtonDown("Confirm") && !GameBlockingWindow.wasOpenThisFrame &&
                    !PauseMenu.WasPausedAtStartOfFrame && !BattleController.preBattlePause)
                {
                    _fireButtonPressed = true;
                }

                // A playfield click fires at once when no confirmation is required and the aim is
                // non-zero. With confirmation it only re-aims at the cursor. In both cases the
                // click latch is cleared.
                if (_mouseDownOnPlayfield && !BattleController.preBattlePause)
                {
                    if (!ControllerInputManager.RequireConfirmationToFire)
                    {
                        if (_aimVector.magnitude > .01f)
                        {
                            Fire();
                        }
                    }
                    else
                    {
                        if (!isConfused)
                        {
                            _aimVector =
                                (Vector2)(_mainCamera.ScreenToWorldPoint(Input.mousePosition) - orbTf.position)
                                .normalized;
                            _trajectorySimulation.enabled = true;
                            orbTf.right = _aimVector;
                        }
                    }

                    _mouseDownOnPlayfield = false;
                }
                else if (_fireButtonPressed && !BattleController.preBattlePause)
                {
                    Fire();
                }
                break;
            case FireballState.FIRING:
                // Hides the aim preview and turns the orb to face its velocity for the rest of the
                // flight.
                _trajectorySimulation.enabled = false;
                shotTime += Time.deltaTime;
                if (faceVelocity)
                {
                    transform.right = _rigid.velocity.normalized;
                }

                if (isBattleOrb)
                {
                    // Leaving the height range between -15 and 5.5 ends a real battle orb. The
                    // return skips the stuck check for that frame.
                    if (transform.position.y < LOST_BALL_Y_THRESHOLD ||
                        transform.position.y > LOST_BALL_Y_THRESHOLD_POS)
                    {
                        if (!IsDummy)
                        {
                            Debug.LogWarning(
                                $"Lost a ball of type: {gameObject.name}. Destroying from height: {transform.position.y}");
                            StartDestroy();
                            return;
                        }
                    }
                }
                
                // The stuck time accumulates only over consecutive slow frames; any faster frame
                // clears it. After more than 2.5 seconds the orb is ended.
                if (_rigid.velocity.magnitude < STUCK_BALL_SPEED_THRESHOLD && !IsDummy)
                {
                    _stuckTimer += Time.deltaTime;
                    if (_stuckTimer > STUCK_KILL_TIME)
                    {
                        Debug.LogWarning($"Killing stuck pachinko ball! Stuck for {_stuckTimer} seconds.");
                        StartDestroy();
                    }
                }
                else
                {
                    _stuckTimer = 0;
                    if (_rigid.velocity.magnitude > MaxSpeed)
                    {
                        // For example, a velocity of (60, 80) has magnitude 100 and is rescaled to
                        // (30, 40).
                        _rigid.velocity = _rigid.velocity.normalized * MaxSpeed;
                    }
                }

                break;
            case FireballState.WAITING:
                break;
            default:
                // AWAITING_RESULTS lands here and does nothing.
                return;
        }
    }

    void FixedUpdate()
    {
        if (CurrentState == FireballState.FIRING)
        {
            // Fixed-step counterpart of shotTime, counted only while firing.
            _fixedShotTime += Time.fixedDeltaTime;
        }
    }

    /// <summary>
    /// Rotates by zRotate degrees per second using unscaled time, so aiming is unaffected by time
    /// scale. Slow adjustments pass false and zero the ramp speed.
    /// </summary>
    private void ApplyRotationToAimer(float zRotate, bool keepAccel)
    {
        if (!keepAccel)
        {
            _currentControllerRotateSpeed = 0;
        }

        transform.Rotate(0, 0, zRotate * Time.unscaledDeltaTime);
        _aimVector = transform.right;
        _trajectorySimulation.enabled = true;
    }

    /// <summary>
    /// Fires after a delay measured in scaled time, and the shot does not raise OnShotFired.
    /// </summary>
    public void WaitAndFire(float seconds = .1f)
    {
        StartCoroutine(DelayedFire(seconds));
    }

    IEnumerator DelayedFire(float seconds)
    {
        yield return new WaitForSeconds(seconds);
        Fire(false);
    }

    /// <summary>
    /// Returns true on the first call after each Fire and false afterwards, giving one buff per
    /// shot.
    /// </summary>
    public bool CheckForApplyingFirstPegHitBuff()
    {
        if (!_hasBuffedFirstPegHit)
        {
            _hasBuffedFirstPegHit = true;
            return true;
        }

        return false;
    }

    /// <summary>
    /// The launch position is captured before any physics change so that on-fire multiballs spawn
    /// where the shot started. The latches, the ramp and the first-hit buff are all reset for the
    /// new shot.
    /// </summary>
    public virtual void Fire(bool notifyFire = true)
    {
        Vector3 firedFromPosition = transform.position;
        _previousAimVector = _aimVector;
        _currentControllerRotateSpeed = 0;
        _mouseDownOnPlayfield = false;
        _fireButtonPressed = false;
        _hasBuffedFirstPegHit = false;
        CurrentState = FireballState.FIRING;
        _rigid.simulated = true;
        _rigid.gravityScale = GravityScale;
        _rigid.AddForce(_aimVector.normalized * FireForce);
        shotTime = 0;
        _fixedShotTime = 0;
        if (_launchSound != null)
        {
            _wallbounceAudioSource.PlayOneShot(_launchSound);
        }

        if (!IsDummy && _predictionManager != null)
        {
            _predictionManager.PlayerFired();
        }

        if (notifyFire)
        {
            OnShotFired(_aimVector);
        }

        // On-fire multiballs spawn only during an active battle that is not in navigation.
        if (BattleController.BattleActive && BattleController.CurrentBattleState != BattleController.BattleState.NAVIGATION)
        {
            HandleMultiballsOnFired(firedFromPosition);
        }
    }

    /// <summary>
    /// Applies the launch force and resets shotTime, but changes no state and leaves physics
    /// enabling to the caller. Dummies reach FIRING through DoLateUpdate.
    /// </summary>
    public void FireDummy()
    {
        _rigid.gravityScale = GravityScale;
        _rigid.AddForce(_aimVector.normalized * FireForce);
        shotTime = 0;
    }

    /// <summary>
    /// Ignored during the pre-battle pause. DoLateUpdate consumes the flag.
    /// </summary>
    void MouseDownOnPlayfield()
    {
        if (!BattleController.preBattlePause)
        {
            _mouseDownOnPlayfield = true;
        }
    }

    /// <summary>
    /// Drags count as clicks only when confirmation is required, which lets the player re-aim while
    /// dragging.
    /// </summary>
    void MouseDraggedOnPlayfield()
    {
        if (ControllerInputManager.RequireConfirmationToFire && !BattleController.preBattlePause)
        {
            _mouseDownOnPlayfield = true;
        }
    }

    public void FireButtonPressed()
    {
        _fireButtonPressed = true;
    }

    /// <summary>
    /// A Destroyer trigger ends a real orb but only flags a dummy. Slime-only pegs are reported for
    /// real orbs only.
    /// </summary>
    private void OnTriggerEnter2D(Collider2D other)
    {
        if (other.GetComponent<Destroyer>() != null && !IsDummy)
        {
            StartDestroy();
        }
        else if (other.GetComponent<Destroyer>() != null && IsDummy)
        {
            HasDummyCollided = true;
        }
        else if (other.GetComponent<SlimeOnlyPeg>() != null && !IsDummy)
        {
            OnPachinkoBallSlimeOnlyPegHit?.Invoke(other.GetComponent<SlimeOnlyPeg>());
        }
    }

    /// <summary>
    /// Cached hash for the egg crack animation trigger.
    /// </summary>
    private static readonly int Crack = Animator.StringToHash("Crack");
    
    /// <summary>
    /// For dummies, the collision is counted first. With MaxBounceCount 1, the first collision
    /// flags HasDummyCollided and restarts the count. Orbs that are not firing stop here.
    /// </summary>
    private void OnCollisionEnter2D(Collision2D collision)
    {
        if (IsDummy)
        {
            if (_isColliding)
            {
                return;
            }

            _isColliding = true;

            OnPachinkoBallDummyBounce(collision.contacts[0].point, transform.position);
            _bounceCount++;
            if (_bounceCount >= MaxBounceCount)
            {
                _bounceCount = 0;
                HasDummyCollided = true;
            }
        }

        if (CurrentState != FireballState.FIRING)
        {
            return;
        }

        var isSlimePeg = false;
        if (collision.collider.CompareTag("Wall") && !IsDummy)
        {
            // For example, speed 3.5 gives 3.5 / 17.5 = 0.2.
            float volume = Mathf.Clamp(_rigid.velocity.magnitude / WALL_BOUNCE_AUDIO_MAX_VELO, 0.05f, 0.65f);
            OnPachinkoWallBounceAudio(volume);
            OnPachinkoBallWallBounce(transform.position);
        }
        else if (collision.collider.CompareTag("Bouncer") && !IsDummy)
        {
            float volume = Mathf.Clamp(_rigid.velocity.magnitude / WALL_BOUNCE_AUDIO_MAX_VELO, 0.05f, 0.65f);
            OnPachinkoWallBounceAudio(volume);
            OnPachinkoBallBouncerBounce(transform.position);
        }
        else if (collision.collider.CompareTag("Peg") || collision.collider.CompareTag("Bomb"))
        {
            // Looked up on the parent because the collider can sit on a child of the peg or bomb.
            var peg = collision.collider.GetComponentInParent<Peg>();
            var bomb = collision.collider.GetComponentInParent<Bomb>();

            if (peg != null)
            {
                LongPeg longPeg = peg as LongPeg;
                // A LongPeg that has already registered its hit returns early, which also skips
                // multiball spawning and the egg handling below.
                if (longPeg != null && longPeg.hit)
                {
                    return;
                }

                if (!IsDummy)
                {
                    OnPachinkoBallPegHit?.Invoke(peg);
                }

                isSlimePeg = peg.slimeType != Peg.SlimeType.None;

                if (peg.slimeType == Peg.SlimeType.Web)
                {
                    // Web slime keeps 40 percent of the orb's speed.
                    _rigid.velocity *= 0.4f;
                }

                if (peg.pegType == Peg.PegType.CRIT && _relicManager != null &&
                    _relicManager.RelicEffectActive(RelicEffect.CRIT_PIT))
                {
                    // With the crit pit relic, a crit peg makes the orb heavy, high-drag and
                    // strongly pulled by gravity, and sends it straight down at 2 units per
                    // second.
                    _rigid.mass = 20;
                    _rigid.drag = 2;
                    _rigid.gravityScale = 4.2f;
                    _rigid.velocity = Vector3.down * 2;
                }
            }

            // Runs for both real and dummy orbs on any peg or bomb contact. The helper excludes
            // dummies only from some of its spawn types.
            HandleSpawningMultiballs(collision, peg, bomb);
        }

        // An egg orb ends on any firing collision, including walls, except slime pegs and bombs.
        // The renderer is re-enabled after StartDestroy hid it so the crack animation shows, and
        // the trail is cut 0.4 seconds later.
        if (GetComponent<Battle.Pachinko.EggPachinko>() && !isSlimePeg)
        {
            if (collision.collider.GetComponentInParent<Bomb>() != null)
            {
                return;
            }

            if (!IsDummy)
            {
                StartDestroy();
                _renderer.enabled = true;
                GetComponentInChildren<Animator>().SetTrigger(Crack);
                StartCoroutine(DisablePachinkoTrail());

                LongPeg longPeg = collision.collider.GetComponent<LongPeg>();
                if (longPeg != null)
                {
                    // A LongPeg hit by an egg orb has its hit ended at the end of the frame.
                    StartCoroutine(ManuallyDisableLongPegHit(longPeg));
                }

                OnPachinkoBallPermanentDestruction?.Invoke(gameObject);
            }
            else
            {
                HasDummyCollided = true;
            }
        }
    }

    /// <summary>
    /// Gathers new orbs from three sources: multiball level, the squirrel relic and gold
    /// conversion. Only the first two are flung. The gold orb is placed at the converted peg's
    /// center instead.
    /// </summary>
    private void HandleSpawningMultiballs(Collision2D collision, Peg hitPeg, Bomb potentialBomb)
    {
        List<GameObject> newMultiballs = new List<GameObject>();

        if (multiballLevel > 0 && collision.contacts.Length != 0 && !IsDummy)
        {
            multiballLevel--;
            GameObject multiballToSpawn = gameObject;

            var multiballPrefabOverridePool = GetComponent<MultiballPrefabOverridePool>();
            bool hasPrefabPool = multiballPrefabOverridePool != null;

            if (hasPrefabPool)
            {
                multiballToSpawn = multiballPrefabOverridePool.GetMultiballGameobject();
            }

            var spawnedMultiball = SpawnMultiball(multiballToSpawn, collision, true);

            if (hasPrefabPool)
            {
                multiballPrefabOverridePool.AddCopyOfComponentToOrb(spawnedMultiball);
            }

            newMultiballs.Add(spawnedMultiball);
        }

        if (!IsDummy && _relicManager != null &&
            _relicManager.RelicEffectActive(Relics.RelicEffect.CREATE_SQUIRRELS_ON_PEGS_HIT) &&
            BattleController.BattleActive && BattleController.CurrentBattleState != BattleController.BattleState.NAVIGATION)
        {
            // Every real peg hit in an active battle counts down. When the count reaches zero and
            // the relic can be used, a squirrel orb spawns and the counter restarts at 30.
            _relicManager.currentHitsNeededToSpawnSquirrel--;
            if (_relicManager.currentHitsNeededToSpawnSquirrel <= 0 &&
                _relicManager.AttemptUseRelic(Relics.RelicEffect.CREATE_SQUIRRELS_ON_PEGS_HIT))
            {
                _relicManager.currentHitsNeededToSpawnSquirrel = 30;
                GameObject newSquirrelball = SpawnMultiball(_relicManager.squirrelball, collision, false);
                newMultiballs.Add(newSquirrelball);
            }
        }

        var convertPegsToGold = GetComponent<ConvertPegsToGold>();
        if (convertPegsToGold != null && convertPegsToGold.convertPeg != null)
        {
            var pos = convertPegsToGold.convertPeg.GetCenterOfPeg();
            convertPegsToGold.convertPeg.CollectExtraCoins(convertPegsToGold.extraCoinsOnConversion);
            convertPegsToGold.convertPeg.convertedToGold = true;
            convertPegsToGold.convertPeg = null;

            var goldenPachinko =
                SpawnMultiball(convertPegsToGold.goldPegPrefab, collision, false);
            goldenPachinko.transform.position = pos;
        }

        if (newMultiballs.Count > 0)
        {
            //give multiball some directional velocity
            Vector3 perpVec = Vector2.Perpendicular(transform.right).normalized;
            //to make sure we don't accidentally shoot it straight backwards
            if (perpVec.y < 0)
            {
                perpVec *= -1;
            }

            float totalForce = 0f;
            foreach (var contactForce in collision.contacts)
            {
                totalForce += contactForce.normalImpulse;
            }

            // Dividing the summed contact impulses by the fixed step converts them into a force.
            // For example, 0.2 / 0.02 gives 10, and after MultiballForceMod 0.65 that becomes 6.5.
            totalForce /= Time.fixedDeltaTime;

            //add extra force based on if bomb or not
            if (hitPeg is RegularPeg && !_refreshPegHitThisTurn && _relicManager != null &&
                _relicManager.RelicEffectActive(RelicEffect.BOMB_FORCE_ALWAYS))
            {
                var regularPeg = hitPeg as RegularPeg;
                totalForce += regularPeg.bombRelicFlingForce;
            }
            else if (potentialBomb != null && potentialBomb.ShouldExplode())
            {
                totalForce += collision.collider.GetComponent<Bomb>().bombFlingForce;
            }

            var aimVec = transform.right.normalized;

            float numMultiballs = newMultiballs.Count;

            //spawn multiballs to the left, right, etc.
            for (int i = 0; i < newMultiballs.Count; i++)
            {
                // Fractions run 0, 1/n and so on, never reaching 1. With two orbs, the first goes
                // along the upward perpendicular and the second halfway toward the current
                // heading.
                var percentOfSpread = i / numMultiballs;
                var newAimVec = Vector3.Slerp(perpVec, aimVec, percentOfSpread).normalized;
                Vector2 postForceMod = newAimVec * (totalForce * MultiballForceMod);
                newMultiballs[i].GetComponent<Rigidbody2D>().AddForce(postForceMod);
            }
        }
    }

    /// <summary>
    /// Spawns a child at the contact point, offset 0.58 along the upward perpendicular. In battle
    /// the x position is pulled to ±7.75 when it is outside the bounds, and y is capped to 4 when
    /// it is above 4.5.
    /// </summary>
    private GameObject SpawnMultiball(GameObject multiballGameObject, Collision2D collision,
        bool copyOverMultiballLevel)
    {
        Vector3 perpVecWhenHit = Vector2.Perpendicular(transform.right).normalized;
        if (perpVecWhenHit.y < 0)
        {
            perpVecWhenHit *= -1;
        }

        Vector2 spawnPos = collision.contacts[0].point + (Vector2)perpVecWhenHit * .58f;

        if (BattleController.BattleActive)
        {
            if (spawnPos.x > StaticGameData.battleXBounds.y)
            {
                spawnPos = new Vector2(7.75f, spawnPos.y);
            }
            else if (spawnPos.x < StaticGameData.battleXBounds.x)
            {
                spawnPos = new Vector2(-7.75f, spawnPos.y);
            }

            if (spawnPos.y > 4.5f)
            {
                spawnPos = new Vector2(spawnPos.x, 4);
            }
        }
        
        var squirrel = GameObject.Instantiate(multiballGameObject, spawnPos, transform.rotation);

        PachinkoBall multiballScript = squirrel.GetComponent<PachinkoBall>();
        multiballScript.Init(_relicManager, _aimVector, _predictionManager, _playerStatusEffectController);
        // Copied after Init because Init resets this flag.
        multiballScript._refreshPegHitThisTurn = _refreshPegHitThisTurn;
        Rigidbody2D rb = squirrel.GetComponent<Rigidbody2D>();
        rb.simulated = true;
        rb.gravityScale = multiballScript.GravityScale;
        if (copyOverMultiballLevel)
        {
            // Only multiball-level copies inherit the level, which is already decremented, so the
            // chain ends.
            multiballScript.multiballLevel = multiballLevel;
        }

        //Check for ice orb multiball sprite
        NewSpritesForMultiballs multiballSprites;
        if (TryGetComponent(out multiballSprites))
        {
            // With NewSpritesForMultiballs present, both the parent and the child switch to the
            // two child sprites.
            _renderer.sprite = multiballSprites.multiballChildSprite1;
            multiballScript._renderer.sprite = multiballSprites.multiballChildSprite2;
        }

        multiballScript.SetFiring();

        IceOrbPachinko iop = squirrel.GetComponent<IceOrbPachinko>();
        if (iop != null)
        {
            // A spawned ice orb has its IceOrbPachinko disabled and takes the parent's current
            // sprite.
            iop.enabled = false;
            iop.GetComponentInChildren<SpriteRenderer>().sprite = this.sprite;
        }

        _childMultiballs.Add(multiballScript);
        OnAdditionalPachinkoBallCreated();
        return squirrel;
    }

    /// <summary>
    /// With AIM_LIMITER_MULTIBALL usable, one copy is fired straight opposite the aim.
    /// MultiballOnPrevFiredPath adds one copy per multiplier along its stored direction from the
    /// launch position.
    /// </summary>
    protected void HandleMultiballsOnFired(Vector3 fireFromPosition)
    {
        if (_relicManager != null &&
            _relicManager.AttemptUseRelic(RelicEffect.AIM_LIMITER_MULTIBALL))
        {
            SpawnOnFiredMultiball(gameObject, transform.position, _aimVector.normalized * -FireForce);
        }

        MultiballOnPrevFiredPath multiballOnPrevFiredPath = GetComponent<MultiballOnPrevFiredPath>();
        if (multiballOnPrevFiredPath != null && multiballOnPrevFiredPath.multiballFireForceMultipliers.Count > 0)
        {
            foreach (var multiballFireForceMultiplier in multiballOnPrevFiredPath.multiballFireForceMultipliers)
            {
                Vector2 spawnMultiballFireForce =
                    multiballOnPrevFiredPath.multiballDirection.normalized * FireForce *
                    multiballFireForceMultiplier;
                SpawnOnFiredMultiball(gameObject, fireFromPosition, spawnMultiballFireForce);
            }
        }
    }

    /// <summary>
    /// Overridable spawn hook that raises the created event itself before spawning.
    /// </summary>
    protected virtual void SpawnOnFiredMultiball(GameObject gameObject, Vector3 fireFromPosition,
        Vector2 multiballFireForce)
    {
        OnAdditionalPachinkoBallCreated();
        SpawnMultiballFromLocation(gameObject, fireFromPosition, multiballFireForce);
    }

    /// <summary>
    /// Spawns a fired copy with the preview disabled and the previous aim passed to Init. A custom
    /// attack sets the level from the matryoshka relic plus the prefab's Multiball level. Otherwise
    /// both the attack and the level are taken from the prefab.
    /// </summary>
    public GameObject SpawnMultiballFromLocation(GameObject multiballGameObject, Vector3 fireFromPosition, Vector2 fireForce,
        Attack customAttack = null, bool callCreatedDelegate = false)
    {
        if (callCreatedDelegate)
        {
            OnAdditionalPachinkoBallCreated();
        }

        var multiball = GameObject.Instantiate(multiballGameObject.gameObject, fireFromPosition, Quaternion.identity);
        PachinkoBall multiballScript = multiball.GetComponent<PachinkoBall>();
        multiball.GetComponent<TrajectorySimulation>().enabled = false;
        multiballScript.Init(_relicManager, _previousAimVector, _predictionManager, _playerStatusEffectController);

        if (customAttack != null)
        {
            int customLevel = _relicManager.RelicEffectActive(RelicEffect.MATRYOSHKA) ? _relicManager.MATRYOSHKA_MULTIBALL_LEVEL : 0;
            Multiball multiballComp = multiballGameObject.GetComponent<Multiball>();
            if (multiballComp != null)
            {
                customLevel += multiballComp.multiballLevel;
            }
            multiballScript.multiballLevel = customLevel;
        }
        else
        {
            customAttack = multiballGameObject.GetComponent<Attack>();
            multiballScript.multiballLevel = multiballGameObject.GetComponent<PachinkoBall>().multiballLevel;
        }

        if (multiballScript.TryGetComponent(out Attack orbAttackScript))
        {
            // The clone's Attack copies its values from the chosen attack, custom or from the
            // prefab.
            orbAttackScript.CopyValuesFromDeckAttack(customAttack);
        }
        
        var multiballGemSt = multiballGameObject.GetComponent<UnlimitedUpgrades>();
        if (multiballGemSt != null)
        {
            // Carries the prefab's upgrade count over to the clone.
            multiball.GetComponent<UnlimitedUpgrades>().timesUpgraded = multiballGemSt.timesUpgraded;
        }

        ResolveMagnetBehavior(multiball);

        Rigidbody2D multiballRigidBody = multiball.GetComponent<Rigidbody2D>();
        multiballRigidBody.simulated = true;
        multiballRigidBody.gravityScale = multiballScript.GravityScale;
        multiballRigidBody.AddForce(fireForce);
        multiballScript.SetFiring();
        _childMultiballs.Add(multiballScript);

        return multiball;
    }

    /// <summary>
    /// With PEG_MAGNET active, the orb ends with a MagnetBehavior initialized to 4 and 8, adding
    /// one if needed. Without the relic, an existing magnet is initialized to 0 and 0.
    /// </summary>
    private void ResolveMagnetBehavior(GameObject orb)
    {
        MagnetBehavior orbMagnet = orb.GetComponent<MagnetBehavior>();
        if (_relicManager.RelicEffectActive(RelicEffect.PEG_MAGNET) && orbMagnet == null)
        {
            MagnetBehavior mb = orb.AddComponent<MagnetBehavior>();
            mb.Initialize(4, 8);
            return;
        }

        if (_relicManager.RelicEffectActive(RelicEffect.PEG_MAGNET) && orbMagnet != null)
        {
            orbMagnet.Initialize(4, 8);
            return;
        }

        if (orbMagnet != null)
        {
            orbMagnet.Initialize(0, 0);
            return;
        }
    }

    /// <summary>
    /// Depth-first: each child destroys its own descendants before its object is destroyed.
    /// </summary>
    public void DestroyMultiballs()
    {
        if (_childMultiballs != null && _childMultiballs.Count > 0)
        {
            foreach (var child in _childMultiballs)
            {
                child.DestroyMultiballs();
                Object.Destroy(child.gameObject);
            }
        }
    }

    /// <summary>
    /// Activates every peg under a real orb's circle. Each peg's overlapActivationsThisShot counter
    /// caps this at 10 activations per shot.
    /// </summary>
    void ClearOverlappingPegs()
    {
        if (IsDummy)
        {
            return;
        }

        Collider2D[] pegColliders = Physics2D.OverlapCircleAll(transform.position, _radius, _circleCastLayerMask);
        for (int i = 0; i < pegColliders.Length; i++)
        {
            if (pegColliders[i] != null)
            {
                Peg peg = pegColliders[i].GetComponent<Peg>();
                if (peg != null && peg.overlapActivationsThisShot < 10)
                {
                    peg.PegActivated(true, true);
                    peg.overlapActivationsThisShot++;
                }
            }
        }
    }

    /// <summary>
    /// Stops emitting, moves the orb and clears the trail so no streak is drawn across the jump,
    /// then resumes emitting on the next frame.
    /// </summary>
    public void TeleportTo(Vector3 position)
    {
        _trailRenderer.emitting = false;
        transform.position = position;
        _trailRenderer.Clear();
        StartCoroutine(WaitAndEnablePachinkoTrailEmit());
    }

    IEnumerator DisablePachinkoTrail()
    {
        yield return new WaitForSeconds(0.4f);
        _trailRenderer.enabled = false;
    }

    IEnumerator WaitAndEnablePachinkoTrailEmit()
    {
        yield return null;
        _trailRenderer.emitting = true;
    }

    private IEnumerator ManuallyDisableLongPegHit(LongPeg longpeg)
    {
        yield return WaitObjectAllocator.waitForEndOfFrame;
        longpeg.ManuallyEndHit();
    }

    /// <summary>
    /// Only dummies use this, to allow the next collision to be counted.
    /// </summary>
    private void OnCollisionExit2D(Collision2D collision)
    {
        if (_isColliding && IsDummy)
        {
            _isColliding = false;
        }
    }

    /// <summary>
    /// Freezes and hides the orb and disables its collider without destroying the object. Real orbs
    /// report their destruction and request a board refresh if they carry
    /// RefreshBoardOnPachinkoExit. The move to AWAITING_RESULTS stops all per-frame handling.
    /// </summary>
    public void StartDestroy()
    {
        _rigid.gravityScale = 0;
        _rigid.velocity = Vector3.zero;
        CurrentState = FireballState.AWAITING_RESULTS;
        _renderer.enabled = false;
        GetComponent<Collider2D>().enabled = false;
        LineRenderer lr = GetComponentInChildren<LineRenderer>();
        if (lr != null)
        {
            lr.gameObject.SetActive(false);
        }

        if (_trailRenderer != null)
        {
            _trailRenderer.enabled = false;
        }

        if (!IsDummy)
        {
            OnPachinkoBallDestroyed(this);

            var refreshBoardAction = GetComponent<RefreshBoardOnPachinkoExit>();
            if (refreshBoardAction != null)
            {
                refreshBoardAction.RequestRefresh();
            }
        }

        BattleController.onRefreshPotionActivated -= HandleBoardRefresh;
    }

    /// <summary>
    /// A refresh while in flight marks the shot and immediately activates any pegs now under the
    /// orb.
    /// </summary>
    private void HandleBoardRefresh()
    {
        if (IsFiring())
        {
            _refreshPegHitThisTurn = true;
            ClearOverlappingPegs();
        }
    }

    /// <summary>
    /// Only a waiting orb can be armed. Arming snapshots the pegs for prediction, shows the line
    /// renderer and schedules the one-time prediction setup.
    /// </summary>
    public void Arm()
    {
        if (CurrentState == FireballState.WAITING)
        {
            OnPachinkoBallArmed?.Invoke();
            CurrentState = FireballState.AIMING;
            _predictionManager.CopyAllPegs();
            _predictionManager.SetLineRendererStatus(true);
            _shouldInitPrediction = true;
        }
    }

    public void SetFiring()
    {
        CurrentState = FireballState.FIRING;
    }

    public bool IsFiring()
    {
        return CurrentState == FireballState.FIRING;
    }

    public bool IsAiming()
    {
        return CurrentState == FireballState.AIMING;
    }

    public bool IsAwaitingResults()
    {
        return CurrentState == FireballState.AWAITING_RESULTS;
    }

    /// <summary>
    /// States advance in declaration order, through Arm, Fire and StartDestroy, although SetFiring
    /// can jump straight to FIRING.
    /// </summary>
    public enum FireballState
    {
        WAITING,
        AIMING,
        FIRING,
        AWAITING_RESULTS
    }
}
