using Battle.Attacks;
using Battle.Enemies;
using Battle.Enemies.Attacks;
using Battle.Enemies.Behaviours;
using Battle.Enemies.Polish;
using Battle.Enemies.StatusEffects;
using Battle.EnemyBehaviours;
using Battle.StatusEffects;
using Cruciball;
using DG.Tweening;
using Loading;
using MoreMountains.Tools;
using NaughtyAttributes;
using Peglin.Achievements;
using Peglin.ClassSystem;
using PeglinUtils.Locators;
using Relics;
using Saving;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UI;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Application = UnityEngine.Device.Application;

namespace Battle{
    namespace Enemies{
        /// <summary>
        /// Initialize reads the Animator and AudioSource with GetComponent, so both are forced onto
        /// any object carrying this component.
        /// </summary>
        [RequireComponent (typeof (Animator))]
        [RequireComponent (typeof (AudioSource))]
        public class Enemy : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler{
            /* ----------------------- Properties ----------------------- */
            [Flags]
            public enum EnemyType{
                /// <summary>
                /// Each named member except None takes its own bit, so one enemy can carry several
                /// types (Slime | Boss is 1 | 128 = 129) and code tests them with HasFlag. None is
                /// zero, so HasFlag(EnemyType.None) is true for every value.
                /// </summary>
                None = 0,
                Slime = (1 << 0),
                Plant = (1 << 1),
                Humanoid = (1 << 2),
                Flying = (1 << 3),
                Material = (1 << 4),
                Beast = (1 << 5),
                /// <summary>
                /// Initialize checks Miniboss and Boss to decide whether _cruciballManager grants
                /// the improved starting health.
                /// </summary>
                Miniboss = (1 << 6),
                Boss = (1 << 7),
                Eldritch = (1 << 8),
                Minion = (1 << 9)
            }
            /// <summary>
            /// Upper bound in seconds, summed from Time.deltaTime, for the waits in RangedAttack
            /// and PlayDamagedAnimation; in the latter one shared timer covers both the animation
            /// wait and the audio wait.
            /// </summary>
            const float DEATH_ANIM_TIMEOUT = 3.0f;
            public bool CleanupHasFinished { get; protected set; } = true;

            /// <summary>
            /// Set to maxHealth in Initialize. Damage and Heal clamp it to the range 0 to
            /// maxHealth, and a value of 0 or less makes Damage, Heal and Attack return at once.
            /// </summary>
            [HideInInspector] public float CurrentHealth = 100f;
            /// <summary>
            /// Damage and Heal store the value held just before their change here.
            /// </summary>
            float _previousHealth = 100f;
            /// <summary>
            /// Fixed once in Initialize from StartingHealth or StartingHealthFirstCruciball, then
            /// possibly randomised by a relic; all clamps and health-bar ratios divide by it.
            /// </summary>
            float _maxHealth = 100f;
            public float maxHealth => _maxHealth;
            public virtual bool CanBeHealed => true;
            public float StartingHealth = 100f;
            /// <summary>
            /// Used in place of StartingHealth when _cruciballManager.EnemyShouldUseImprovedHealth
            /// returns true for this enemy's Boss and Miniboss flags.
            /// </summary>
            public float StartingHealthFirstCruciball = 150f;
            /// <summary>
            /// Base hit values: melee and ranged attacks add the current Strength intensity from
            /// GetDamageBuff, so 5 melee with Strength 3 deals 8.
            /// </summary>
            public float DamagePerMeleeAttack = 5f;
            public float DamagePerRangedAttack = 2f;

            public int AttackRange = 1;
            [Tooltip("How many tiles should this enemy try to move?")]
            public int defaultMovement = 1;
            [Tooltip("How far can this enemy move if it needs to squeeze past a non-moving enemy?")]
            public int MaxMovement = 2;
            /// <summary>
            /// Attack checks this only after the charge logic and alternate actions, so a false
            /// value still lets the enemy charge and run alternate actions.
            /// </summary>
            public bool canAttack = true;

            [Tooltip("Allow this unit to take different amounts of damage from projectile attacks")]
            public float projectileAttackDamageMod = 1f;
            [Tooltip("Allow this unit to take different amounts of damage from targeted/spell attacks")]
            public float spellAttackDamageMod = 1f;
            [Tooltip("Allow this unit to take different amounts of damage from Bomb AoE damage")]
            public float bombDamageMod = 1f;
            
            public enum AnimationTypes{
                DAMAGED,
                STANCE_CHANGE,
                MOVEMENT,
                MELEE_ATTACK,
                LOOT_DROP
            }

            /// <summary>
            /// Damage only checks for the exact-kill achievement when the source is
            /// ProjectileAttack, TargetedAttack or AOE; the value is also handed on to
            /// PlayDamagedAnimation.
            /// </summary>
            public enum EnemyDamageSource{
                Unspecified,
                ProjectileAttack,
                TargetedAttack,
                AOE,
                RelicChip,
                StatusEffect
            }

            /* ----------------------- Events ----------------------- */
            public delegate void EnemyClicked(Enemy enemy);
            public delegate void BuffAllEnemies(int buffAmount);
            public delegate void BuffAllEnemiesMultiple(StatusEffect[] effects);
            public delegate void HealEnemies(float healAmount);
            public delegate void DamageAllEnemies(float damageAmount);
            public delegate void EnemyAttacked(float damage, bool melee, Enemy enemy, PlayerHealthController.DamageSource source = PlayerHealthController.DamageSource.ENEMY_ATTACK);
            public delegate void EnemyDestroyed(Enemy enemy);
            public delegate void EnemyDamaged(Enemy enemy, float damage = 0);
            public delegate void EnemyMissEvent(float damage);
            public delegate void EnemySpawned(Enemy enemy);
            public delegate void MouseHoverEnemy();
            public delegate void EnemyStatusEffectAction(StatusEffect statusEffect);
            public delegate void EnemyDataEvent(string locKey);
            protected delegate void MeleeAttackFinished();

            /// <summary>
            /// Static channels shared by every Enemy. Subscriptions made in OnEnable mean a
            /// broadcast such as OnAllEnemiesBuffed also reaches the enemy that raised it.
            /// OnEnemyDestroyed is raised when a death sequence completes or from ForceDestruction.
            /// </summary>
            public static EnemyDestroyed OnEnemyDestroyed;
            /// <summary>
            /// Raised with the damage dealt and whether it was melee; a blind miss sends 0.
            /// OnDisable also raises it for a projectile still in flight.
            /// </summary>
            public static EnemyAttacked OnEnemyAttack;
            public static EnemyDamaged OnEnemyDamaged;
            public static EnemySpawned OnEnemySpawned;
            public static EnemyClicked OnEnemyClicked;
            public static HealEnemies OnEnemiesHealed;
            public static BuffAllEnemies OnAllEnemiesBuffed;
            public static BuffAllEnemiesMultiple OnAllEnemiesMultiBuff;
            public static DamageAllEnemies OnAllEnemiesDamaged;
            public static MouseHoverEnemy OnMouseHoverEnterEnemy;
            public static MouseHoverEnemy OnMouseHoverExitEnemy;
            /// <summary>
            /// Raised by ApplyStatusEffect for every debuff that passes the immunity check, after
            /// any relic bonus, whether the stack is new or merged.
            /// </summary>
            public static EnemyStatusEffectAction OnNegativeStatusEffectAdded;
            /// <summary>
            /// After a death with loot data, PlayDamagedAnimation raises exactly one of these three
            /// events for its single roll: card drop, loot drop, or OnEnemyKilled when nothing
            /// drops.
            /// </summary>
            public static EnemyDataEvent OnEnemyKilled;
            public static EnemyDataEvent OnEnemyCardDropped;
            public static EnemyDataEvent OnEnemyLootDropped;

            /// <summary>
            /// Starts as an empty lambda, so MissFromBlind can raise it without a listener being
            /// present.
            /// </summary>
            public EnemyMissEvent OnEnemyMissed = (damage) => { };
            /// <summary>
            /// Static and shared by every enemy: each surviving melee attacker raises it after
            /// ending its action.
            /// </summary>
            protected static MeleeAttackFinished OnMeleeAttackFinished;
            
            /* ---------------------- Components ---------------------- */
            [HeaderAttribute("References")]
            [SerializeField] protected Cruciball.CruciballManager _cruciballManager;

            /// <summary>
            /// If this is left unassigned, Initialize treats the enemy as using a boss health bar
            /// and takes one from the object tagged BossHealthBar.
            /// </summary>
            public GameObject HealthBarObj;
            /// <summary>
            /// A positive value selects that boss bar directly; 0 uses currentBossIconIndex
            /// instead. A value of 1 also hides the upcoming-enemy view.
            /// </summary>
            public int BossHealthBarIndex;
            /// <summary>
            /// Found under HealthBarObj in Initialize; UpdateHealthBar does nothing while it is
            /// null.
            /// </summary>
            private UpdateSlider HealthBarBarSprite;

            /// <summary>
            /// Default prefab for SimpleProjectileAttack when no override is passed; the offset is
            /// added to the spawn position and also passed to Projectile.Fire.
            /// </summary>
            public GameObject Projectile;
            public Vector3 ProjectileStartOffset;

            [Tooltip ("Used by certain things like upcoming enemy previews. Maybe bestiary in the future.")]
            public Sprite DefaultInfoSprite;
            /// <summary>
            /// Reads the SpriteRenderer on every access instead of caching it.
            /// </summary>
            public Color DefaultInfoSpriteColor => GetComponent<SpriteRenderer>().color;

            /* ------------------------ Fields ------------------------ */
            [HeaderAttribute("Enemy Properties")]
            public string locKey;
            /// <summary>
            /// Drawn with NaughtyAttributes' EnumFlags so several EnemyType bits can be ticked at
            /// once.
            /// </summary>
            [EnumFlags]
            public EnemyType enemyTypes = EnemyType.None;
            /// <summary>
            /// When set, a surviving melee attacker deals itself maxHealth damage after its
            /// animation, with sourceIsPlayer false so the loss stays out of run stats.
            /// </summary>
            public bool destroyAfterAttack = false;
            /// <summary>
            /// Busy flag set by MeleeAttack, RangedAttack, PlayDamagedAnimation and
            /// PlayThornedAnimation and cleared by EndAction; the attack coroutines wait on it so
            /// that animations do not overlap.
            /// </summary>
            [ReadOnly]
            public bool CurrentlyActing = false;
            /// <summary>
            /// Decides whether death splash damage looks at the FLYING or the GROUND slot row.
            /// </summary>
            public bool IsFlying = false;
            [Tooltip ("Related to teleport enemies.")]
            public bool FreeMovement = false;
            /// <summary>
            /// With AttackChargeLength 2, Attack only charges on two turns (currentChargeTime 0→1,
            /// then 1→2) and resets to 0 and attacks on the third.
            /// </summary>
            [Tooltip ("Takes X turns to attack.")]
            public int AttackChargeLength = 0;
            /// <summary>
            /// A value above 0 at spawn makes Start show the charge animation and count one more
            /// turn.
            /// </summary>
            public int currentChargeTime = 0;

