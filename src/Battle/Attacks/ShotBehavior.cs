/*
 * Drives one projectile: OnEnable resets it, Initialize supplies its attack, audio source and
 * relic manager, Fire launches it, and trigger collisions resolve it. The shot type decides hits:
 * normal shots stop at the first enemy, pinpoint shots react only to their target, pierce shots
 * pass a set number of enemies then revert, and overflow shots report every hit without stopping.
 * Results go out through OnShotHit, whose flag says whether the attack finished. Relic effects and
 * a crit behaviour can turn shots into pierce shots.
 */
using UnityEngine;
using Relics;
using Currency;
using Battle.Attacks.DamageModifiers;
using Battle.Enemies;
using Battle.StatusEffects;
using UnityEngine.Serialization;

namespace Battle.Attacks
{
    [RequireComponent(typeof(Collider2D))]
    [RequireComponent(typeof(Rigidbody2D))]
    public class ShotBehavior : MonoBehaviour
    {
        /// <summary>
        /// attackFinished is true when the shot is done: it stopped on an enemy, hit a wall, ended
        /// on its kill timer or flew too far. It is false for hits the shot passes through.
        /// </summary>
        public delegate void ShotHit(Enemy enemy, ShotBehavior behavior, bool attackFinished);
        public delegate void ShotDisabled(ShotBehavior shot);
        public ShotHit OnShotHit;
        public ShotDisabled OnShotDisabled;

        // Once the shot travels this far in the x direction without hitting
        // an enemy or an obstacle, it's destroyed.
        public const float X_DISTANCE_AUTO_DESTROY = 100;

        [Header("Shot Properties")]
        [SerializeField] float _minForce = 100;
        [SerializeField] float _maxForce = 900;
        [SerializeField] float _forcePerPeg = 50;
        [SerializeField] Vector3 _minSize = new Vector3(.2f, .2f, 1);
        [SerializeField] Vector3 _maxSize = new Vector3(2, 2, 1);
        [Tooltip("Can this attack target air?")]
        [SerializeField] bool _canAimUp = true;
        /// <summary>
        /// Animator state played during a startup delay. The value "none" skips it.
        /// </summary>
        [SerializeField] string _startupAnimationState = "ice_charge";
        [SerializeField] Vector3 _startupOffset = Vector3.zero;
        /// <summary>
        /// Forces at or above this value pick the fast attack clip, and lower forces pick the slow
        /// one.
        /// </summary>
        [SerializeField] float _sfxChangeForceThreshold = 500f;

        [SerializeField] GameObject _explosionPrefab;
        [SerializeField] GameObject _startupSpawn = null;

        private ProjectileAttack _attack;
        private Animator _anim;
        private Collider2D _collider;
        private SpriteRenderer _renderer;
        private Rigidbody2D _rigid;
        private GameObject _explosion;
        private RelicManager _relicManager;
        private AudioSource _sfxAudioSource;
        /// <summary>
        /// Launch point captured in OnEnable. Fire, Whiff and OnDisable move the shot back here,
        /// and Update measures travel from it.
        /// </summary>
        private Vector2 _initialPos;
        private Enemy _target;
        /// <summary>
        /// Counted pierce hits in the current pierce. It is reset on enable and again when the
        /// pierce is used up.
        /// </summary>
        private int _pierceCount;
        private bool _isReverseAttack;

        [SerializeField] ShotType _shotType = ShotType.NORMAL;
        /// <summary>
        /// Type to restore once a granted pierce runs out. It holds the enum default, NORMAL, until
        /// one of the conversions saves a type.
        /// </summary>
        private ShotType _previousShotType;
        [SerializeField] int _enemiesToPierce;

        [Header("Animation Data")]
        [SerializeField] bool _shouldRotate;
        /// <summary>
        /// Seconds before force and the launch sound are applied. Zero applies both at once.
        /// </summary>
        [SerializeField] float _startupDelay;
        /// <summary>
        /// When positive, the shot is stopped after this delay and disabled after
        /// _delayAnimationEnd more seconds. That ends the attack without any collision.
        /// </summary>
        [SerializeField] float _delayToKillMovement;
        [SerializeField] float _delayAnimationEnd;

        [Header("Audio")]
        public AttackSfx AttackSfx;
        [SerializeField] float _audioStartupDelay;
        /// <summary>
        /// Zero until Initialize supplies an attack. A wall hit with zero damage plays the whiff
        /// clip.
        /// </summary>
        public float shotDamage
        {
            get
            {
                if (_attack != null)
                {
                    return _attack.shotDamage;
                }
                return 0;
            }
        }

