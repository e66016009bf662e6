/*
 * Runs a standard pachinko peg: it reacts to ball collisions, decides whether a hit pops the peg,
 * and converts it between regular, special, dull, vine and bomb forms while keeping sprites,
 * colliders and physics materials consistent with that form. A collision enters through
 * OnCollisionEnter2D or an external DoPegCollision call, which applies ball effects, slime and
 * shields, then calls PegActivated; PegActivated raises the hit events and either pops the peg or
 * collects one coin. Popping runs a scale tween whose completion switches the peg to its popped
 * colliders and destroyed sprite. Reset restores the regular state, and SoftReset runs it at turn
 * end.
 */
using System.Collections.Generic;
using System.Linq;
using Battle;
using Battle.Pachinko;
using Battle.PegBehaviour;
using Battle.Pachinko.BallBehaviours;
using DG.Tweening;
using MoreMountains.Feedbacks;
using UnityEngine;
using Relics;

/// <summary>
/// Keeps two kinds of bounce count: _numBounces, which PegActivated and ShouldPopPegOnHit use to
/// pop the peg, and a per-ball collision tally that is cleared whenever a shot is fired.
/// </summary>
public class RegularPeg : Peg
{
    /// <summary>
    /// A bit mask with only bit 15 set, so it selects just layer 15 in a Physics2D layer-mask
    /// query.
    /// </summary>
    public static readonly int PEG_LAYERMASK = 1 << 15;
    #region Serialized Fields

    [Header("Regular Peg Properties")] [SerializeField]
    protected float _endBattleFadeTime = 1f;

    /// <summary>
    /// Size of the impulse that the meteorite-style relics in DoPegCollision give the ball, in the
    /// direction from the peg centre to the ball.
    /// </summary>
    private const float BOMB_RELIC_FLING_FORCE = 450f;
    public float bombRelicFlingForce => BOMB_RELIC_FLING_FORCE;

    /// <summary>
    /// When a ball ignores this peg, DoPegCollision pops it once _numBounces reaches one less than
    /// this. PegActivated also uses it to stop OnPegActivated from firing on force-pops after this
    /// many overlap activations.
    /// </summary>
    protected const int BouncesToForcePop = 10;

    [Header("Visuals")]
    [SerializeField]
    public Sprite _regularSprite;

    [SerializeField] public Sprite _dullSprite;
    [SerializeField] public Sprite _previouslyClearedSprite;
    [SerializeField] protected Sprite _bonusSprite;
    [SerializeField] private Sprite _resetSprite;
    [SerializeField] private Sprite _persistantResetSprite;
    [SerializeField] private Sprite _critSprite;
    [SerializeField] private Sprite _persistantCritSprite;
    [SerializeField] protected Sprite _destroyedSprite;
    [SerializeField] private Sprite _vinePegSprite;
    [SerializeField] protected GameObject _bombPrefab;
    [SerializeField] private PhysicsMaterial2D _regularPegMaterial;
    [SerializeField] private PhysicsMaterial2D _dullPegMaterial;
    #endregion

    [Tooltip("If true, this peg will be unable to be selected as a special peg. Useful for preventing nearly-impossible refresh peg positions")]
    public bool specialPegBlocker;
    [Tooltip("If true, this peg will be unable to have coins added to it randomly.")]
    public bool coinBlocker;

    #region Non-Serialized Fields

    /// <summary>
    /// After the first collider hit from a ball, each later hit first compares the stored count
    /// with this value and then increments it. The first hit stores 1, and the nth hit compares
    /// n-1, so the ball is destroyed from the 102nd hit in one shot onward.
    /// </summary>
    private const int MAX_HITS_PER_SHOT = 100;
    
    /// <summary>
    /// The scale read in Start. ResetRendererStatus restores it after the destruction tween has
    /// stretched and squashed the peg.
    /// </summary>
    protected Vector3 _initialVector = Vector3.one;
    private SpriteRenderer _renderer;
    private Animator _animator;
    protected MMFeedbacks _feedbacks;
    private Sequence _destructionSequence;
    private RegularPegSlimeBehaviour _slimeBehaviour;

    /// <summary>
    /// The collider's own material, read in Awake before Start can replace it with a slime
    /// material. RemoveSlime puts this material back.
    /// </summary>
    private PhysicsMaterial2D _defaultPhysicsMat;
    /// <summary>
    /// True when the current collider hit applied a slime. ShouldPopPegOnHit then keeps the peg
    /// alive, and PegActivated skips the heal-slime heal for that hit.
    /// </summary>
    private bool _slimedThisHit;
    private InvisibleOnAwake _invis;
    /// <summary>
    /// Set when a ball hits the peg through its popped collider. The next OnCollisionEnter2D is
    /// then ignored, and Update clears the flag at the following frame.
    /// </summary>
    protected bool _revivedPegThisFrame;
    /// <summary>
    /// Keyed by ball GameObject, so that several balls in the same shot are counted separately.
    /// ResetNumTimesHitThisShot empties it on every OnShotFired.
    /// </summary>
    private Dictionary<GameObject, int> _numTimesHitThisShot = new();
    private bool _shieldedThisHit;
    #endregion

    #region Unity Methods