            /// <summary>
            /// Sent to the player through PlayerStatusEffectController on a landed melee hit that
            /// was not dodged. Its Length is read directly, so the serialized array is expected to
            /// exist.
            /// </summary>
            [SerializeField] protected StatusEffect[] _meleeAppliedStatusEffects;
            protected StatusEffect _applyStatWhenProjectileAttacked;
            /// <summary>
            /// Each projectile hit builds a new StatusEffect from this template, so
            /// ApplyStatusEffect stores or merges that new object and never the field's own
            /// instance.
            /// </summary>
            public StatusEffect applyStatWhenProjectileAttacked { get => _applyStatWhenProjectileAttacked; set => _applyStatWhenProjectileAttacked = value; }
            protected StatusEffect _applyStatWhenTargetedAttacked;
            public StatusEffect applyStatWhenTargetedAttacked { get => _applyStatWhenTargetedAttacked; set => _applyStatWhenTargetedAttacked = value; }
            /// <summary>
            /// Any type listed here makes ApplyStatusEffect return before relic bonuses, events or
            /// stats tracking.
            /// </summary>
            [SerializeField] protected StatusEffectImmunity _statusEffectImmunities;

            [Tooltip ("Can this unit move to try and melee attack or should it just stand and shoot?")]
            public bool IsOnlyRanged = false;
            [Tooltip ("Should this unit move up to melee range or is it preferred or equal to stay ranged?")]
            public bool RangeOverMelee = false;
            [Tooltip ("Override for enemies that can move up to Peglin but should use their ranged attack as a melee attack.")]
            public bool useRangedAttackForMelee = false;
            [Tooltip ("Enemies with this property must be targeted before anything else.")]
            public bool targetLock = false;
            public bool targetByDefault = false;
            public bool untargetable = false;
            public bool ignoreForVictoryCheck = false;
            public bool ignoreAutoTarget;

            /// <summary>
            /// Reset just after the melee trigger is set and raised again by
            /// MeleeAttackMadeContact; MeleeAttack waits for it or for the clip length, whichever
            /// comes first.
            /// </summary>
            protected bool _meleeAttackMadeContact = false;

            
            protected Animator _anim;
            private SpriteRenderer _renderer;
            /// <summary>
            /// Raised only by PlaySpawningAnimation; filled through RegisterOnSpawnAnimationEnd.
            /// </summary>
            protected System.Action _cbOnSpawnAnimationEnd;
            /// <summary>
            /// Raised with this enemy at the very end of PlayDamagedAnimation, after any death and
            /// loot handling.
            /// </summary>
            protected System.Action<Enemy> _cbOnDamagedAnimationEnd;
            
            [HeaderAttribute("UI Elements")]
            [SerializeField] TMPro.TextMeshProUGUI _healthText;
            [SerializeField] protected OneShotAnimation _vineAnimation;
            /// <summary>
            /// Activated by every successful Heal, if present.
            /// </summary>
            private HealAnimLocator _healAnim;
            private Canvas _enemyUICanvas;
            protected TargetingUI _targetingUI;
            /// <summary>
            /// Captured in OnEnable so that a shake from ShakeLockedTargetUI can always return the
            /// marker to where it started.
            /// </summary>
            private Vector3 _targetingUIInitialPosition;
            [Tooltip ("For boss enemies, allow us to override the skull icon on the healthbar.")]
            [SerializeField] Sprite _bossHealthBarOverrideIcon;
            [SerializeField] Color _healTextColor = Color.green;
            [SerializeField] Color _bossHealthBarOverrideColor = Color.white;
            protected FloatingText _floatingText;
            protected StatusEffectIconManager _statusEffectUI;

            
            [HeaderAttribute("ScreenShake")]
            public float screenShakeDurationMin = 0.7f;
            public float screenShakeDurationMax = 1.1f;

            public float screenShakeIntensityBase = 1.0f;
            public float screenShakeIntensityMax = 2.5f;

            [Tooltip ("What damage base should be used as a reference to determine the screenshake intensity(300 damage is a ton against a slime but little against the demon wall, for example)")]
            public float screenShakeIntensityReference = 350f;

            [HeaderAttribute("Audio")]
            [SerializeField] protected EnemySfx _enemySfx;
            /// <summary>
            /// FIFO of pending animations: MeleeAttack waits until its own MELEE_ATTACK entry
            /// reaches the head. Each finished melee, damage or loot animation dequeues the head
            /// entry, not a specific one.
            /// </summary>
            public Queue<AnimationTypes> queuedAnimations = new Queue<AnimationTypes>();
            protected AudioSource _audioSource;
            [Space]
            [HideInInspector] public float brambleDamage = 8f;

            [HeaderAttribute("Attack Data")]
            [SerializeField] protected EnemyAttack _enemyAttack;

            protected EnemyManager _enemyManager;
            protected Relics.RelicManager _relicManager;
            protected Camera _camera;
            private ScreenShaker _screenShaker;

            
            protected string _enemyName;
            /// <summary>
            /// ApplyStatusEffect is the only method that adds entries, and it adds only when no
            /// entry of that type exists, so the list holds at most one entry per type. Entries can
            /// still sit at intensity 0, which is why HasEffect also checks intensity.
            /// </summary>
            private List<StatusEffect> _statusEffects = new List<StatusEffect>();
            /// <summary>
            /// Builds a new array on each read, so callers can iterate it while the list changes.
            /// </summary>
            public StatusEffect[] StatusEffects => _statusEffects.ToArray();

            /// <summary>
            /// Animator parameter names; PlayAnimation only fires a trigger whose parameter exists
            /// on the controller.
            /// </summary>
            protected const string DAMAGED_ANIMATION_STATE = "damaged";
            protected const string REFLECT_ANIMATION_STATE = "reflect";
            protected const string DEATH_ANIMATION_STATE = "death";
            protected const string CHARGE_ANIMATION_STATE = "charge";
            protected const string CHARGE_COUNT_ANIMATION_STATE = "charge_count";

            /// <summary>
            /// False while a triggered clip plays. Update sets it back once layer 0 reports
            /// normalizedTime of 1 or more outside a transition, and AnimationHasFinished sets it
            /// directly.
            /// </summary>
            protected bool _animationHasFinished = true;
            /// <summary>
            /// Lowered while a card or loot drop plays; only ExternalAnimationHasFinished raises it
            /// again, and PlayDamagedAnimation waits for that with no timeout.
            /// </summary>
            private bool _externalAnimationHasFinished = true;

            public string enemyName => _enemyName;
            
            private BuffAlliesBehaviour _buffAlliesBehaviour;
            private HealAlliesBehaviour _healAlliesBehaviour;
            private BuffPassingAlliesBehaviour _buffPassingAlliesBehaviour;
            private HealPassingAlliesBehaviour _healPassingAlliesBehaviour;
            private ApplyStatusEffectsToPlayerBehaviour _applyStatusEffectsToPlayerBehaviour;
            private StanceChangingReactiveBehaviour _stanceChanger;
            private Projectile _inflightProjectile;

            /// <summary>
            /// Consecutive turn count toward the bramble achievement; 6 resolves in a row with
            /// Thorned present unlock it.
            /// </summary>
            private int _brambleTurnCounter = 0, _brambleAchievementTurnsNeeded = 6;
            /// <summary>
            /// Damage threshold, before the modifier, for the one-shot achievement in
            /// DamageWithTypeMods.
            /// </summary>
            private int _damageToUnlockAchievement = 9000;
            
            [HideInInspector] public int currentBossIconIndex = 0;
            /// <summary>
            /// Counts Attack calls that get past the stun, skip, death and missing-attack checks,
            /// charge turns included; SimpleProjectileAttack passes it to the projectile's status
            /// scaling.
            /// </summary>
            private int _numAttacks;
            /// <summary>
            /// Set whenever RangedAttack fires a trigger, so that Update does not read the finished
            /// state that frame, when the state info can still belong to the clip that was playing
            /// before. Update clears it at the end of every frame.
            /// </summary>
            private bool _animTriggeredThisFrame = false;
            /// <summary>
            /// Optional cap that Damage applies to raw damage before any modifier or block.
            /// </summary>
            private LimitDamageTaken _limitDamage;
            
            public EnemyManager enemyManager => _enemyManager;
            public Relics.RelicManager relicManager => _relicManager;

            /// <summary>
            /// Reads the ScreenShaker fetched from the main camera in Initialize; false when none
            /// was found.
            /// </summary>
            protected bool screenShakeBlocked => _screenShaker != null && _screenShaker.blocked;

            /// <summary>
            /// Written from outside. MeleeAttack and SimpleProjectileAttack read these right after
            /// raising OnEnemyAttack, so listeners must have set them for that attack by the time
            /// Invoke returns.
            /// </summary>
            [HideInInspector] public bool lastAttackDodged = false;
            [HideInInspector] public float playerHealthLostFromLastAttack = 0f;

            /* ---------------------- Functions ----------------------- */

            protected virtual void Awake()
            {
                _limitDamage = GetComponent<LimitDamageTaken>();
            }

            void Start()
            {
                // Restores a charge carried into the fight. A spawned value of 1 becomes 2 and is
                // shown on the charge counter. _anim is only assigned in Initialize, so Initialize
                // must have run by the time Start does.
                if (currentChargeTime > 0)
                {
                    _anim.SetBool(CHARGE_ANIMATION_STATE, true);
                    currentChargeTime++;
                    _anim.SetInteger(CHARGE_COUNT_ANIMATION_STATE, currentChargeTime); 
                } 
            }

            protected virtual void OnEnable()
            {
                // Joins the broadcast channels: a buff, multi-buff, heal or damage raised by any
                // enemy reaches this one while it is enabled.
                OnAllEnemiesBuffed += AddDamageBuff;
                OnAllEnemiesMultiBuff += AddMultipleBuffs;
                OnEnemyDamaged += CheckForOverkill;
                OnEnemiesHealed += Heal;
                OnAllEnemiesDamaged += SimpleDamage;

                // The true argument includes inactive children, so the targeting marker is found
                // even while hidden; Initialize and ToggleTargetedUI depend on it.
                _targetingUI = GetComponentInChildren<TargetingUI>(true);
                _targetingUIInitialPosition = _targetingUI.transform.position;
                _enemyUICanvas = GetComponentInChildren<Canvas>(true);
            }

            protected virtual void OnDisable()
            {
                // Undoes exactly the subscriptions made in OnEnable, so a disabled enemy no longer
                // receives broadcasts.
                OnAllEnemiesBuffed -= AddDamageBuff;
                OnAllEnemiesMultiBuff -= AddMultipleBuffs;
                OnEnemyDamaged -= CheckForOverkill;
                OnEnemiesHealed -= Heal;
                OnAllEnemiesDamaged -= SimpleDamage;

                // Sends the exit event if the pointer was over this enemy, so hover listeners do
                // not remain in the hover state.
                if(_isHoveringMouse){ 
                	_isHoveringMouse = false;
                    OnMouseHoverExitEnemy?.Invoke();
                }

                // If a projectile is still tracked, its damage is reported now and the
                // victory-blocking operation opened in SimpleProjectileAttack is resolved, so the
                // count stays balanced even if that coroutine never reaches its own end.
                if (_inflightProjectile != null){
                    OnEnemyAttack?.Invoke(_inflightProjectile.damage, false, this, PlayerHealthController.DamageSource.ENEMY_ATTACK);
                    _enemyManager.ResolveVictoryBlockingOperation();
                }
            }