        public bool isNaturalOverflow => this._shotType == ShotType.OVERFLOW;
        /// <summary>
        /// Normal shots also count as overflow while NORMAL_ATTACKS_OVERFLOW is active. This reads
        /// _relicManager, so Initialize must have run first.
        /// </summary>
        public bool isOverflowShot => this._shotType == ShotType.OVERFLOW || (this._shotType == ShotType.NORMAL && this._relicManager.RelicEffectActive(RelicEffect.NORMAL_ATTACKS_OVERFLOW));
        public bool isPierceShot => this._shotType == ShotType.PIERCE;
        public bool canAimUp => this._canAimUp;
        public bool isReverseAttack => this._isReverseAttack;

        public void Initialize(ProjectileAttack attack, AudioSource sfxAudioSource, RelicManager relicManager)
        {
            this._attack = attack;
            this._sfxAudioSource = sfxAudioSource;
            this._relicManager = relicManager;
            // With ALL_ATTACKS_PIERCE, normal and overflow shots become one-enemy pierce shots and
            // remember their old type. Shots that already pierce get one more enemy, and pinpoint
            // shots are left alone.
            if (_relicManager.RelicEffectActive(RelicEffect.ALL_ATTACKS_PIERCE))
            {
                if (this._shotType == ShotType.NORMAL || this._shotType == ShotType.OVERFLOW)
                {
                    this._previousShotType = this._shotType;
                    this._shotType = ShotType.PIERCE;
                    this._enemiesToPierce = 1;
                }
                else if (this._shotType == ShotType.PIERCE)
                {
                    this._enemiesToPierce++;
                }
            }
        }

        void OnEnable()
        {
            if (_startupSpawn != null)
            {
                // The startup object's position is the launch point when one is set; otherwise the
                // shot's own position is used. The offset is added in both cases.
                _initialPos = _startupSpawn.transform.position + _startupOffset;
            }
            else
            {
                _initialPos = transform.position + _startupOffset;
            }

            // Sets all components based on if they are empty or not
            if (_anim == null)
            {
                _anim = GetComponentInChildren<Animator>();
            }

            if (_collider == null)
            {
                _collider = GetComponent<Collider2D>();
            }

            if (_renderer == null)
            {
                _renderer = GetComponentInChildren<SpriteRenderer>();
            }

            if (_rigid == null)
            {
                _rigid = GetComponent<Rigidbody2D>();
            }

            if (_explosionPrefab != null)
            {
                // A fresh, inactive explosion is parented to the shot on each enable. OnDisable
                // destroys it again.
                _explosion = Instantiate(_explosionPrefab, transform.position, Quaternion.identity, transform);
                _explosion.SetActive(false);
            }

            // The shot starts hidden and non-colliding, so nothing is hit before Fire.
            _renderer.enabled = false;
            _collider.enabled = false;
            _rigid.velocity = Vector3.zero;
            _rigid.isKinematic = false;
            if (_anim != null)
            {
                _anim.enabled = true;
            }

            _pierceCount = 0;
        }