    protected override void Awake()
    {
        base.Awake();
        
        // Either component may be missing. Later code checks _feedbacks for null before playing
        // it.
        _feedbacks = GetComponent<MMFeedbacks>();
        _slimeBehaviour = GetComponentInChildren<RegularPegSlimeBehaviour>(true);

        if (_collider != null)
        {
            _defaultPhysicsMat = _collider.sharedMaterial;
        }

        // SlimeOnlyPeg subclasses are exempt from the persistent-sprite fallbacks below and may
        // leave those sprites unset.
        SlimeOnlyPeg slimeOnlyPeg = this as SlimeOnlyPeg;
        
        if (_persistantResetSprite == null && slimeOnlyPeg == null)
        {
            // Falling back to the normal reset sprite means a bonus special peg still shows
            // something, just without the persistent look.
            _persistantResetSprite = _resetSprite;
            Debug.LogWarning(
                "Persistent reset sprite not set. Defaulting to regular reset sprite.");
        }

        if (_persistantCritSprite == null && slimeOnlyPeg == null)
        {
            _persistantCritSprite = _critSprite;
            Debug.LogWarning(
                "Persistent crit sprite not set. Defaulting to regular crit sprite.");
        }
    }


    protected override void Start()
    {
        base.Start();

        _invis = GetComponent<InvisibleOnAwake>();
        // _slimeBehaviour is looked up with inactive children included in Awake, so a child that
        // starts inactive can be turned on here for pegs that begin with a slime.
        if (slimeType != SlimeType.None)
        {
            _slimeBehaviour.gameObject.SetActive(true);
            SpriteRenderer slimeRenderer = _slimeBehaviour.GetComponent<SpriteRenderer>();
            if (slimeRenderer != null)
            {
                slimeRenderer.color = _slimeBehaviour.GetColorForSlimeType(slimeType);
            }
        }

        if (slimeType != SlimeType.None && _collider != null)
        {
            // The slime material is set first. A non-null result from GetMaterialForSlimeAndBuffs
            // then takes priority over it.
            _collider.sharedMaterial = _slimeBehaviour.GetMaterialForSlimeType(slimeType);

            PhysicsMaterial2D matOverride = GetMaterialForSlimeAndBuffs();
            if (matOverride != null)
            {
                _collider.sharedMaterial = matOverride;
            }
        }

        // Read in Start rather than Awake, so the scale kept here is the one in place once every
        // Awake has run.
        _initialVector = transform.localScale;
    }

    protected override void OnEnable()
    {
        // The renderer and animator are fetched here because OnEnable can run before Awake has set
        // them in a subclass chain, and the sprite logic below needs the renderer.
        CheckComponentRefs();
        base.OnEnable();

        // Revert back to the regular peg sprite, unless we're destroyed 
        //      (only needed on this subclass because of COMBO peg type)
        if (_renderer != null && _renderer.sprite != _destroyedSprite && pegType != PegType.RESET &&
            pegType != PegType.CRIT && pegType != PegType.DULL)
        {
            if (BattleController.criticalActive)
            {
                _renderer.sprite = _bonusSprite;
            }
            else
            {
                _renderer.sprite = _cleared ? _previouslyClearedSprite : _regularSprite;
            }
        }

        // These four subscriptions are removed one for one in OnDisable, so a disabled peg does
        // not react to crit toggles, turn ends or shot starts.
        BattleController.onCriticalHitActivated += ConvertToBonusPeg;
        BattleController.onCriticalHitDeactivated += ConvertToRegularPeg;
        BattleController.OnTurnComplete += SoftReset;
        PachinkoBall.OnShotFired += ResetNumTimesHitThisShot;
    }

    private void CheckComponentRefs()
    {
        // Looks each reference up only if it is still null, so repeated OnEnable calls reuse the
        // cached components.
        if (_renderer == null) _renderer = GetComponent<SpriteRenderer>();
        if (_animator == null) _animator = GetComponent<Animator>();
    }

    private void OnDisable()
    {
        BattleController.onCriticalHitActivated -= ConvertToBonusPeg;
        BattleController.onCriticalHitDeactivated -= ConvertToRegularPeg;
        BattleController.OnTurnComplete -= SoftReset;
        PachinkoBall.OnShotFired -= ResetNumTimesHitThisShot;
    }

    private void Update()
    {
        // This is, weirdly, to keep pegs from tilting.
        transform.rotation = Quaternion.identity;
        if (_revivedPegThisFrame) _revivedPegThisFrame = false;
    }

    private void OnCollisionEnter2D(Collision2D collision)
    {
        if (_revivedPegThisFrame)
        {
            // Since we're reviving and re-computing collision stuff, we don't want to use the already-
            // activated peg to crash the game
            _revivedPegThisFrame = false;
            return;
        }

        // GetComponent returns null for colliders that are not balls. DoPegCollision returns at
        // once on a null ball.
        PachinkoBall pachinko = collision.collider.GetComponent<PachinkoBall>();
        DoPegCollision(pachinko);
    }

    #endregion

    #region Public Methods