            private void Update()
            {
                // Polls animator layer 0 as a fallback way to detect the end of a clip for
                // coroutines waiting on _animationHasFinished.
                if (!_animationHasFinished)
                {
                    if (!_anim.IsInTransition(0))
                    {
                        if (_anim.GetCurrentAnimatorStateInfo(0).normalizedTime >= 1 && !_animTriggeredThisFrame)
                        {
                            
                            _animationHasFinished = true;
                        }
                    }
                }

                if (_animTriggeredThisFrame)
                {
                    _animTriggeredThisFrame = false;
                }
            }

            /// <summary>
            /// Keeps enter and exit events paired: each fires only on a real change of hover state.
            /// </summary>
            private bool _isHoveringMouse = false;
            public void OnPointerEnter(PointerEventData data){
                if(!_isHoveringMouse){
                    OnMouseHoverEnterEnemy?.Invoke();
                    _isHoveringMouse = true;
                }
            }
            public void OnPointerExit(PointerEventData data){
                if(_isHoveringMouse){
                    _isHoveringMouse = false;
                    OnMouseHoverExitEnemy?.Invoke();
                }
            }

            /// <summary>
            /// Must be called once after spawning: it caches components and managers, sets up the
            /// health bar, and computes max health. It then applies starting statuses and announces
            /// the spawn, in that order.
            /// </summary>
            public virtual void Initialize(StatusEffectData statusEffectData, EnemyManager enemyManager, RelicManager relicManager, string enemyName)
            {
                _enemyName = enemyName;

                _anim = GetComponent<Animator>();
                _renderer = GetComponent<SpriteRenderer>();
                _floatingText = GetComponentInChildren<FloatingText>(true);
                _statusEffectUI = GetComponentInChildren<StatusEffectIconManager>(true);
                _audioSource = GetComponent<AudioSource>();
                _enemyManager = enemyManager;
                _relicManager = relicManager;
                _camera = Camera.main;
                _screenShaker = _camera.GetComponent<ScreenShaker>();
                _healAnim = GetComponentInChildren<HealAnimLocator>(true);
                
                _buffAlliesBehaviour = GetComponent<BuffAlliesBehaviour>();
                _healAlliesBehaviour = GetComponent<HealAlliesBehaviour>();
                _buffPassingAlliesBehaviour = GetComponent<BuffPassingAlliesBehaviour>();
                _healPassingAlliesBehaviour = GetComponent<HealPassingAlliesBehaviour>();
                _applyStatusEffectsToPlayerBehaviour = GetComponent<ApplyStatusEffectsToPlayerBehaviour>();
                _stanceChanger = GetComponent<StanceChangingReactiveBehaviour>();

                if (HealthBarObj == null)
                {
                    // Boss bars are CanvasGroups under the tagged object, including inactive ones.
                    // The chosen bar is faded in over one second.
                    var healthBars = GameObject.FindGameObjectWithTag("BossHealthBar").GetComponentsInChildren<CanvasGroup>(true);
                    // With BossHealthBarIndex 2 the third bar is used. With 0 and
                    // currentBossIconIndex 0 the first bar is used and currentBossIconIndex
                    // becomes 1.
                    int indexToUse = BossHealthBarIndex > 0 ? BossHealthBarIndex : currentBossIconIndex++;
                    HealthBarObj = healthBars[indexToUse].gameObject;
                    healthBars[indexToUse].DOFade(1, 1.0f);

                    _healthText = HealthBarObj.GetComponentInChildren<TMPro.TextMeshProUGUI>();

                    if (_bossHealthBarOverrideIcon != null)
                    {
                        Image bossIcon = HealthBarObj.GetComponentInChildren<BossHealthBarIconLocator>(true).GetComponent<Image>();
                        bossIcon.sprite = _bossHealthBarOverrideIcon;
                        bossIcon.color = _bossHealthBarOverrideColor;
                    }

                    // Index 1 is the only case that hides the upcoming-enemy preview, if one
                    // exists in the scene.
                    if (BossHealthBarIndex == 1)
                    {
                        UpcomingEnemyViewLocator upcomingEnemyView = FindObjectOfType<UpcomingEnemyViewLocator>();
                        if (upcomingEnemyView != null)
                        {
                            upcomingEnemyView.gameObject.SetActive(false);
                        }
                    }
                }

                if (_statusEffectUI != null)
                {
                    _statusEffectUI.EffectData = statusEffectData;
                }

                if (_cruciballManager == null)
                {
                    Debug.LogError("Enemy with no Cruciball Manager assigned! " + name);
                    _maxHealth = StartingHealth;
                }
                else
                {
                    _maxHealth = _cruciballManager.EnemyShouldUseImprovedHealth(enemyTypes.HasFlag(EnemyType.Boss), enemyTypes.HasFlag(EnemyType.Miniboss)) ? StartingHealthFirstCruciball : StartingHealth;
                }


                if (_relicManager.RelicEffectActive(RelicEffect.RANDOM_ENEMY_HEALTH))
                {
                    // Ceiling of a random value from 1 to 2.5 × max health, so a 100 health enemy
                    // gets between 1 and 250.
                    _maxHealth = Mathf.Ceil(UnityEngine.Random.Range(1.0f, _maxHealth * 2.5f));
                }

                // Set only after every health adjustment, so the enemy always starts at full
                // health.
                CurrentHealth = maxHealth;

                _previousHealth = CurrentHealth;
                HealthBarBarSprite = HealthBarObj.GetComponentInChildren<UpdateSlider>();
                // Turns the marker off, since OnEnable found it but did not set its state.
                _targetingUI.SetTargeting(false);

                var statusEffectStarter = this.GetComponent<EnemyStartWithStatusEffect>();
                if (statusEffectStarter != null && statusEffectStarter.statuses != null)
                {
                    foreach (var status in statusEffectStarter.statuses)
                    {
                        // Starting statuses may trigger knock-on effects, but ignoreStats keeps
                        // them out of run statistics.
                        ApplyStatusEffect(status, true, true);
                    }
                }

                // Raised after health is final but before the health bar is drawn and before the
                // relic's Exploitaball is added.
                OnEnemySpawned?.Invoke(this);
                UpdateHealthBar();
                SetHealthAnim();

                // Three Exploitaball stacks from a relic; unlike the starting statuses, these are
                // counted in run stats.
                if (_relicManager.AttemptUseRelic(RelicEffect.START_WITH_EXPLOITABALL))
                {
                    ApplyStatusEffect(new StatusEffect(StatusEffectType.Exploitaball, 3), true);
                }

                if (StaticGameData.CurrentRunStats != null)
                {
                    StaticGameData.CurrentRunStats.AddEnemyCount(_enemyName);
                }

                // Marks this enemy type as seen in the loaded enemy data table, keyed by locKey.
                if (AssetLoading.Instance.EnemyDataTable.TryGetValue(locKey, out EnemyData data))
                {
                    if (!data.Seen)
                    {
                        data.Seen = true;
                    }
                }
            }

            public void ApplyStatusEffect(StatusEffect statusEffect, bool allowKnockOnEffects = true, bool ignoreStats = false)
            {
                //STOP ADDING/SETTING ANYTHING TO NULL!!!!!!!!!!!!!!!!
                if (statusEffect.EffectType == StatusEffectType.None || statusEffect.Intensity <= 0)
                {
                    return;
                }

                if (_statusEffectImmunities != null)
                {
                    foreach (var immunity in _statusEffectImmunities.Immunities)
                    {
                        if (statusEffect.EffectType == immunity) { return; }
                    }
                }

                // Debuffs may get +1 intensity from a relic. That change is made on the passed-in
                // object, so the caller's instance sees it too.
                if (StatusEffect.IsStatusEffectDebuff(statusEffect.EffectType))
                {
                    if (_relicManager.AttemptUseRelic(RelicEffect.INCREASE_NEGATIVE_STATUS))
                    {
                        statusEffect.Intensity++;
                    }

                    OnNegativeStatusEffectAdded?.Invoke(statusEffect);
                }

                // Merges into the existing entry of the same type, capped at 999 (995 + 10 gives
                // 999). The merge path returns before the run-stats block, so only a new entry
                // adds to stacksPerStatusEffect.
                foreach (var effect in _statusEffects)
                {
                    if (effect.EffectType == statusEffect.EffectType)
                    {
                        effect.Intensity = Mathf.Min(effect.Intensity + statusEffect.Intensity, 999);
                        CheckForPoisonAchievement(effect);

                        if (_statusEffectUI != null)
                        {
                            _statusEffectUI.UpdateStatusEffects(StatusEffects);
                        }

                        if (allowKnockOnEffects)
                        {
                            // Knock-on effects are checked with the incoming effect, not the
                            // merged total.
                            CheckForKnockOnEffects(statusEffect);
                        }

                        return;
                    }
                }

                // The passed-in object itself becomes the stored entry, so later turn decrements
                // also change what the caller holds.
                _statusEffects.Add(statusEffect);

                if (allowKnockOnEffects)
                {
                    CheckForKnockOnEffects(statusEffect);
                }

                if (_statusEffectUI != null)
                {
                    _statusEffectUI.UpdateStatusEffects(StatusEffects);
                }

                //Track stats for run
                if (StaticGameData.CurrentRunStats != null && !ignoreStats)
                {
                    // Adds the intensity to the per-type total for the run, creating the key on
                    // first use.
                    if (StaticGameData.CurrentRunStats.stacksPerStatusEffect.ContainsKey(statusEffect.EffectType))
                    {
                        StaticGameData.CurrentRunStats.stacksPerStatusEffect[statusEffect.EffectType] += statusEffect.Intensity;
                    }
                    else
                    {
                        StaticGameData.CurrentRunStats.stacksPerStatusEffect.Add(statusEffect.EffectType, statusEffect.Intensity);
                    }
                }
            }

            /// <summary>
            /// Adds amt stacks to every debuff with at least 1 intensity, going through
            /// ApplyStatusEffect. Relic bonuses, debuff events and knock-ons therefore apply to
            /// each one.
            /// </summary>
            public void IncrementAllDebuffStatusEffects(int amt = 1)
            {
                //Get debuffs before iterating to prevent list change error
                StatusEffect[] currentEffects = new StatusEffect[_statusEffects.Count];
                // New effects are gathered in an array the size of the list first, because
                // ApplyStatusEffect can add entries through knock-ons and a foreach over a
                // changing list would throw. Slots for non-debuffs stay null and are skipped.
                for (int i = 0; i < _statusEffects.Count; i++)
                {
                    StatusEffect effect = _statusEffects[i];
                    if (effect.Intensity < 1) { continue; }

                    if (StatusEffect.IsStatusEffectDebuff(effect.EffectType))
                    {
                        currentEffects[i] = new StatusEffect(effect.EffectType, amt);
                    }
                }

                for (int i = 0; i < currentEffects.Length; i++)
                {
                    StatusEffect effect = currentEffects[i];
                    if (effect != null)
                    {
                        ApplyStatusEffect(effect);
                    }
                }
            }

            /// <summary>
            /// Multiplies the intensity of the entry of that type, capped at 999: Poison 12 × 3
            /// gives 36, and 400 × 3 gives 999. Nothing happens when the type is absent.
            /// </summary>
            public void IncrementStatusEffectMultiplier(StatusEffectType type, int multiplier)
            {
                foreach (var effect in _statusEffects)
                {
                    if (effect.EffectType == type)
                    {
                        effect.Intensity = Mathf.Min(effect.Intensity * multiplier, 999);
                        CheckForPoisonAchievement(effect);
                        _statusEffectUI?.UpdateStatusEffects(StatusEffects);
                        break;
                    }
                }
            }
            