        public void Fire(int forceMultiplier, Enemy target, int critCount = 0)
        {
            // A crit with CRITS_PROVIDE_PIERCE turns into pierce through critCount enemies, and
            // the relic use is only attempted when critCount is above zero. Example: 2 crits make
            // a normal shot pierce 2 enemies, or add 2 to an existing pierce.
            if (critCount > 0 && _relicManager != null && _relicManager.AttemptUseRelic(RelicEffect.CRITS_PROVIDE_PIERCE))
            {
                if (this._shotType == ShotType.NORMAL || this._shotType == ShotType.OVERFLOW)
                {
                    this._previousShotType = this._shotType;
                    this._shotType = ShotType.PIERCE;
                    this._enemiesToPierce = critCount;
                }
                else if (this._shotType == ShotType.PIERCE)
                {
                    this._enemiesToPierce += critCount;
                }
            }

            var critPierceBehavior = this.GetComponent<AttackBehaviours.CritsGrantPierceAttackBehaviour>();
            if (critPierceBehavior != null && critCount > 0)
            {
                // The behaviour caps its pierce at maxPierceAmount, so 3 crits with a cap of 2
                // pierce 2. It stacks with the relic above, and both can add to the same shot.
                var pierce = Mathf.Min(critCount, critPierceBehavior.maxPierceAmount);
                if (this._shotType == ShotType.NORMAL || this._shotType == ShotType.OVERFLOW)
                {
                    this._previousShotType = this._shotType;
                    this._shotType = ShotType.PIERCE;
                    this._enemiesToPierce = pierce;
                }
                else if (this._shotType == ShotType.PIERCE)
                {
                    this._enemiesToPierce += pierce;
                }
            }

            _target = target;
            _rigid.velocity = Vector3.zero;

            transform.position = _initialPos;
            _renderer.enabled = true;
            _collider.enabled = true;

            // Example: multiplier 10 at 50 per peg gives 500, inside the default 100–900 range.
            // Multiplier 1 gives 50, which is raised to 100.
            float force = Mathf.Clamp(forceMultiplier * _forcePerPeg, _minForce, _maxForce);
            // A launch point past x = 15 marks a reverse attack. The force is negated so the shot
            // flies leftward.
            if (transform.position.x > 15)
            {
                _isReverseAttack = true;
                force = -force;
            }
            else
            {
                _isReverseAttack = false;
            }

            if (_maxForce != 0)
            {
                // Scale grows with force / _maxForce; Vector3.Lerp clamps the ratio to 0..1.
                // Example: 450 of 900 lands halfway between the sizes, and a reversed shot's
                // negative ratio stays at _minSize. The _maxForce check avoids dividing by zero.
                transform.localScale = Vector3.Lerp(_minSize, _maxSize, force / _maxForce);
            }

            _rigid.gravityScale = 0;

            // The clip is chosen on the signed force, so reversed shots, with negative force, pick
            // the slow clip at the default threshold.
            AudioClip audioClip = (force >= this._sfxChangeForceThreshold) ? this.AttackSfx.FastAttackClip : this.AttackSfx.SlowAttackClip;

            if (_startupSpawn != null)
            {
                // Spawns a copy of the startup object; the shot keeps no reference to the copy.
                Instantiate(_startupSpawn);
            }
            // Delays adding force when a startup delay is set
            if (_startupDelay > 0)
            {
                if (_startupAnimationState != "none" && _anim != null)
                {
                    _anim.Play(_startupAnimationState);
                }
                // Force and sound run on separate coroutines, timed by _startupDelay and
                // _audioStartupDelay respectively.
                StartCoroutine(DelayAddForce(target, force));
                StartCoroutine(DelayPlaySfx(audioClip));
            }
            else
            {
                ApplyFiringForce(target, force);
                this._sfxAudioSource?.PlayOneShot(audioClip);
            }

            if (_delayToKillMovement > 0)
            {
                StartCoroutine(DelayKillForce(_delayToKillMovement, _delayAnimationEnd));
            }
        }

        public void Whiff()
        {
            // Shows a minimum-size shot at the launch point with light gravity and a small push to
            // the right, so it drops short. It sets no target and raises no event itself.
            transform.position = _initialPos;
            transform.localScale = _minSize;
            _renderer.enabled = true;
            _collider.enabled = true;
            _rigid.gravityScale = .5f;
            _rigid.AddForce(Vector3.right * 5);
        }

        private System.Collections.IEnumerator DelayAddForce(Enemy target, float force)
        {
            yield return new WaitForSeconds(_startupDelay);
            this.ApplyFiringForce(target, force);
        }

        private void ApplyFiringForce(Enemy target, float force)
        {
            // Direction resets to right first, so an earlier aim does not carry over.
            transform.right = Vector3.right;
            // Only flying targets get an aimed direction, and only when the shot may aim up and
            // FLYING_HORIZONTAL_PIERCE is not active. The target needs a TargetingUI child to aim
            // at.
            if (target != null && target.IsFlying && _canAimUp && !this._relicManager.RelicEffectActive(RelicEffect.FLYING_HORIZONTAL_PIERCE))
            {
                Vector2 dir = target.GetComponentInChildren<TargetingUI>().transform.position - transform.position;
                // When the shot starts right of the target, the direction is flipped. A negative
                // reverse-attack force then still carries it toward the target.
                if (transform.position.x > target.transform.position.x)
                {
                    transform.right = -dir;
                }
                else
                {
                    transform.right = dir;
                }
            }

            _rigid.AddForce(transform.right * force);

            if (_shouldRotate)
            {
                // Torque is opposite in sign to the force, so the spin follows the firing
                // direction.
                _rigid.AddTorque(-force);
            }
        }

        private System.Collections.IEnumerator DelayPlaySfx(AudioClip audioClip)
        {
            yield return new WaitForSeconds(this._audioStartupDelay);
            this._sfxAudioSource?.PlayOneShot(audioClip);
        }

        private System.Collections.IEnumerator DelayKillForce(float delay, float endAnimationDelay)
        {
            yield return new WaitForSeconds(delay);
            // Stopping the velocity first lets the end animation play in place. The shot is then
            // disabled and the attack reported finished.
            _rigid.velocity = Vector3.zero;
            yield return new WaitForSeconds(endAnimationDelay);
            this.DisableShot();
            this.OnShotHit?.Invoke(null, this, true);
        }