    public override void PegActivated(bool playAudio = true, bool forcePop = false)
    {
        // A peg that is inactive in the hierarchy does nothing at all: no events, no bounce count
        // and no coin.
        if (!gameObject.activeInHierarchy) return;

        // A shielded peg is only activated if the shield-damage relic is used here. Otherwise the
        // whole activation, including the bounce count, is skipped.
        if (TestShieldPegsOnActivated())
        {
            // Shielded pegs only activate when the shield damage relic can be used
            bool relicWasUsed = relicManager.AttemptUseRelic(RelicEffect.SHIELD_PEGS_ADD_DAMAGE);
            if (!relicWasUsed) return;
        }
        _cleared = true;
        // The bounce is counted before ShouldPopPegOnHit runs, which is why that check compares
        // against BouncesToPop - 1.
        ++_numBounces;
        
        // The type before this hit is kept because Reset, a pop or a vine removal below may change
        // pegType. The events and audio report the type that was actually hit.
        PegType previousType = pegType;
        if (pegType == PegType.RESET)
        {
            // Right after a duplication, a reset peg is not reset, so the new copy keeps its reset
            // state for this hit.
            if (!justDuplicated)
            {
              Reset(BattleController.criticalActive);  
            }

            if (relicManager.AttemptUseRelic(RelicEffect.REFRESH_PEGS_SPLASH))
            {
                StartCoroutine(RefreshSplash());
            }
        }

        if (pegType == PegType.VINE)
        {
            bramballVine.DestroyVine(true);
        }

        // The heal starts at 1 and rises by whole steps of the buff size. For example, a buff of
        // 12 with a divisor of 5 heals 1 + floor(12 / 5) = 3. Debuffs also add to the heal through
        // their own divisor. A hit that has just applied the slime does not heal.
        if (slimeType == SlimeType.HealSlime && !_slimedThisHit && !IsDisabled())
        {
            float healAmount = 1f;
            if (buffAmount > 0)
            {
                healAmount += Mathf.Floor((float)buffAmount / Peg.BUFF_PER_HEAL_INCREASE);
            }
            else if (buffAmount < 0)
            {
                healAmount += Mathf.Floor((float)Mathf.Abs(buffAmount) / Peg.DEBUFF_PER_HEAL_INCREASE);
            }
            PlayerHealthController.OnExternalHealRequested?.Invoke(healAmount);
            OnSlimedPegAudioRequest?.Invoke(slimeType);
        }

        OnPegHit.Invoke(previousType, this);
        // OnPegActivated unless we're over the max-bounce limit and being force-popped.
        //  Used to avoid oversight in the relic manager.
        if (overlapActivationsThisShot < BouncesToForcePop || !forcePop)
        {
            OnPegActivated.Invoke(previousType, this);
        }
        
        if (playAudio) OnPegAudioRequest?.Invoke(previousType);
        
        if (_feedbacks != null) _feedbacks.PlayFeedbacks();

        // A pop collects every coin inside PopPeg, while a hit that does not pop collects one coin
        // through CollectCoin.
        if (forcePop || ShouldPopPegOnHit()) PopPeg();
        else CollectCoin();
        
        
        CheckForRelicBuff();
        // Cleared again here because ShouldPopPegOnHit is skipped on a forced pop and so would not
        // have cleared it.
        justDuplicated = false;
    }

    #endregion

    #region Private Methods

    /// <summary>
    /// The regular collider and trigger replace the popped ones. The special-peg collider stays off
    /// until ConvertPegToType turns a peg into CRIT or RESET.
    /// </summary>
    protected void SwitchToRegularColliders()
    {
        _collider.enabled = true;
        _trigger.enabled = true;

        _poppedPegTrigger.enabled = false;
        _poppedPegCollider.enabled = false;

        _specialPegCollider.enabled = false;
    }

    /// <summary>
    /// After this runs, IsDisabled and IsPopped return true at once, while the destruction tween is
    /// still playing.
    /// </summary>
    protected void DisableRegularColliders()
    {
        _collider.enabled = false;
        _trigger.enabled = false;

        _specialPegCollider.enabled = false;
    }
    /// <summary>
    /// Called only once the destruction tween ends, so a ball cannot hit the popped colliders
    /// mid-animation.
    /// </summary>
    protected void EnablePoppedColliders()
    {
        _poppedPegTrigger.enabled = true;
        _poppedPegCollider.enabled = true;
    }

    private void PopPeg()
    {
        // Colliders go off first so that later checks such as IsDisabled treat the peg as popped
        // straight away.
        DisableRegularColliders();

        ResetShieldOverlay();

        // if we're popping, make sure to collect any unclaimed coins
        CollectCoins();

        // Any special type is dropped when the peg pops, so a popped crit or reset peg will come
        // back as a regular peg.
        pegType = PegType.REGULAR;
        PlayDestructionAnimation();

        RemoveSlime();
    }


    public override void RemoveSlime(bool forceRemoval = false)
    {
        if (slimeType != SlimeType.None)
        {
            // The slime visual is always told to start its destruction. The type and material are
            // cleared only for slimes that do not survive a pop, unless forceRemoval is set.
            _slimeBehaviour.StartSlimeDestruction();
            if (!ShouldIgnoreSlimeOnPegPop(slimeType) || forceRemoval)
            {
                slimeType = SlimeType.None;
                _collider.sharedMaterial = _defaultPhysicsMat;
            }
        }
    }

    public override bool ShouldPopPegOnHit()
    {
        // A freshly duplicated peg survives its first check. The flag is consumed here, so the
        // next hit is judged normally.
        bool ret = justDuplicated;
        justDuplicated = false;

        if (ret) return false;

        // The order matters: immunity from this hit's slime or shield, an indestructible type, an
        // already popped collider or an active shield all win over fragility and the bounce limit
        // below.
        if (_slimedThisHit || _shieldedThisHit || PegTypeIndestructible(pegType) || _collider.enabled == false ||
            _shielded)
            return false;

        // Fragile slime or reaching the bounce limit pops the peg even if this hit was otherwise
        // blocked, and even if the unpoppable-pegs relic is active.
        if (FragileFromSlime() || _numBounces >= BouncesToPop - 1)
        {
            // Force base popping on last bounce; setting this via a variable didn't work
            //  because of how we determine cleared state.
            return true;
        }

        if (_blockPoppingFromThisHit || IndestructibleFromSlime())
        {
            return false;
        }

        // With no other rule deciding, any hit pops the peg unless the unpoppable-pegs relic is
        // active.
        return !relicManager.RelicEffectActive(RelicEffect.UNPOPPABLE_PEGS);
    }