            private void CheckForKnockOnEffects(StatusEffect statusEffect)
            {
                // With the relic, Blind adds one Thorned stack when none is present, and Thorned
                // adds two Blind stacks. The nested applications pass allowKnockOnEffects false,
                // so Blind and Thorned cannot trigger each other in a loop.
                if (_relicManager.AttemptUseRelic(RelicEffect.BLIND_BRAMBLE_COMBO))
                {
                    if (statusEffect.EffectType == StatusEffectType.Blind && !HasEffect(StatusEffectType.Thorned))
                    {
                        ApplyStatusEffect(new StatusEffect(StatusEffectType.Thorned, 1), false);
                    }
                    else if (statusEffect.EffectType == StatusEffectType.Thorned)
                    {
                        ApplyStatusEffect(new StatusEffect(StatusEffectType.Blind, 2), false);
                    }
                }
            }

            /// <summary>
            /// Per-turn tick. Poison deals POISON_DAMAGE_MULTIPLIER × intensity as unblockable,
            /// non-player damage, and perishable effects lose one stack. Returns true when a Poison
            /// entry was present.
            /// </summary>
            public bool ResolveStatusEffects()
            {
                bool usedPoison = false;
                List<StatusEffect> effectsToRemove = new List<StatusEffect>();
                foreach (var effect in _statusEffects)
                {
                    if (effect.EffectType == StatusEffectType.Poison)
                    {
                        usedPoison = true;
                        Damage(StatusEffectData.POISON_DAMAGE_MULTIPLIER * effect.Intensity, false, audioScale: 1f, unblockable: true, damageSource: EnemyDamageSource.StatusEffect, sourceIsPlayer: false);
                    }

                    //poison lingers on enemy for a bit
                    if (StatusEffect.IsStatusEffectPerishable(effect.EffectType))
                    {
                        // The bramble counter only runs while that achievement is still locked.
                        if (!AchievementData.Achievements[AchievementData.AchievementId.BRAMBLE_ENEMY_FOR_X_TURNS].Unlocked && effect.EffectType == StatusEffectType.Thorned)
                        {
                            CheckForBrambledAchievement(effect.Intensity);
                        }
                        
                        // With the relic, Poison grows by one each turn instead of decaying, so it
                        // never expires through this method.
                        if (effect.EffectType == StatusEffectType.Poison && _relicManager.AttemptUseRelic(RelicEffect.SPINFECTION_INC_OVER_TIME))
                        {
                            effect.Intensity++;
                        }
                        else
                        {
                            // Entries reaching 0 are collected and removed after the loop, because
                            // removing during the foreach would throw.
                            if (--effect.Intensity <= 0) 
                            { 
                                effectsToRemove.Add(effect);
                            }
                        }
							
                    }
                }

                _statusEffectUI?.UpdateStatusEffects(StatusEffects);

                foreach (var effect in effectsToRemove)
                {
                    _statusEffects.Remove(effect);
                }

                return usedPoison;
            }
            
            /// <summary>
            /// Counts consecutive resolves with Thorned present. A single 6 stack ticks through
            /// intensities 6 to 1; on the sixth call the counter reaches 6 and unlocks the
            /// achievement. When the stack is at 1 and about to expire, the counter resets.
            /// </summary>
            private void CheckForBrambledAchievement(int intensity)
            {
                _brambleTurnCounter++;
                if (_brambleTurnCounter >= _brambleAchievementTurnsNeeded)
                {
                    AchievementManager.Instance.UnlockAchievement(AchievementData.AchievementId.BRAMBLE_ENEMY_FOR_X_TURNS);   
                }

                if (intensity - 1 <= 0)
                {
                    _brambleTurnCounter = 0;
                }
            }

            /// <summary>
            /// The matching entry's intensity is set to 0 before removal, so anyone holding a
            /// reference to it sees the effect as spent. The icons are refreshed before the entry
            /// leaves the list.
            /// </summary>
            public void RemoveEffect(StatusEffectType type)
            {
                StatusEffect effectToRemove = null;
                foreach (var effect in _statusEffects)
                {
                    if (effect.EffectType == type)
                    {
                        effect.Intensity = 0;
                        effectToRemove = effect;
                    }
                }
                
                if (effectToRemove != null)
                {
                    _statusEffectUI?.UpdateStatusEffects(StatusEffects);
                    _statusEffects.Remove(effectToRemove);
                }
            }

            /// <summary>
            /// An entry at intensity 0 does not count as present here, although GetEffect still
            /// returns it.
            /// </summary>
            public bool HasEffect(StatusEffectType type)
            {
                foreach (var effect in _statusEffects)
                {
                    if (type == effect.EffectType && effect.Intensity > 0)
                    {
                        return true;
                    }
                }

                return false;
            }

            /// <summary>
            /// Returns the stored entry itself, whatever its intensity, or null when the type is
            /// absent; callers use ?. for that case.
            /// </summary>
            public StatusEffect GetEffect(StatusEffectType type)
            {
                foreach (var effect in _statusEffects)
                {
                    if (type == effect.EffectType)
                    {
                        return effect;
                    }
                }

                return null;
            }

            /// <summary>
            /// Absent types read as 0, so callers need no null check.
            /// </summary>
            public int GetEffectIntensity(StatusEffectType type)
            {
                foreach (var effect in _statusEffects)
                {
                    if (type == effect.EffectType)
                    {
                        return effect.Intensity;
                    }
                }

                return 0;
            }

            /// <summary>
            /// Subtracts from the entry of that type and removes it when the reduction covers the
            /// whole stack; Ballwark 5 reduced by 12 ends at -7 and is removed.
            /// </summary>
            public void ReduceEffectIntensity(StatusEffectType type, int reduction)
            {
                StatusEffect effectToRemove = null;
                foreach (var effect in _statusEffects)
                {
                    if (type == effect.EffectType)
                    {
                        if (reduction >= effect.Intensity)
                        {
                            effectToRemove = effect;
                        }

                        effect.Intensity -= reduction;
                        _statusEffectUI?.UpdateStatusEffects(StatusEffects);
                        
                        break;
                    }
                }

                if (effectToRemove != null)
                {
                    _statusEffects.Remove(effectToRemove);
                }
            }

            void OnTriggerEnter2D(Collider2D other)
            {
                // Each kind of collision is checked on its own: damaging pegs, then bramble
                // contact with another enemy, then projectile reflection. One collider can trigger
                // more than one.
                var damagePeg = other.GetComponent<DamagesEnemyOnTrigger>();
                
                if(damagePeg != null)
                {
                    Damage(damagePeg.Damage, true, audioScale: 1f);

                    if (CurrentHealth <= 0)
                    {
                        // Damage has already started the death sequence at this point; the
                        // ballista_hit flag is set only on animators that define it.
                        if (_anim.MMHasParameterOfType("ballista_hit", AnimatorControllerParameterType.Bool))
                        {
                            _anim.SetBool("ballista_hit", true);
                        }
                    }
                }

                var enemy = other.GetComponent<Enemy>();

                // A Thorned enemy hurts the enemy it touches with intensity × brambleDamage. The
                // StatusEffect source keeps this out of the exact-kill check, but it still counts
                // as player damage.
                if (HasEffect(StatusEffectType.Thorned) && enemy != null)
                {
                    int intensity = GetEffect(StatusEffectType.Thorned)?.Intensity ?? 0;
                    enemy.Damage(intensity * brambleDamage, true, audioScale: 1f, damageSource: EnemyDamageSource.StatusEffect);
                }

                int reflectStat = GetEffect(StatusEffectType.Reflect)?.Intensity ?? 0;
                var projectile = other.gameObject.GetComponent<ShotBehavior>();
                if (projectile != null && reflectStat > 0 && !projectile.isReverseAttack && CurrentHealth > 0)
                {
                    // Reflect intensity works as a percentage of the shot: a 20 damage shot
                    // against Reflect 50 sends back floor(20 × 50 × 0.01) = 10. Reverse-attack
                    // shots are never reflected, and a dead enemy does not reflect.
                    StartCoroutine(SimpleProjectileAttack(enemyManager.playerPosition, Mathf.FloorToInt(projectile.shotDamage * reflectStat * .01f)));
                    PlayAnimation(REFLECT_ANIMATION_STATE);
                }
            }

            /// <summary>
            /// Applies the damage, then the on-hit status, then the stance reaction. The status is
            /// applied even if the hit killed the enemy, because ApplyStatusEffect does not check
            /// health.
            /// </summary>
            public void DealProjectileAttackDamage(float damage = 0, float modifier = 1, int critCount = 0)
            {
                DamageWithTypeMods(damage, modifier, critCount, EnemyDamageSource.ProjectileAttack);
                if (applyStatWhenProjectileAttacked != null)
                {
                    ApplyStatusEffect(new StatusEffect(applyStatWhenProjectileAttacked));
                }
                if(this._stanceChanger != null)
                {
                    StartCoroutine(this._stanceChanger.HitByProjectileAttack());
                }
            }

            /// <summary>
            /// Same order as DealProjectileAttackDamage, but with the targeted-attack source,
            /// status template and stance reaction.
            /// </summary>
            public void DealTargetedAttackDamage(float damage = 0, float modifier = 1, int critCount = 0)
            {
                DamageWithTypeMods(damage, modifier, critCount, EnemyDamageSource.TargetedAttack);
                if (_applyStatWhenTargetedAttacked != null)
                {
                    ApplyStatusEffect(new StatusEffect(applyStatWhenTargetedAttacked));
                }
                if (this._stanceChanger != null)
                {
                    StartCoroutine(this._stanceChanger.HitByTargetedAttack());
                }
            }

            /// <summary>
            /// Adds relic and crit bonuses to the raw damage, checks two damage achievements on
            /// that total, and passes the modifier on to Damage unchanged.
            /// </summary>
            public void DamageWithTypeMods(float damage = 0, float modifier = 1, int critCount = 0, EnemyDamageSource damageSource = EnemyDamageSource.Unspecified)
            {
                float newDamage = damage;

                // The slime and plant bonuses are separate checks, so an enemy flagged as both can
                // gain +20.
                if (enemyTypes.HasFlag(EnemyType.Slime) && _relicManager.AttemptUseRelic(RelicEffect.DAMAGE_BONUS_SLIME_FLAT))
                {
                    newDamage += 10;
                }

                if (enemyTypes.HasFlag(EnemyType.Plant) && _relicManager.AttemptUseRelic(RelicEffect.DAMAGE_BONUS_PLANT_FLAT))
                {
                    newDamage += 10;
                }

                // On a crit, each Exploitaball stack adds a share of the damage: 2 stacks on 10
                // damage add ceil(2 × 10 × EXPLOITABALL_BONUS_DAMAGE_PER_STACK).
                if (critCount > 0)
                {
                    int numMarks = GetEffectIntensity(StatusEffectType.Exploitaball);
                    newDamage += Mathf.Ceil(numMarks * (newDamage * StatusEffectData.EXPLOITABALL_BONUS_DAMAGE_PER_STACK));
                }

                // Both achievement checks use the damage before the modifier, block and rounding.
                if (Math.Abs(newDamage - 1) < 0.01f)
                {
                    AchievementManager.Instance.UnlockAchievement(AchievementData.AchievementId.DEAL_EXACTLY_ONE_DAMAGE);
                }

                if (newDamage >= _damageToUnlockAchievement)
                {
                    AchievementManager.Instance.UnlockAchievement(AchievementData.AchievementId.DEAL_X_DAMAGE_IN_ONE_SHOT);
                }
                
                Damage(newDamage, true, audioScale: 1f, damageMod: modifier, damageSource: damageSource);
            }