        void Update()
        {
            // Destroy shot if it travels a set amount in the x direction
            if (transform.position.x > _initialPos.x + X_DISTANCE_AUTO_DESTROY)
            {
                Debug.LogWarning("Shot being destroyed after missing a shot and flying forever.");
                // Only rightward travel is checked, so reversed shots moving left never reach
                // this.
                this._rigid.gravityScale = 0;
                this._rigid.velocity = Vector2.zero;
                _renderer.enabled = false;
                _collider.enabled = false;
                if (_explosion != null)
                {
                    _explosion.SetActive(true);
                }
                this.OnShotHit?.Invoke(null, this, true);
            }
        }


        private void OnTriggerEnter2D(Collider2D collision)
        {

            Enemy enemy = collision.GetComponent<Enemy>();

            StatusEffect transEffect = null;
            if (enemy != null)
            {
                // Transpherency decides whether a normal shot stops and whether a pierce hit is
                // counted.
                transEffect = enemy.GetEffect(StatusEffectType.Transpherency);
            }

            // Special interactions with overflowed enemies will be handled by ProjectileAttack
            if (enemy != null && isOverflowShot)
            {
                // Overflow is checked first, so normal shots made overflow by the relic never
                // reach the normal branch.
                this._sfxAudioSource?.PlayOneShot(this.AttackSfx.OnHitClip);
                this.OnShotHit?.Invoke(enemy, this, false);
            }
            else if (enemy != null && this._shotType == ShotType.NORMAL) /// Typical shot
            {
                this._sfxAudioSource?.PlayOneShot(this.AttackSfx.OnHitClip);

                // An enemy with Transpherency is hit but not stopped at, so the normal shot keeps
                // flying.
                if (transEffect == null)
                {
                    DisableShot();
                    this.OnShotHit?.Invoke(enemy, this, true);
                }
                else
                {
                    this.OnShotHit?.Invoke(enemy, this, false);
                }
            }
            else if (enemy != null && this._shotType == ShotType.PINPOINT && enemy == _target)
            {
                // Pinpoint shots react only to their own target. Other enemies fall through every
                // branch and are ignored.
                DisableShot();
                this._sfxAudioSource?.PlayOneShot(this.AttackSfx.OnHitClip);
                this.OnShotHit?.Invoke(enemy, this, true);
            }
            // Pierce shots
            else if (enemy != null && this._shotType == ShotType.PIERCE)
            {
                // Transpherency at intensity 10 or more lets the shot pass without using up
                // pierce, though the hit is still reported.
                if (transEffect == null || transEffect.Intensity < 10)
                {
                    this._pierceCount += 1;
                }
                // The relic use is attempted on the first counted pierce only.
                if (this._pierceCount == 1)
                {
                    this._relicManager.AttemptUseRelic(RelicEffect.ALL_ATTACKS_PIERCE);
                }
                this._sfxAudioSource?.PlayOneShot(this.AttackSfx.OnHitClip);
                this.OnShotHit?.Invoke(enemy, this, false);
                // Example: with _enemiesToPierce 2, the second counted hit resets the count and
                // restores the previous type. The next enemy is then handled as that type would
                // be. The pierce hit itself still reports the attack unfinished.
                if (this._pierceCount >= this._enemiesToPierce)
                {
                    this._pierceCount = 0;
                    this._shotType = this._previousShotType;
                }
            }
            else if (collision.gameObject.CompareTag("Wall"))
            {
                // A wall ends any shot type. The whiff clip plays only when the attack carries no
                // damage.
                _rigid.gravityScale = 0;
                DisableShot();
                if (this.shotDamage <= 0f)
                {
                    this._sfxAudioSource?.PlayOneShot(this.AttackSfx.OnWhiffClip);
                }
                this.OnShotHit?.Invoke(null, this, true);
            }

        }

        /// <summary>
        /// Stops and hides the shot and shows its explosion, then tells OnShotDisabled listeners.
        /// The GameObject stays active, so running coroutines and Update continue.
        /// </summary>
        public void DisableShot()
        {
            this._rigid.velocity = Vector2.zero;
            this._collider.enabled = false;
            this._renderer.enabled = false;
            if (this._anim != null)
            {
                this._anim.enabled = false;
            }

            if (this._explosion != null)
            {
                this._explosion.SetActive(true);
            }
            this.OnShotDisabled?.Invoke(this);
        }

        void OnDisable()
        {
            // Moves the shot back to its launch point and destroys the explosion created in
            // OnEnable.
            transform.position = _initialPos;
            if (_explosion != null)
            {
                Destroy(_explosion);
            }
        }

        /// <summary>
        /// Sets the pierce directly without saving the current type. When the pierce runs out, the
        /// type reverts to whatever _previousShotType last held.
        /// </summary>
        public void SetShotTypePierce(int enemiesToPierce)
        {
            this._shotType = ShotType.PIERCE;
            this._enemiesToPierce = enemiesToPierce;
        }

        public enum ShotType
        {
            NORMAL,
            PINPOINT,
            PIERCE,
            OVERFLOW
        }
    }
}