    private void PlayDestructionAnimation()
    {
        _destructionSequence = DOTween.Sequence();
        // The sign of the x scale keeps a mirrored peg mirrored. For example, a scale x of -1
        // tweens to -1.5 and then to -0.3.
        float direction = Mathf.Sign(transform.localScale.x);
        float stretchX = 1.5f * direction;
        float squishX = 0.3f * direction;
        // Stretches over 0.1 s and squashes over 0.3 s. OnDestroyAnimationEnded then swaps in the
        // popped colliders and restores the stored scale.
        _destructionSequence.Append(transform.DOScale(new Vector3(stretchX, 1.5f), 0.1f))
            .Append(transform.DOScale(new Vector3(squishX, 0.3f), 0.3f))
            .OnComplete(OnDestroyAnimationEnded);
    }

    private void SoftReset()
    {
        // Runs on every turn completion. Only active regular pegs, and crit pegs that are neither
        // bonus pegs nor covered by the duplicate-special-pegs relic, go back to the full regular
        // state. A popped regular peg counts as disabled, so it stays popped.
        if ((!IsDisabled() && pegType == PegType.REGULAR) ||
            (pegType == PegType.CRIT && !isBonusSpecialPeg && !relicManager.RelicEffectActive(RelicEffect.DUPLICATE_SPECIAL_PEGS)))
        {
            Reset();
        }
        else
        {
            // This is in here to make sure we trigger lightning pegs and crits next turn
            //  since their hits recover after every turn, not after every shot
            ResetHitCount();
        }
        // Per-shot splash and overlap counters restart each turn, whatever branch ran above.
        _hasSplashedThisShot = false;
        overlapActivationsThisShot = 0;
    }

    public override void Reset(bool criticalHitActive = false)
    {
        PegType prevPegType = pegType;
        // Types that PegTypeIndestructible reports are left completely untouched, including their
        // colliders and sprite.
        if (PegTypeIndestructible(pegType)) return;

        pegType = PegType.REGULAR;
        // Called after pegType becomes REGULAR, so its sprite switch changes nothing. It only
        // clears the bonus flag.
        SetIsBonusSpecialPeg(false);
        if (PegCoinOverlayInstance)
            PegCoinOverlayInstance.ToggleGuardingSpecialPeg(false);

        //Reset Slime On Crit Peg
        FlickeringPeg flicker = GetComponent<FlickeringPeg>();

        // fix for persistents in here
        if (SlimeTypeIsPersistent(slimeType) && !_slimeBehaviour.gameObject.activeSelf)
        {
            _slimeBehaviour.gameObject.SetActive(true);
            _slimeBehaviour.ApplySlime(slimeType, buffAmount);
        }
        else if (IsDisabled() && slimeType != SlimeType.None && !SlimeTypeIsPersistent(slimeType) && flicker != null)
        {
            flicker.StartFlickerSequence();
        }

        // Colliders are restored before the renderer null check below, so a peg without a renderer
        // still becomes hittable again.
        SwitchToRegularColliders();

        _numBounces = 0;

        // Clear off Damage Number Text, if it exists
        if (_pegText != null)
        {
            // The peg text shows the buff amount again, replacing any damage number written during
            // the turn.
            _pegText.text = buffAmount.ToString();
            CheckPegTextEnabled();
        }

        // Don't worry about any of it if we don't have anything to reset
        if (_renderer == null) return;

        ResetRendererStatus();

        if (criticalHitActive)
        {
            _renderer.sprite = _bonusSprite;
        }
        else
        {
            _renderer.sprite = _cleared ? _previouslyClearedSprite : _regularSprite;
        }

        // A vine peg is first reset to REGULAR and then converted back. This passes
        // ConvertPegToType's vine guard and restores the vine sprite.
        if (prevPegType == PegType.VINE && bramballVine != null)
        {
            ConvertPegToType(PegType.VINE);
        }
    }