            /// <summary>
            /// Handler for OnAllEnemiesDamaged: no screenshake, quarter volume, and kept out of
            /// player stats.
            /// </summary>
            public void SimpleDamage(float damage)
            {
                Damage(damage, false, .25f, sourceIsPlayer: false);
            }

            /// <summary>
            /// Applies damage to an enemy, taking into state of enemy into account such as blocks.
            /// </summary>
            /// <param name="damage"></param>
            /// <param name="screenshake"></param>
            /// <param name="audioScale"></param>
            /// <param name="damageMod"></param>
            /// <param name="unblockable"></param>
            /// <param name="damageSource"></param>
            /// <param name="sourceIsPlayer"> Whether we want this damage to count toward achievements/stats/etc. Set it to false for any damage that comes from a relic or player item. </param>
            public virtual void Damage(float damage = 0, bool screenshake = true, float audioScale = 1f, float damageMod = 1, bool unblockable = false, EnemyDamageSource damageSource = EnemyDamageSource.Unspecified, bool sourceIsPlayer = true)
            {
                // Dead enemies ignore further damage, which also keeps death handling from
                // starting twice through this path.
                if (CurrentHealth <= 0) { return; }

                if (_limitDamage != null)
                {
                    damage = Mathf.Min(damage, _limitDamage.damageLimit);
                }

                float fullDamage = damage * damageMod;
                int intangibleStat = GetEffectIntensity(StatusEffectType.Intangiball);
                int blockStat = GetEffectIntensity(StatusEffectType.Ballwark);
                
                //First figure out what the actual hit value will be shown by the block
                float damageToShow = damage;
                if (intangibleStat > 0)
                {
                    float damageBlocked = intangibleStat;
                    if (!unblockable)
                    {
                        damageBlocked += blockStat; 
                    }
                    damageToShow = Mathf.Min(damageBlocked, damage);
                }
                SpawnFloatingText(damageToShow, Color.white, damageMod);

                //Then figure out the real final number
                if (screenshake) 
                {
                    // Shake and controller vibration scale with the raw damage, before block or
                    // modifier.
                    DamageScreenshake(damage);
                    ControllerVibration.DoEnemyHitVibration(damage, _maxHealth, screenShakeIntensityReference);
                }

                //Productive blocking(from ham sandwich)
                float realDamage = fullDamage;
                // Ballwark is subtracted, then spent by the truncated full damage. A 12.5 hit on
                // Ballwark 5 leaves 7.5 and removes the block; a 12 hit on Ballwark 20 leaves -8
                // and Ballwark 8.
                if (!unblockable)
                {
                    realDamage -= blockStat;

                    if (blockStat > 0)
                    {
                        ReduceEffectIntensity(StatusEffectType.Ballwark, (int)fullDamage);
                    }
                }

                // Volume scales with real damage against the reference, clamped to 0.1 to 1: 35 of
                // 350 gives 0.1, and 700 gives 1.
                audioScale *= Mathf.Clamp(realDamage / screenShakeIntensityReference, 0.1f, 1f);

                // A fully blocked hit still plays the damaged reaction but changes no health,
                // raises no events and records no stats.
                if (realDamage <= 0)
                {
                    if (isActiveAndEnabled)
                    {
                        StartCoroutine(PlayDamagedAnimation(audioScale, damageSource));
                    }

                    return;
                }
                else
                {
                    // Intangiball limits each hit to its stack count: 40 real damage against
                    // Intangiball 3 becomes 3.
                    if (intangibleStat > 0)
                    {
                        realDamage = Mathf.Min(realDamage, intangibleStat);
                    }
                }

                _previousHealth = CurrentHealth;
                // Health always drops by a whole number, rounded up: 7.5 real damage removes 8.
                float roundedRealDamage = Mathf.Ceil(realDamage);

                if (damageSource == EnemyDamageSource.ProjectileAttack || damageSource == EnemyDamageSource.TargetedAttack || damageSource == EnemyDamageSource.AOE)
                {
                    // The exact-kill achievement needs the rounded damage to equal the remaining
                    // health within 0.01.
                    if (Math.Abs(roundedRealDamage - CurrentHealth) < 0.01f)
                    {
                        AchievementManager.Instance.UnlockAchievement(AchievementData.AchievementId.DEAL_EXACT_DAMAGE_TO_ENEMY);
                    }
                }
                
                CurrentHealth -= roundedRealDamage;
                CurrentHealth = Mathf.Clamp(CurrentHealth, 0, maxHealth);

                if (sourceIsPlayer)
                {
                    if (StaticGameData.CurrentRunStats != null)
                    {
                        if (StaticGameData.CurrentRunStats.mostDamageDealtWithSingleAttack < roundedRealDamage)
                        {
                            StaticGameData.CurrentRunStats.mostDamageDealtWithSingleAttack = (int)roundedRealDamage;
                        }

                        StaticGameData.CurrentRunStats.totalDamageDealt += (int)roundedRealDamage;
                    }
                }

                GrantCoinsOnDeath grantCoinsOnDeath = null;
                //bonus gold from damage if present
                if (TryGetComponent(out grantCoinsOnDeath))
                {
                    // Extra coins per hit: coinToDropWhenHit × floor(damage / maxHealth /
                    // healthPercentageToDropExtraCoins). With 100 max health and 0.25, a 60 hit
                    // gives floor(2.4) = 2 portions, while a 20 hit gives 0.
                    int specialHitCoin = grantCoinsOnDeath.coinToDropWhenHit * Mathf.FloorToInt(roundedRealDamage / this.maxHealth / grantCoinsOnDeath.healthPercentageToDropExtraCoins);
                    PegManager.AddGoldToPegsRequest.Invoke(specialHitCoin, this.transform.position);
                }

                UpdateHealthBar();
                // Listeners get the unrounded real damage, not the amount actually taken from
                // health.
                OnEnemyDamaged?.Invoke(this, realDamage);
                SetHealthAnim();

                // StartCoroutine needs an active, enabled object, so damage to an inactive enemy
                // skips its reaction and death handling.
                if (isActiveAndEnabled)
                {
                    StartCoroutine(PlayDamagedAnimation(audioScale, damageSource));
                }

            }

            /// <summary>
            /// True only when damage × mod exceeds current health. It ignores Ballwark,
            /// Intangiball, the damage limit and rounding, and an exact match returns false.
            /// </summary>
            public bool WouldDamageKillEnemy(float damage = 0, float damageMod = 1f)
            {
                float fullDamage = damage * damageMod;
                return fullDamage > CurrentHealth;
            }

            /// <summary>
            /// Handler for OnAllEnemiesBuffed: the amount arrives as Strength stacks.
            /// </summary>
            private void AddDamageBuff(int buffAmount)
            {
                var buff = new StatusEffect(StatusEffectType.Strength, buffAmount);
                ApplyStatusEffect(buff);
            }

            /// <summary>
            /// Each enemy gets its own new StatusEffect built from the shared array. Since
            /// ApplyStatusEffect stores the object it receives, a shared instance would tie the
            /// enemies' stacks together.
            /// </summary>
            private void AddMultipleBuffs(StatusEffect[] effects)
            {
                foreach (var effect in effects)
                {
                    ApplyStatusEffect(new StatusEffect(effect));
                }
            }

            /// <summary>
            /// Dead enemies cannot be healed. The floating text shows the requested amount, so
            /// healing 30 at 90/100 shows 30 but only restores 10.
            /// </summary>
            public virtual void Heal(float amount)
            {
                if(CurrentHealth <= 0f) { return; }
                if (_healAnim != null) { _healAnim.gameObject.SetActive(true); }
                _previousHealth = CurrentHealth;
                CurrentHealth += amount;
                CurrentHealth = Mathf.Clamp(CurrentHealth, 0, maxHealth);
                UpdateHealthBar();
                SpawnFloatingText(amount, _healTextColor);
                SetHealthAnim();
            }

            /// <summary>
            /// Writes the health ratio only on animators that define health_percent.
            /// </summary>
            private void SetHealthAnim()
            {
                if (_anim != null)
                {
                    if (_anim.MMHasParameterOfType("health_percent", AnimatorControllerParameterType.Float))
                    {
                        _anim.SetFloat("health_percent", Mathf.Max(CurrentHealth / maxHealth, 0));
                    }
                }
            }

            private void CheckForOverkill(Enemy enemy, float damage = 0)
            {
            }
            
            /// <summary>
            /// At 40 or more Poison stacks, the first unlock while achievements are on also queues
            /// the Roundrel class unlock.
            /// </summary>
            private void CheckForPoisonAchievement(StatusEffect effect)
            {
                if (effect.EffectType == StatusEffectType.Poison && effect.Intensity >= 40)
                {
                    var data = AchievementData.Achievements[AchievementData.AchievementId.POISON_AMOUNT_ON_ENEMY];

                    if (data.Unlocked == false && AchievementManager.AchievementsOn)
                    {
                        AchievementManager.Instance.UnlockAchievement(data);
                        PersistentPlayerData.Instance.QueuedClassUnlocks.Add(Class.Roundrel);
                    }
                }
            }

            /// <summary>
            /// Clones the floating-text template at double scale with the localized "overkill_stun"
            /// text.
            /// </summary>
            private void PlayOverkillFeedback()
            {
                var floatText = Instantiate(_floatingText, _floatingText.transform.position, Quaternion.identity, _floatingText.transform.parent).GetComponent<FloatingText>();
                floatText.transform.localScale *= 2f;
                floatText.gameObject.SetActive(true);
                floatText.Activate(I2.Loc.LocalizationManager.GetTranslation("overkill_stun"), true);
            }

            /// <summary>
            /// Center of the sprite's world bounds; _renderer is only set in Initialize.
            /// </summary>
            public Vector3 GetCenterPosition()
            {
                return _renderer.bounds.center;
            }

            /// <summary>
            /// Clones the inactive template under the same parent. Scale is damage / 30 clamped to
            /// 1 to 3: 15 gives 1, 60 gives 2, 120 gives 3.
            /// </summary>
            private void SpawnFloatingText(float damage, Color color, float damageMod = 1f)
            {
                if (_floatingText == null) { return; }
                var floatText = Instantiate(_floatingText, _floatingText.transform.position, Quaternion.identity, _floatingText.transform.parent).GetComponent<FloatingText>();
                float scale = Mathf.Clamp(damage / 30, 1, 3);
                floatText.transform.localScale *= scale;

                string damageText = Mathf.RoundToInt(damage).ToString();
                // A modifier other than 1 renders a styled string such as "12x1.5", and the color
                // argument is then not applied.
                if (damageMod > 1f)
                {
                    damageText = $"<style=enemyBonusDmg>{damageText}x{damageMod.ToString()}</style>";
                }
                else if (damageMod < 1f)
                {
                    damageText = $"<style=enemyNegDmg>{damageText}x{damageMod.ToString()}</style>";
                }
                else
                {
                    floatText.SetColor(color);
                }

                floatText.gameObject.SetActive(true);
                floatText.Activate(damageText);
            }