    public override GameObject ConvertPegToType(PegType type)
    {
        GameObject retObject = gameObject;
        if (_renderer == null) return retObject;

        // Don't let a crit potion clobber a reset potion on the arena.
        PegType prevType = pegType;
        // A reset peg refuses to become a crit and stays as it is.
        if (prevType == PegType.RESET && type == PegType.CRIT)
        {
            Debug.LogWarning("Crit potion is attempting to clobber a reset potion!");
            return retObject;
        }

        // A vine peg can never be converted to anything; the caller just gets this peg back.
        if (prevType == PegType.VINE)
        {
            return retObject;
        }

        // The type is set before the switch, so the obscurer check and the coin overlay below see
        // the new type. The default case reverts it.
        pegType = type;

        if (_pegText != null)
        {
            _pegText.enabled = false;
        }

        PegGridObscurer pgo = GetComponentInParent<PegGridObscurer>();
        if (pgo != null)
        {
            // Critical Hit handles this on its own, but sometimes Crit being re-activated strangely sticks the wrong
            // sprite.
            if (pegType == PegType.CRIT || pegType == PegType.RESET)
            {
                pgo?.PegTypeChanged(pegType);
            }
        }

        if (PegCoinOverlayInstance != null)
        {
            // The coin overlay is told whether it is now guarding a special peg: only CRIT, RESET
            // and VINE count.
            PegCoinOverlayInstance.ToggleGuardingSpecialPeg(type is PegType.CRIT or PegType.RESET or PegType.VINE);
        }

        switch (type)
        {
            case PegType.CRIT:
                _renderer.sprite = _critSprite;
                // Bonus special pegs show the persistent sprite, and they get the same special-peg
                // collider as normal ones.
                if (isBonusSpecialPeg)
                {
                    _renderer.sprite = _persistantCritSprite;
                }

                _specialPegCollider.enabled = true;
                break;
            case PegType.RESET:
                _renderer.sprite = _resetSprite;
                if (isBonusSpecialPeg)
                {
                    _renderer.sprite = _persistantResetSprite;
                }

                _specialPegCollider.enabled = true;
                // A peg that becomes RESET loses any shield right away.
                if (_shielded) BreakShieldPegImmediately();
                break;
            case PegType.BOMB:
                // The bomb is created as a child of this peg and returned to the caller in place
                // of this GameObject. The obscurer is pointed at the bomb's Peg before this peg is
                // destroyed.
                GameObject bomb = Instantiate(_bombPrefab, transform);
                retObject = bomb;
                OnPegAdded?.Invoke(bomb);
                if (pgo != null)
                {
                    pgo.assignedPeg = bomb.GetComponent<Peg>();
                    pgo.PegTypeChanged(PegType.BOMB);
                }

                DestroyPeg();
                break;
            case PegType.VINE:
                _renderer.sprite = _vinePegSprite;
                break;
            case PegType.DULL:
                // The type is set to REGULAR for the length of Reset, so its indestructible check
                // and vine handling see a regular peg. DULL is set again afterwards because Reset
                // leaves the type REGULAR.
                pegType = PegType.REGULAR;
                Reset();
                pegType = PegType.DULL;
                _renderer.sprite = _dullSprite;
                _collider.sharedMaterial = _dullPegMaterial;
                break;
            case PegType.REGULAR:
                // Only leaving DULL restores the sprite and the bouncy material. Converting to
                // REGULAR from any other type changes just the type field.
                if (prevType == PegType.DULL)
                {
                    if (BattleController.criticalActive)
                    {
                        _renderer.sprite = _bonusSprite;
                    }
                    else
                    {
                        _renderer.sprite = _regularSprite;
                    }

                    _collider.sharedMaterial = _regularPegMaterial;
                }

                break;
            default:
                Debug.LogWarning("Attempted to turn a peg into an unsupported peg type " + type);
                pegType = prevType;
                break;
        }

        CheckRendererAlpha();
        return retObject;
    }

    public override void SetIsBonusSpecialPeg(bool newIsBonusSpecialPeg)
    {
        isBonusSpecialPeg = newIsBonusSpecialPeg;

        switch (pegType)
        {
            case PegType.CRIT:
                _renderer.sprite = _critSprite;
                if (isBonusSpecialPeg)
                {
                    _renderer.sprite = _persistantCritSprite;
                }

                break;
            case PegType.RESET:
                _renderer.sprite = _resetSprite;
                if (isBonusSpecialPeg)
                {
                    _renderer.sprite = _persistantResetSprite;
                }

                break;
        }
    }

    private void CheckRendererAlpha()
    {
        // FlickeringPeg SHOULD control its own alpha
        if (GetComponent<FlickeringPeg>() != null)
            return;

        Color newColor = _renderer.color;
        if (pegType == PegType.CRIT || pegType == PegType.RESET)
        {
            // With InvisibleOnAwake, crit and reset pegs show at 0.75 alpha and every other type
            // is hidden at 0. Without it, only crit and reset pegs are forced to full alpha and
            // the rest keep their current alpha.
            newColor.a = (_invis == null) ? 1f : 0.75f;
        }
        else if (_invis != null)
        {
            newColor.a = 0f;
        }

        _renderer.color = newColor;
    }

    public override void ApplySlimeToPeg(SlimeType sType)
    {
        base.ApplySlimeToPeg(sType);

        // Only a supported slime that differs from the current one is applied, so reapplying the
        // same slime leaves the bounce count and material as they are.
        if (SupportsPegType(PegType.SLIME_ONLY, sType) && sType != slimeType)
        {
            if (sType == SlimeType.FlameOverlay)
            {
                // A flame slime breaks any shield on the peg at once.
                BreakShieldPegImmediately();
            }
            // The bounce count restarts, so a newly slimed peg begins its pop countdown from zero.
            _numBounces = 0;
            _slimeBehaviour.gameObject.SetActive(true);
            slimeType = sType;
            _slimeBehaviour.ApplySlime(sType, buffAmount);
            if (_collider != null)
            {
                _collider.sharedMaterial = _slimeBehaviour.GetMaterialForSlimeType(sType);
            }

            FlickeringPeg otherFlicker = GetComponent<FlickeringPeg>();
            if (otherFlicker != null)
            {
                // Stopping the flicker and resetting the renderer makes the peg fully visible, so
                // the new slime can be seen.
                otherFlicker.StopFlicker();
                ResetRendererStatus();
            }
        }
    }

    public virtual void ConvertToBonusPeg()
    {
        // Only active regular pegs switch sprites on crit toggles. Special, dull, vine and popped
        // pegs keep their own sprite.
        if (_renderer != null && pegType == PegType.REGULAR && !IsDisabled())
        {
            _renderer.sprite = _bonusSprite;
        }
    }

    public virtual void ConvertToRegularPeg()
    {
        if (_renderer != null && pegType == PegType.REGULAR && !IsDisabled())
        {
            _renderer.sprite = _cleared ? _previouslyClearedSprite : _regularSprite;
        }
    }

    public override void RemoveIfCleared()
    {
        // Destroyed pegs and pegs without a renderer are left alone.
        if (pegType == PegType.DESTROYED || (_renderer == null)) return;


        // if we're cleared, not indestructable, and have no coins
        if (_cleared && !IndestructibleFromSlime() && NumCoins() <= 0)
        {
            // no longer uses colliders
            _collider.enabled = false;
            _specialPegCollider.enabled = false;

            // Disable runs only when the fade tween completes, so the peg stays active in the
            // hierarchy until then.
            _renderer.DOFade(0f, _endBattleFadeTime)
                .onComplete += Disable;
            if ((_pegText != null) && _pegText.enabled)
            {
                // The text fade is 0.01 s shorter than the renderer fade, so it finishes before
                // Disable deactivates the object.
                _pegText.DOFade(0f, _endBattleFadeTime - 0.01f);
            }

            if (PegCoinOverlayInstance)
            {
                PegCoinOverlayInstance.EndBattleFadeOut(_endBattleFadeTime);
            }
        }
        else if (pegType != PegType.REGULAR && pegType != PegType.DULL && pegType != PegType.BOUNCER &&
                 pegType != PegType.VINE)
        {
            pegType = PegType.REGULAR;
            _renderer.sprite = _regularSprite;
        }
    }

    private void ResetRendererStatus()
    {
        // Reset the scale to normal.
        if (_destructionSequence != null && _destructionSequence.active)
            _destructionSequence.Kill();

        if (_renderer != null)
        {
            if (GetComponent<FlickeringPeg>() == null || slimeType != SlimeType.None) //If it's a Crit peg having its renderer reset when we activate it, THE SLIME WILL NOT BE SEEN. 
            {
                // Fade back in.
                float alpha = (_invis != null && (pegType != PegType.CRIT && pegType != PegType.RESET)) ? 0f : 1f;
                _renderer.color = new Color(1, 1, 1, alpha);
            }
        }

        transform.localScale = _initialVector;
    }

    private void OnDestroyAnimationEnded()
    {
        // DESTROYED pegs only get their scale set to one; they do not get popped colliders or the
        // destroyed sprite.
        if (pegType == PegType.DESTROYED)
        {
            transform.localScale = Vector3.one;
            return;
        }

        // Reached only at the end of the pop tween. From here the peg can be hit through its
        // popped colliders, which DoPegCollision treats as a revive.
        EnablePoppedColliders();
        
        if (_renderer == null) return;
        ResetRendererStatus();

        // Established pegs will be removed upon the start of their next battle
        _renderer.sprite = _destroyedSprite;
    }

    protected override void HidePeg()
    {
        base.HidePeg();
        if (slimeType != SlimeType.None && _slimeBehaviour != null)
        {
            _slimeBehaviour.StartSlimeDestruction();
        }

        // Hidden pegs lose their regular and special colliders and their renderer, so neither
        // collisions nor visuals remain.
        _collider.enabled = false;
        _specialPegCollider.enabled = false;
        if (_renderer != null)
        {
            _renderer.enabled = false;
        }

        if (_pegText != null && _pegText.enabled)
        {
            _pegText.enabled = false;
        }
    }

    /// <summary>
    /// The target of the end-of-battle fade in RemoveIfCleared.
    /// </summary>
    public void Disable()
    {
        gameObject.SetActive(false);
    }

    #endregion

    /// <summary>
    /// This peg type never delays its death.
    /// </summary>
    public override bool IsDelayedDeath() => false;

    #region Info Methods

    public override bool SupportsPegType(PegType pType, SlimeType sType = SlimeType.None)
    {
        // A bouncer accepts no conversion and no slime.
        if (pegType == PegType.BOUNCER) return false;
        
        // A dull peg takes only a bomb, or a slime that ranks higher in the SlimeType enum than
        // the one it already has.
        if (pegType == PegType.DULL)
        {
            if (pType == PegType.SLIME_ONLY)
            {
                // Don't phase out slimes we already have, or weak slimes
                return sType > slimeType;
            }

            if (pType == PegType.BOMB)
            {
                return true;
            }

            return false;
        }

        if (specialPegBlocker)
        {
            if (pType == PegType.RESET || pType == PegType.CRIT)
            {
                return false;
            }
        }

        // A bonus special peg cannot be made special again, and a crit or reset peg cannot switch
        // to the other special type.
        if ((pType == PegType.RESET || pType == PegType.CRIT) && isBonusSpecialPeg) return false;
        if ((pegType == PegType.RESET || pegType == PegType.CRIT) &&
            (pType == PegType.RESET || pType == PegType.CRIT)) return false;

        // Special and destroyed pegs cannot be dulled.
        if ((pegType == PegType.RESET || pegType == PegType.CRIT || pegType == PegType.DESTROYED) &&
            pType == PegType.DULL)
            return false;

        switch (pType)
        {
            case PegType.BOMB:
                // A bomb needs an unshielded, non-reset peg.
                return !_shielded && pegType != PegType.RESET;
            case PegType.CRIT:
                return pegType != PegType.RESET;
            case PegType.REGULAR:
            case PegType.RESET:
            case PegType.DULL:
            case PegType.GOLD:
            case PegType.VINE:
                return true;
            case PegType.SLIME_ONLY:
                // Slimes are ranked by their enum value, so only a later value replaces the
                // current slime. A request for SlimeType.None is therefore never supported.
                return sType > slimeType;
            default:
                return false;
        }
    }