            private void DamageScreenshake(float damage)
            {
                if (screenShakeBlocked) { return; }
                // Any running tween on the camera blocks a new shake, so shakes never stack.
                if (DOTween.TweensByTarget(_camera) != null) { return; }

                float userShakeIntensity = SettingsManager.Instance != null ? SettingsManager.Instance.ScreenshakeInstensity : 1.0f;
                // With 175 damage, reference 350 and setting 1, the ratio is 0.5: duration
                // Lerp(0.7, 1.1, 0.5) = 0.9 and strength min(0.5, 2.5) = 0.5. Lerp clamps, so 700
                // damage gives 1.1 seconds and strength 2.
                float shakeMult = damage / screenShakeIntensityReference * userShakeIntensity;
                float duration = Mathf.Lerp(screenShakeDurationMin, screenShakeDurationMax, shakeMult);
                _camera.DOShakePosition(duration, Mathf.Min(screenShakeIntensityBase * shakeMult, screenShakeIntensityMax)).onComplete += ScreenshakeComplete;
            }

            private void ScreenshakeComplete()
            {
                // The camera goes back to its default position only when no other camera tween
                // remains.
                var tweens = DOTween.TweensByTarget(_camera);
                if (tweens == null || tweens.Count == 0)
                {
                    _camera.GetComponent<ReturnCameraToDefaultPos>().ReturnToDefault(1, false);
                }
            }

            /// <summary>
            /// Runs before movement: gains Reflect, gains Ballwark from shield pegs, and performs a
            /// summon, each only when its optional component is present.
            /// </summary>
            public void PreMoveTurnAction()
            {
                var reflectsProjectiles = GetComponent<EnemyReflectProjectile>();
                if (reflectsProjectiles != null && reflectsProjectiles.reflectIncrease > 0)
                {
                    ApplyStatusEffect(new StatusEffect(StatusEffectType.Reflect, reflectsProjectiles.reflectIncrease));
                }

                var gainBallwarkBasedOnShieldPegs = GetComponent<GainBallwarkBasedOnShieldPegs>();
                if (gainBallwarkBasedOnShieldPegs != null)
                {
                    gainBallwarkBasedOnShieldPegs.ApplyBallwarkBasedOnShieldPegs();
                }

                var summonByDefault = GetComponent<ContinuouslySummonEnemies>();
                if (summonByDefault != null)
                {
                    summonByDefault.DoPreMoveTurnAction();
                }
            }
            
            public bool CanMove()
            {
                // Thorned or Stunned stacks pin the enemy; Move applies the same test.
                return !HasEffect(StatusEffectType.Thorned) && !HasEffect(StatusEffectType.Stunned);
            }

            protected bool _skipActionThisTurn = false;
            /// <summary>
            /// The flag is spent by whichever of Move or Attack runs next.
            /// </summary>
            public void SkipNextAction()
            {
                _skipActionThisTurn = true;
            }

            /// <summary>
            /// Teleports to the given position and returns true only if it moved.
            /// </summary>
            public virtual bool Move(Vector3 position, int slotIndex = -1)
            {
                if (_skipActionThisTurn)
                {
                    _skipActionThisTurn = false;
                    return false; ;
                }
                if (!HasEffect(StatusEffectType.Thorned) && !HasEffect(StatusEffectType.Stunned))
                {
                    transform.position = position;
                    return true;
                }

                return false;
            }

            /// <summary>
            /// Marks the enemy busy until the vine clip ends. Without a vine animation nothing
            /// happens and CurrentlyActing is left unchanged.
            /// </summary>
            protected void PlayThornedAnimation()
            {
                if (_vineAnimation != null)
                {
                    CurrentlyActing = true;
                    _vineAnimation.OnAnimationEnded += OnVinesAnimationEnded;
                    _vineAnimation.gameObject.SetActive(true);
                    _vineAnimation.Play();
                }
            }

            protected void PlayStunnedAnimation()
            {
            }

            protected virtual void OnVinesAnimationEnded()
            {
                // Unsubscribes before ending the action, so the next vine clip does not call this
                // handler twice.
                _vineAnimation.OnAnimationEnded -= OnVinesAnimationEnded;
                _vineAnimation.gameObject.SetActive(false);
                EndAction();
            }

            public void IncrementAttackCharge(int num)
            {
                currentChargeTime += num;
            }

            /// <summary>
            /// Checks run in this order: stun, skip flag, death, missing attack data, charge turns,
            /// alternate actions, canAttack, then melee versus ranged. A stunned turn returns
            /// before the skip flag is read, so the flag survives it.
            /// </summary>
            public virtual void Attack(int range, Vector3 targetPos)
            {
                if (HasEffect(StatusEffectType.Stunned))
                {
                    PlayStunnedAnimation();
                    return;
                }

                if (_skipActionThisTurn)
                {
                    _skipActionThisTurn = false;
                    return;
                }

                if(CurrentHealth <= 0) { return; }

                if (_enemyAttack == null)
                {
                    return;
                }

                _numAttacks++;

                if (AttackChargeLength > 0 && currentChargeTime < AttackChargeLength)
                {
                    _anim.SetBool(CHARGE_ANIMATION_STATE, true);
                    currentChargeTime++;
                    if (_anim.MMHasParameterOfType(CHARGE_COUNT_ANIMATION_STATE, AnimatorControllerParameterType.Int))
                    {
                        _anim.SetInteger(CHARGE_COUNT_ANIMATION_STATE, currentChargeTime);
                    }

                    return;
                }
                else if (AttackChargeLength > 0 && currentChargeTime >= AttackChargeLength)
                {
                    _anim.SetBool(CHARGE_ANIMATION_STATE, false);
                    currentChargeTime = 0;
                    if (_anim.MMHasParameterOfType(CHARGE_COUNT_ANIMATION_STATE, AnimatorControllerParameterType.Int))
                    {
                        _anim.SetInteger(CHARGE_COUNT_ANIMATION_STATE, currentChargeTime);
                    }

                }
                

                // Of the alternate actions whose conditions are met, the one with the highest
                // priority runs. On a tie the first found is kept.
                var alternateActions = GetComponents<AlternateEnemyAction>();

                if (alternateActions != null && alternateActions.Length > 0)
                {
                    AlternateEnemyAction actionToDo = null;
                    foreach (var action in alternateActions)
                    {
                        if (action.ConditionsMet())
                        {
                            if (actionToDo == null || action.priority > actionToDo.priority)
                            {
                                actionToDo = action;
                            }
                        }
                    }

                    if (actionToDo != null)
                    {
                        StartCoroutine(actionToDo.TakeAction(targetPos));
                        return;
                    }
                }

                if (!canAttack) { return; }
                
                // Melee is used only at range 1, for enemies that are not ranged-only and do not
                // use their ranged attack for melee.
                if (range == 1 && !IsOnlyRanged && !useRangedAttackForMelee)
                {
                    StartCoroutine(MeleeAttack());
                    return;
                }
                else
                {
                    // Buffers, and healers while any ally is damaged, always use RangedAttack
                    // regardless of range, as do enemies that apply statuses to the player.
                    if (_buffAlliesBehaviour != null || (_healAlliesBehaviour != null && _enemyManager.NumDamagedEnemies() > 0))
                    {
                        StartCoroutine(RangedAttack(targetPos));
                        return;
                    }
                    else if(_applyStatusEffectsToPlayerBehaviour != null)
                    {
                        StartCoroutine(RangedAttack(targetPos));
                        return;
                    }
                    else
                    {
                        // Otherwise the enemy shoots when the range is within its attack's reach,
                        // or when it is ranged-only. A melee-capable enemy out of reach starts no
                        // attack.
                        if (range <= _enemyAttack.AttackRange && !IsOnlyRanged)
                        {
                            StartCoroutine(RangedAttack(targetPos));
                            return;
                        }
                        else if (IsOnlyRanged)
                        {
                            StartCoroutine(RangedAttack(targetPos));
                            return;
                        }
                    }
                }
            }

            /// <summary>
            /// Returns the Strength intensity, or 0 with no entry; melee, ranged and heal amounts
            /// add it.
            /// </summary>
            private float GetDamageBuff()
            {
                foreach (var statusEffect in _statusEffects)
                {
                    if (statusEffect.EffectType == StatusEffectType.Strength)
                    {
                        return statusEffect.Intensity;
                    }
                }

                return 0;
            }

            protected virtual IEnumerator MeleeAttack()
            {
                float timer = 0;
                queuedAnimations.Enqueue(AnimationTypes.MELEE_ATTACK);
                // Waits until no other action runs and this enemy's MELEE_ATTACK entry heads the
                // queue, giving up after 300 seconds.
                while (timer <= 300 && (CurrentlyActing || queuedAnimations.Peek() != AnimationTypes.MELEE_ATTACK))
                {
                    timer += Time.deltaTime;
                    yield return PeglinUtils.WaitObjectAllocator.waitForEndOfFrame;
                    if (timer > 300)
                    {
                        Debug.LogWarning("Timed out on our attack start wait");
                    }
                }
                CurrentlyActing = true;

                if (_enemyAttack != null && !string.IsNullOrEmpty(_enemyAttack.MeleeAttackTrigger))
                {
                    _anim.SetTrigger(_enemyAttack.MeleeAttackTrigger);
                }

                // One frame passes so the animator enters the attack state before its clip length
                // is read.
                yield return PeglinUtils.WaitObjectAllocator.waitForEndOfFrame;
                _meleeAttackMadeContact = false;
                timer = 0;

                var stateInfo = _anim.GetCurrentAnimatorStateInfo(0);
                while (!_meleeAttackMadeContact && timer <= stateInfo.length)
                {
                    timer += Time.deltaTime;
                    yield return PeglinUtils.WaitObjectAllocator.waitForEndOfFrame;
                }
				
                _audioSource?.PlayOneShot(_enemySfx.MeleeAttackClip);

                // Enemies.Count includes the attacker, so numAlliesRequired 2 needs at least three
                // enemies on the field.
                if (_buffAlliesBehaviour != null && _buffAlliesBehaviour.buffAfterMeleeAttack && _buffAlliesBehaviour.CheckForBuff() && _enemyManager.Enemies.Count > _buffAlliesBehaviour.numAlliesRequired)
                {
                    if(_enemySfx != null && _enemySfx.SpecialClips.Length > 0)
                    {
                        _audioSource.PlayOneShot(_enemySfx.GetRandomEnemySpecialClip());
                    }

                    OnAllEnemiesBuffed?.Invoke(_buffAlliesBehaviour.buffAmount);

                    if (_buffAlliesBehaviour != null && _buffAlliesBehaviour.additionalStatuses != null)
                    {
                        OnAllEnemiesMultiBuff?.Invoke(_buffAlliesBehaviour.additionalStatuses);
                    }
                }

                // Enemies with MeleeAttackImmuneToBlind never roll a blind miss; a miss reports 0
                // damage and skips every on-hit effect.
                if (GetComponent<MeleeAttackImmuneToBlind>() == null && MissFromBlind())
                {
                    // no damage bro
                    OnEnemyAttack?.Invoke(0f, true, this);
                }
                else
                {
                    float damage = DamagePerMeleeAttack + GetDamageBuff();
                    OnEnemyAttack?.Invoke(damage, true, this);

                    HealOnHit healOnHit;
                    if (!lastAttackDodged && playerHealthLostFromLastAttack > 0f && TryGetComponent(out healOnHit))
                    {
                        // Heals by the player health lost to this hit × healMult, read from the
                        // fields listeners set during OnEnemyAttack.
                        Heal(playerHealthLostFromLastAttack * healOnHit.healMult);
                    }

                    if (_meleeAppliedStatusEffects.Length > 0 && !lastAttackDodged)
                    {
                        PlayerStatusEffectController.OnStatusEffectsAdded?.Invoke(_meleeAppliedStatusEffects);
                    }

                    if (_relicManager.AttemptUseRelic(RelicEffect.BLIND_WHEN_HIT))
                    {
                        ApplyStatusEffect(new StatusEffect(StatusEffectType.Blind, 15));
                    }
                }
                
                // Only an attacker that is still alive waits for its clip, applies
                // destroyAfterAttack, ends its action, raises the finish event and dequeues. This
                // wait has no timeout.
                if (CurrentHealth > 0)
                {
                    _animationHasFinished = false;
                    while (!_animationHasFinished)
                    {
                        yield return PeglinUtils.WaitObjectAllocator.waitForEndOfFrame;
                    }

                    if (destroyAfterAttack)
                    {
                        Damage(maxHealth, sourceIsPlayer: false);
                    }

                    EndAction();
                    
                    OnMeleeAttackFinished?.Invoke();
                    if (queuedAnimations.Count > 0)
                    {
                        queuedAnimations.Dequeue();
                    }
                    else
                    {
                        Debug.LogWarning("Found no animation to dequeue from MeleeAttack end");
                    }
                }
            }