    public override bool IsDisabled()
    {
        // Unlike IsPopped, this also treats an inactive GameObject as disabled.
        return (!gameObject.activeInHierarchy || _collider == null || _collider.enabled == false);
    }

    public override bool IsPopped()
    {
        return _collider == null || _collider.enabled == false;
    }

    public override void DoPegCollision(PachinkoBall pachinko, CollisionType cType = CollisionType.COLLIDER)
    {
        // Dummy balls and non-ball colliders never affect the peg.
        if (pachinko == null || pachinko.IsDummy) { return; }

        // Only physical collider hits count toward the per-shot limit. Trigger hits from piercing
        // balls are not counted.
        if (cType == CollisionType.COLLIDER)
        {
            if (!_numTimesHitThisShot.ContainsKey(pachinko.gameObject))
            {
                _numTimesHitThisShot[pachinko.gameObject] = 1;
            }
            else if (_numTimesHitThisShot[pachinko.gameObject]++ > MAX_HITS_PER_SHOT)
            {
                pachinko.StartDestroy();
                Debug.LogWarning(string.Format("{0} destroyed after hitting {1} over {2} times.",
                    pachinko, this, MAX_HITS_PER_SHOT));
            }
        }

        // Trigger the flame burn if we're combusting
        if (slimeType == SlimeType.FlameOverlay && !_slimedThisHit)
        {
            PlayerHealthController.OnExternalDamageRequested?.Invoke(2f, PlayerHealthController.DamageSource.PEG);
            RemoveSlime();
        }
        else if (slimeType == SlimeType.LightningSlime)
        {
            ActivateLightningSlime();
        }

        var dontPopBehaviour = pachinko.GetComponent<DontPopSpecialPegsOnHit>();
        // For balls that fully ignore this peg type, or coin-holding non-special pegs, the hit
        // only adds a bounce. For example, starting from 0 bounces, the ninth ignored hit reaches
        // 9, which is BouncesToForcePop - 1, and the peg pops.
        if (dontPopBehaviour != null && dontPopBehaviour.completelyIgnore)
        {
            if (dontPopBehaviour.dontPopTheseTypes.HasFlag(pegType) || 
                (!IsSpecialPeg() && dontPopBehaviour.ignorePegsWithCoins && NumCoins() > 0))
            {
                _numBounces++;
                if (_numBounces >= BouncesToForcePop - 1)
                {
                    PopPeg();
                }
                return;
            }
        }

        // A physical hit on the popped collider means this hit revives the peg. The flag then
        // stops OnCollisionEnter2D from handling this peg again before Update clears it.
        if (cType == CollisionType.COLLIDER && _poppedPegCollider.enabled)
        {
            _revivedPegThisFrame = true;
        }

        // When the bomb-spawn relic fires, the peg only waits to become a bomb, and the rest of
        // this hit is skipped.
        if (SupportsPegType(PegType.BOMB) && relicManager.AttemptUseRelic(RelicEffect.SPAWN_BOMB_ON_PEG_HITS))
        {
            StartCoroutine(WaitAndConvertToBomb());
            return;
        }

        if (cType == CollisionType.COLLIDER)
        {
            CheckAndApplySlime(pachinko);
            CheckAndApplyShield(pachinko);
        }
        else
        {
            // Trigger hits clear the slime and shield flags, so flags left from an earlier hit
            // cannot protect the peg from this hit.
            _slimedThisHit = false;
            _shieldedThisHit = false;
        }

        SetBlockPopping(pachinko);

        // The multi-hit count is worked out before PegActivated can reset or pop the peg and
        // change its state.
        int multiHits = GetNumberOfMultihits(pachinko, cType, pegType);
        if (pachinko.GetComponent<PierceBehavior>() && cType == CollisionType.TRIGGER)
        {
            // A piercing ball passing through the trigger sets the bounce count to the pop limit,
            // so ShouldPopPegOnHit sees the limit as reached.
            _numBounces = BouncesToPop;
        }

        // Check to see if the breakPegShield behaviour is there and we should destroy pegs
        bool wasShielded = false;
        var breakShieldBehaviour = pachinko.GetComponent<BreakPegShieldOnHit>();
        if (_shielded && breakShieldBehaviour != null)
        {
            wasShielded = true;
            BreakShieldPegImmediately();
        }

        var destroyPegsBehaviour = pachinko.GetComponent<DestroyPegsOnHit>();
        if (_shielded && destroyPegsBehaviour)
        {
            // mitigate damage by destroying Fire Shield pegs 
            wasShielded = true;
            BreakShieldPegImmediately();
        }

        // Breaking a shield uses up the hit unless the shield-damage relic is active, in which
        // case the peg still activates.
        if (!wasShielded || relicManager.RelicEffectActive(RelicEffect.SHIELD_PEGS_ADD_DAMAGE))
            PegActivated();

        // Multi-hits, relic flings and the peg destruction below apply only to a ball that is
        // still firing, or to an egg ball waiting for results.
        if (!pachinko.IsFiring())
        {
            if (pachinko.GetComponent<EggPachinko>() == null || pachinko.CurrentState != PachinkoBall.FireballState.AWAITING_RESULTS)
            {
                return;
            }
        }

        HandleMultihits(this, multiHits, pegType);

        if (cType == CollisionType.COLLIDER)
        {
            if (relicManager.AttemptUseRelic(RelicEffect.LEGACY_METEORITE))
            {
                // The push points from the peg centre to the ball. For example, a ball straight
                // above the peg gets an impulse of (0, 450).
                Vector2 direction = pachinko.transform.position - transform.position;
                pachinko.gameObject.GetComponent<Rigidbody2D>().AddForce(
                    direction.normalized * BOMB_RELIC_FLING_FORCE);
            }
            else if (pachinko.meteoriteEnabled && relicManager.AttemptUseRelic(RelicEffect.BOMB_FORCE_ALWAYS))
            {
                Vector2 direction = pachinko.transform.position - transform.position;
                pachinko.gameObject.GetComponent<Rigidbody2D>().AddForce(
                    direction.normalized * BOMB_RELIC_FLING_FORCE);
            }
        }
        
        
        

        // don't despawn the peg if we're shielded
        if (!wasShielded && destroyPegsBehaviour != null)
        {
            DestroyPeg();
            return;
        }

        // gold peg logic
        if (convertedToGold)
        {
            DestroyPeg();
            return;
        }


        if (_renderer == null) return;

        // Buffs from the ball are applied only when the peg has a renderer and is still on the
        // board after the checks above.
        CheckForPachinkoBuff(pachinko);
    }

    // handles slime logic for PachinkoBall DoPegCollision
    private void CheckAndApplySlime(PachinkoBall pachinko)
    {
        // Slime sources are tried in order: the ball's own slimer, then the healing-slime relic,
        // then the random-slime relic. Once one slime is applied, _slimedThisHit stops the later
        // sources.
        _slimedThisHit = false;
        var pachinkoSlimer = pachinko.GetComponent<PachinkoPegSlimer>();
        if (pachinkoSlimer != null && SupportsPegType(PegType.SLIME_ONLY, pachinkoSlimer.slimeType)
                                   && pachinkoSlimer.ShouldSlimeCurrentPeg(this))
        {
            _slimedThisHit = true;
            ApplySlimeToPeg(pachinkoSlimer.slimeType);
        }

        if (SupportsPegType(PegType.SLIME_ONLY, SlimeType.HealSlime) &&
            relicManager.AttemptUseRelic(RelicEffect.APPLIES_HEALING_SLIME) && !_slimedThisHit)
        {
            _slimedThisHit = true;
            ApplySlimeToPeg(SlimeType.HealSlime);
        }

        // Random slime only applies below the first prime slime (LightningSlime) in enum order, and only when no slime was
        // already applied on this hit.
        if ((int)slimeType < (int)SlimeType.LightningSlime &&
            relicManager.AttemptUseRelic(RelicEffect.RANDOM_SLIME_ON_PEGS_HIT) && !_slimedThisHit)
        {
            var slimeToApply = RelicManager.GetRandomPrimeSlimeType();
            if (SupportsPegType(PegType.SLIME_ONLY, slimeToApply))
            {
                if (slimeToApply == SlimeType.LightningSlime)
                {
                    // A lightning slime from the relic needs the relic manager's line renderer
                    // before it is applied.
                    SetLightningSlimeLineRenderer(relicManager.lightningSlimeLineRendererObject);
                }

                _slimedThisHit = true;
                ApplySlimeToPeg(slimeToApply);
            }
        }

        // The buff of 5 is added only when one of the sources above actually applied a slime on
        // this hit.
        if (_slimedThisHit && relicManager.AttemptUseRelic(RelicEffect.SLIME_BUFFS_PEGS))
        {
            AddBuff(5);
        }
    }

    // handles shield logic for PachinkoBall DoPegCollision
    private void CheckAndApplyShield(PachinkoBall pachinko)
    {
        var pachinkoShield = pachinko.GetComponent<CreateShieldPegsOnPegHits>();
        // Recomputed on every collider hit, so the shield immunity in ShouldPopPegOnHit lasts for
        // one hit only.
        _shieldedThisHit = (pachinkoShield != null && pachinkoShield.ShouldShieldCurrentPeg(this));
        if (_shieldedThisHit)
        {
            ApplyShielding(false);
        }
    }

    public override float GetMagnetForce()
    {
        // Crit and reset pegs pull with 6 and every other type with 1.1.
        return pegType != PegType.RESET && pegType != PegType.CRIT ? 1.1f : 6f;
    }

    public override void ResetHitCount()
    {
        _numBounces = 0;
    }

    protected override void CheckPegSlimeShineEnabled()
    {
        _slimeBehaviour.SetSlimeShine(buffAmount);
    }

    /// <summary>
    /// The aim vector is not used; firing a shot is enough to start every ball's hit count again.
    /// </summary>
    private void ResetNumTimesHitThisShot(Vector2 aimVector)
    {
        _numTimesHitThisShot.Clear();
    }

    #endregion
}