            /// <param name="damage">If damage is less than 0, use the default damage</param>
            public virtual IEnumerator RangedAttack(Vector3 targetPos, float damage = -1f, GameObject projectileOverride = null, string animTriggerOverride = "")
            {
                //Wait for other animations to finish so we dont step on top or interrupt
                float timeOutAnimationWait = DEATH_ANIM_TIMEOUT;
                // Waits at most DEATH_ANIM_TIMEOUT for other actions, then takes over anyway.
                while (CurrentlyActing && timeOutAnimationWait > 0.0f)
                {
                    timeOutAnimationWait -= Time.deltaTime;
                    if (timeOutAnimationWait <= 0.0f)
                    {
                        Debug.LogWarning("RangedAttack: Timed out waiting for CurrentlyActing flag to stop");
                    }
                    yield return PeglinUtils.WaitObjectAllocator.waitForEndOfFrame;
                }

                CurrentlyActing = true;

                // All three support choices are decided before the animation starts; afterwards
                // the first true one among buff, heal and status wins, and the projectile is only
                // fired when none are true.
                bool shouldBuff = _buffAlliesBehaviour != null && _buffAlliesBehaviour.CheckForBuff() && _enemyManager.Enemies.Count > _buffAlliesBehaviour.numAlliesRequired;
                bool shouldHeal = _healAlliesBehaviour != null && _healAlliesBehaviour.CheckForHeal() && _enemyManager.NumDamagedEnemies() > _healAlliesBehaviour.numDamagedAlliesRequired;
                bool shouldApplyStatusEffect = _applyStatusEffectsToPlayerBehaviour != null && _applyStatusEffectsToPlayerBehaviour.CheckForApplication();

                string triggerToUse = animTriggerOverride;
                if (string.IsNullOrEmpty(triggerToUse))
                {
                    // An explicit trigger override wins; otherwise healers use "heal" and everyone
                    // else uses the attack's ranged animation.
                    triggerToUse = shouldHeal ? "heal" : _enemyAttack.RangedAttackAnimation;
                }

                if (shouldBuff && !string.IsNullOrEmpty(_buffAlliesBehaviour.animOverride))
                {
                    _anim.SetTrigger(_buffAlliesBehaviour.animOverride);
                    _animTriggeredThisFrame = true;
                }
                else if (shouldApplyStatusEffect && !string.IsNullOrEmpty(_applyStatusEffectsToPlayerBehaviour.animOverride))
                {
                    _anim.SetTrigger(_applyStatusEffectsToPlayerBehaviour.animOverride);
                    _animTriggeredThisFrame = true;
                }
                else
                {
                    _anim.SetTrigger(triggerToUse);
                    _animTriggeredThisFrame = true;
                }
                
                yield return PeglinUtils.WaitObjectAllocator.waitForEndOfFrame;

                _animationHasFinished = false;

                // The wait ends at the clip's end or after the clip length of the state read one
                // frame after the trigger.
                float timer = 0;
                var stateInfo = _anim.GetCurrentAnimatorStateInfo(0);
                while (!_animationHasFinished && timer <= stateInfo.length)
                {
                    timer += Time.deltaTime;
                    yield return PeglinUtils.WaitObjectAllocator.waitForEndOfFrame;
                }
                
                if (shouldBuff)
                {
                    if(_enemySfx != null && _enemySfx.SpecialClips.Length > 0)
                    {
                        _audioSource.PlayOneShot(_enemySfx.GetRandomEnemySpecialClip());
                    }

                    OnAllEnemiesBuffed?.Invoke(_buffAlliesBehaviour.buffAmount);

                    if (_buffAlliesBehaviour != null && _buffAlliesBehaviour.additionalStatuses != null)
                    {
                        OnAllEnemiesMultiBuff?.Invoke(_buffAlliesBehaviour.additionalStatuses);
                    }
                }
                else if (shouldHeal)
                {
                    if (_enemySfx != null && _enemySfx.SpecialClips.Length > 0)
                    {
                        _audioSource.PlayOneShot(_enemySfx.GetRandomEnemySpecialClip());
                    }

                    // Heal amount is healAmount + Strength × damageBuffHealMod: 5 + 3 × 2 gives 11
                    // to every enabled enemy.
                    OnEnemiesHealed(_healAlliesBehaviour.healAmount + (GetDamageBuff() * _healAlliesBehaviour.damageBuffHealMod));
                }
                else if (shouldApplyStatusEffect)
                {
                    if (_enemySfx != null && _enemySfx.SpecialClips.Length > 0)
                    {
                        _audioSource.PlayOneShot(_enemySfx.GetRandomEnemySpecialClip());
                    }

                    PlayerStatusEffectController.OnStatusEffectsAdded?.Invoke(_applyStatusEffectsToPlayerBehaviour.statuses);
                }
                else
                {
                    _audioSource?.PlayOneShot(_enemySfx.RangedAttackClip);

                    // Unity runs the nested coroutine to completion, so EndAction only runs after
                    // the projectile lands.
                    yield return SimpleProjectileAttack(targetPos, damage, projectileOverride);
                }

                EndAction();
            }

            public IEnumerator SimpleProjectileAttack(Vector3 targetPos, float damage = -1f, GameObject projectileOverride = null)
            {
                GameObject projectileToUse = projectileOverride == null ? this.Projectile : projectileOverride;

                var projectile = Instantiate(projectileToUse, transform.position + ProjectileStartOffset, Quaternion.identity).GetComponent<Projectile>();
                // Any damage of zero or more overrides the default. Negative damage falls back to
                // the ranged damage plus Strength, or 0 on a blind miss.
                if (damage >= 0)
                {
                    projectile.damage = damage;
                }
                else
                {
                    projectile.damage = MissFromBlind() ? 0f : DamagePerRangedAttack + GetDamageBuff();
                }

                if (projectile.applyEnemyColour)
                {
                    projectile.GetComponent<SpriteRenderer>().color = _renderer.color;
                }

                projectile.CheckForStatusScaling(_numAttacks);
                // Tracked so that OnDisable can report damage and close the blocking operation if
                // the enemy is disabled mid-flight.
                _inflightProjectile = projectile;

                // Keeps the fight from being declared won while the shot is in the air; it is
                // resolved once the projectile lands.
                _enemyManager.CreateVictoryBlockingOperation();

                projectile.Fire(targetPos, ProjectileStartOffset);

                float timer = 0f;
                bool audioPlayed = false;
                while (!projectile.HasHitDestination)
                {
                    // The ranged sound plays once, after sfxStartDelay seconds of flight.
                    if (timer >= projectile.sfxStartDelay && !audioPlayed && _audioSource != null)
                    {
                        audioPlayed = true;
                        _audioSource.PlayOneShot(_enemySfx.RangedAttackClip);
                    }
                    
                    timer += Time.deltaTime;

                    yield return PeglinUtils.WaitObjectAllocator.waitForEndOfFrame;
                }
                
                OnEnemyAttack?.Invoke(projectile.damage, false, this);
                // The projectile's statuses reach the player only when it carried damage and was
                // not dodged.
                if (projectile.damage > 0 && !lastAttackDodged)
                {
                    PlayerStatusEffectController.OnStatusEffectsAdded?.Invoke(projectile.appliedStatusEffects);
                }
                _enemyManager.ResolveVictoryBlockingOperation();
                _inflightProjectile = null;
            }

            private bool MissFromBlind()
            {
                // Miss chance is BLIND_BASE_MISS_CHANCE plus BLIND_ADDITIONAL_PER_STAT per Blind
                // stack, checked against Random.value. Each call rolls once and raises
                // OnEnemyMissed on a miss.
                bool hasChanceToMiss = HasEffect(StatusEffectType.Blind) && UnityEngine.Random.value < StatusEffectData.BLIND_BASE_MISS_CHANCE + (GetEffect(StatusEffectType.Blind).Intensity * StatusEffectData.BLIND_ADDITIONAL_PER_STAT);

                if (hasChanceToMiss)
                {
                    OnEnemyMissed?.Invoke(0f);
                }

                return hasChanceToMiss;
            }

            private void UpdateHealthBar()
            {
                if (HealthBarBarSprite != null)
                {
                    // Shows, for example, 37/100 with the bar at 0.37.
                    HealthBarBarSprite.UpdateSize(Mathf.Max(CurrentHealth / maxHealth, 0));
                    _healthText.text = CurrentHealth.ToString() + "/" + maxHealth.ToString();
                }
            }
            
            /// <summary>
            /// Guards the loot roll so it is taken at most once for this enemy.
            /// </summary>
            private bool _lootRolled;
            
            public virtual void ToggleTargetedUI(bool on)
            {
                _targetingUI.SetTargeting(on);

                if(_enemyUICanvas != null)
                {
                    // Sorting order 1 draws the targeted enemy's canvas above the others, which
                    // stay at 0.
                    _enemyUICanvas.sortingOrder = on ? 1 : 0;
                }
            }

            public void ShakeLockedTargetUI()
            {
                // Stops any running shake first, so repeated calls restart it instead of stacking.
                // The new shake's completion puts the marker back at its starting position.
                _targetingUI.transform.DOKill();
                _targetingUI.transform.DOShakePosition(0.18f, new Vector3(1, 0, 0), 10, 90.0f, false, true).onComplete += ResetLockedTargetUIPosition;
            }

            private void ResetLockedTargetUIPosition()
            {
                _targetingUI.transform.position = _targetingUIInitialPosition;
            }

            public void PlaySpawningAnimation()
            {
                _cbOnSpawnAnimationEnd?.Invoke();
            }

            /// <summary>
            /// Reaction to every hit that got through Damage. It marks the enemy busy, queues
            /// DAMAGED, plays the hit or death clip and sound, waits for both, and on death rolls
            /// loot and raises OnEnemyDestroyed.
            /// </summary>
            private IEnumerator PlayDamagedAnimation(float audioScale = 1f, EnemyDamageSource damageSource = EnemyDamageSource.Unspecified)
            {
                CurrentlyActing = true;
                queuedAnimations.Enqueue(AnimationTypes.DAMAGED);

                string killTriggerState = "";
                if (CurrentHealth <= 0)
                {
                    // Death effects fire before the death clip starts, so allies are buffed and
                    // neighbours damaged right away.
                    EffectsOnDeath();
                    PlayAnimation(DEATH_ANIMATION_STATE);

                    if (_audioSource != null)
                    {
                        _audioSource.PlayOneShot(_enemySfx.GetRandomEnemyDeadClip(), audioScale);
                    }

                    killTriggerState = DEATH_ANIMATION_STATE;
                }
                else
                {
                    PlayAnimation(DAMAGED_ANIMATION_STATE);

                    if (_audioSource != null && _enemySfx != null)
                    {
                        _audioSource.PlayOneShot(_enemySfx.GetRandomEnemyDamagedClip(), audioScale);
                    }

                    killTriggerState = DAMAGED_ANIMATION_STATE;
                }

                // If the animator lacks the trigger parameter, the clip wait below is skipped
                // entirely.
                _animationHasFinished = !AnimatorUtils.HasParameter(_anim, killTriggerState);

                yield return PeglinUtils.WaitObjectAllocator.waitForEndOfFrame;

                float timeSinceDeathStarted = 0.0f;
                // Clip and audio waits share one DEATH_ANIM_TIMEOUT budget, so together they last
                // at most about three seconds.
                while (!_animationHasFinished && timeSinceDeathStarted < DEATH_ANIM_TIMEOUT)
                {
                    timeSinceDeathStarted += Time.deltaTime;
                    yield return null;
                }

                if (timeSinceDeathStarted >= DEATH_ANIM_TIMEOUT)
                {
                    Debug.LogWarning($"Enemy {gameObject.name} death animation timed out after {timeSinceDeathStarted}s");
                }

                //Wait for audio if we have to (The radish rat can lose an audio queue because of how quickly it dies)
                while (_audioSource.isPlaying && timeSinceDeathStarted < DEATH_ANIM_TIMEOUT)
                {
                    timeSinceDeathStarted += Time.deltaTime;
                    yield return null;
                }

                if (timeSinceDeathStarted >= DEATH_ANIM_TIMEOUT)
                {
                    Debug.LogWarning($"Enemy {gameObject.name} death animation timed out after {timeSinceDeathStarted}s");
                }

                if (queuedAnimations.Count > 0)
                {
                    queuedAnimations.Dequeue();
                }
                else
                {
                    Debug.Log("Found no animations to dequeue from Damaged Animation");
                }

                if (CurrentHealth <= 0.0f)
                {
                    if (AchievementManager.AchievementsOn && !_lootRolled && AssetLoading.Instance.EnemyDataTable.TryGetValue(locKey, out EnemyData enemyData))
                    {
                        _lootRolled = true;
                        if (enemyData != null)
                        {
                            // One roll is compared with both rates, so LootDropRate works as a
                            // cumulative threshold. With card 0.1 and loot 0.4, a roll of 0.05
                            // drops a card, 0.25 drops loot, and 0.7 drops nothing.
                            float roll = UnityEngine.Random.Range(0.0f, 1.0f);
                            if (roll < enemyData.CardDropRate)
                            {
                                OnEnemyCardDropped?.Invoke(locKey);
                                var cardObject = Instantiate(enemyManager.cardDropAnimation);
                                CardDropAnimation drop = cardObject.GetComponent<CardDropAnimation>();
                                cardObject.transform.position = this.transform.position;
                                drop.SetupAnimation(enemyManager.playerPosition, this, enemyData);
                                queuedAnimations.Enqueue(AnimationTypes.LOOT_DROP);
                                _externalAnimationHasFinished = false;
                                // Waits, with no timeout, until the drop animation calls
                                // ExternalAnimationHasFinished.
                                while (!_externalAnimationHasFinished)
                                {
                                    yield return PeglinUtils.WaitObjectAllocator.waitForEndOfFrame;
                                }

                                if (queuedAnimations.Count > 0)
                                {
                                    queuedAnimations.Dequeue();
                                }
                                else
                                {
                                    Debug.Log("Found no animations to dequeue from Damaged Animation");
                                }
                            }
                            else if (roll < enemyData.LootDropRate)
                            {
                                OnEnemyLootDropped?.Invoke(locKey);
                                LootDropAnimation gold = enemyData.GetLootDropObject();
                                gold.transform.position = this.transform.position;
                                gold.DoAnimation(enemyManager.playerPosition, this, enemyData.PointsOnLoot);
                                queuedAnimations.Enqueue(AnimationTypes.LOOT_DROP);
                                _externalAnimationHasFinished = false;
                                while (!_externalAnimationHasFinished)
                                {
                                    yield return PeglinUtils.WaitObjectAllocator.waitForEndOfFrame;
                                }

                                if (queuedAnimations.Count > 0)
                                {
                                    queuedAnimations.Dequeue();
                                }
                                else
                                {
                                    Debug.Log("Found no animations to dequeue from Damaged Animation");
                                }
                            }
                            else // no drop
                            {
                                OnEnemyKilled?.Invoke(locKey);
                            }
                        }
                    }

                    // Raised for every death, whether or not loot was rolled.
                    OnEnemyDestroyed.Invoke(this);
                }

                // Clears the busy flag only after the whole death or hit sequence, then informs
                // registered listeners.
                EndAction(true);
                _cbOnDamagedAnimationEnd?.Invoke(this);
            }

            public void ForceDestruction()
            {
                OnEnemyDestroyed.Invoke(this);
            }

            private void EffectsOnDeath()
            {
                BuffAlliesOnDeath buffOnDeathAllies;
                if (TryGetComponent(out buffOnDeathAllies))
                {
                    // A configured buff amount wins; otherwise the dying enemy passes on its own
                    // Strength, and nothing is sent when that is 0.
                    int buffAmt = buffOnDeathAllies.buffAmount > 0 ? buffOnDeathAllies.buffAmount : (GetEffect(StatusEffectType.Strength)?.Intensity ?? 0);

                    if (buffAmt > 0)
                    {
                        OnAllEnemiesBuffed?.Invoke(buffAmt);
                    }
                }

                CreateOrClaimPegboardShieldPegs shieldSpawnOnDeath;
                if (TryGetComponent(out shieldSpawnOnDeath))
                {
                    shieldSpawnOnDeath.OnEnemyDeath();
                }

                GrantCoinsOnDeath grantCoinsOnDeath;
                if(TryGetComponent(out grantCoinsOnDeath))
                {
                    if(grantCoinsOnDeath.coinsToAddDirectly != 0)
                    {
                        Currency.CurrencyManager.Instance.AddGold(grantCoinsOnDeath.coinsToAddDirectly);
                    }
                    if(grantCoinsOnDeath.coinsToAddToBoard != 0)
                    {
                        // Uses the board coin amount for the cruciball modifier when less gold is
                        // available.
                        if (_cruciballManager.IsLessGoldAvailable())
                        {
                            PegManager.AddGoldToPegsRequest.Invoke(grantCoinsOnDeath.cruciballModCoinsToAddToBoard, this.transform.position);
                        }
                        else
                        {
                            PegManager.AddGoldToPegsRequest.Invoke(grantCoinsOnDeath.coinsToAddToBoard, this.transform.position);
                        }
                    }
                    if(grantCoinsOnDeath.animationToEnable != null)
                    {
                        grantCoinsOnDeath.animationToEnable.SetActive(true);
                    }
                }

                LeshyBushBramballIncrementer leshyBushIncrementer;
                if(TryGetComponent(out leshyBushIncrementer))
                {
                    leshyBushIncrementer.IncreaseLeshyBossBramballApplicationIntensity();
                }

                DamageAdjacentEnemiesOnDeath adjacentDeathDamage;
                if(TryGetComponent(out adjacentDeathDamage))
                {
                    // Splash damage is the flat value when set, otherwise meleeDamageModifier ×
                    // (melee damage + Strength). It hits living side neighbours within one slot in
                    // the same row.
                    float damageToUse = adjacentDeathDamage.flatDamage > 0f ? adjacentDeathDamage.flatDamage : adjacentDeathDamage.meleeDamageModifier * (DamagePerMeleeAttack + GetDamageBuff());
                    var slotType = IsFlying ? EnemyManager.SlotType.FLYING : EnemyManager.SlotType.GROUND;

                    // The neighbours are copied into a list before damaging them, so deaths among
                    // them cannot change the sequence being iterated.
                    List<Enemy> adjacentEnemies = _enemyManager.GetSplashRangeEnemies(this, range: 1, aoeType: AoeAttack.AoeType.SIDE, slotType: slotType).ToList();

                    if (adjacentEnemies.Count > 0)
                    {
                        foreach (var adjacentEnemy in adjacentEnemies)
                        {
                            if (adjacentEnemy != null && adjacentEnemy != this && adjacentEnemy.CurrentHealth > 0f)
                            {
                                adjacentEnemy.Damage(damageToUse);
                            }
                        }
                    }
                }
            }

            /// <summary>
            /// Called from outside when a card or loot drop animation ends, releasing the wait in
            /// PlayDamagedAnimation.
            /// </summary>
            public void ExternalAnimationHasFinished()
            {
                _externalAnimationHasFinished = true;
            }

            /// <summary>
            /// The base version only clears the busy flag; subclasses can override it to do more.
            /// </summary>
            protected virtual void EndAction(bool endTurn = true)
            {
                CurrentlyActing = false;
            }

            /// <summary>
            /// Outside signal that the current clip ended, releasing waits in MeleeAttack,
            /// RangedAttack and PlayDamagedAnimation sooner than Update's polling would.
            /// </summary>
            public void AnimationHasFinished()
            {
                _animationHasFinished = true;
            }

            /// <summary>
            /// Outside signal that the melee swing has landed, releasing the contact wait in
            /// MeleeAttack.
            /// </summary>
            public virtual void MeleeAttackMadeContact()
            {
                _meleeAttackMadeContact = true;
            }

            public void RegisterOnSpawnAnimationEnd(System.Action cb)
            {
                _cbOnSpawnAnimationEnd += cb;
            }

            public void UnregisterOnSpawnAnimationEnd(System.Action cb)
            {
                _cbOnSpawnAnimationEnd -= cb;
            }

            public void RegisterOnDamagedAnimationEnd(System.Action<Enemy> cb)
            {
                _cbOnDamagedAnimationEnd += cb;
            }

            public void UnregisterOnDamagedAnimationEnd(System.Action<Enemy> cb)
            {
                _cbOnDamagedAnimationEnd -= cb;
            }

            /// <summary>
            /// Without an animator or a matching trigger parameter the clip counts as finished at
            /// once, so no coroutine waits on a clip that will never play.
            /// </summary>
            protected void PlayAnimation(string trigger)
            {
                if (_anim == null)
                {
                    _animationHasFinished = true;
                    return;
                }

                if (AnimatorUtils.HasParameter(_anim, trigger))
                {
                    _animationHasFinished = false;
                    _anim.SetTrigger(trigger);
                }
                else
                {
                    _animationHasFinished = true;
                }
            }

            /// <summary>
            /// Fades the first CanvasGroup found on this object or its active children to
            /// transparent.
            /// </summary>
            public void FadeOutCanvas(float fadeDuration)
            {
                var canvas = GetComponentInChildren<CanvasGroup>();
                if (canvas != null)
                {
                    canvas.DOFade(0.0f, fadeDuration);
                }
            }

            /// <summary>
            /// Does nothing in this class; subclasses can override it for end-of-turn work.
            /// </summary>
            public virtual void DoEndOfTurnCleanup()
            {
            }
        }
    }
}
