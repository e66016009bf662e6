/*
 * Represents a RegularPeg drawn as a slime overlay, whose hits are shown through two animators
 * (slime and shine) rather than by removing the peg. Hits come from its own trigger or from
 * DoPegCollision. Each hit first slows the ball unless it can pierce, then passes ignore and dummy
 * checks before PegActivated marks the peg cleared. Activation swaps colliders, calls
 * EnablePoppedColliders after 0.25 s and triggers the SlimeOff animations. Reset restores
 * colliders, scale and the buff-driven shine, and SetSlimeShine also serves as the base shine
 * hook. Converting to BOMB spawns a child bomb and marks this peg DESTROYED, after which Reset,
 * RemoveIfCleared and the bonus conversions stop changing it.
 */
using System.Collections;
using Battle.Pachinko;
using Battle.Pachinko.BallBehaviours;
using DG.Tweening;
using UnityEngine;

public class SlimeOnlyPeg : RegularPeg
{
    #region private member variables
    #region constant hash keys
    private static readonly int SlimeOffAnimKey = Animator.StringToHash("SlimeOff");
    private static readonly int CritActiveAnimKey = Animator.StringToHash("CritActive");
    private static readonly int ResetAnimKey = Animator.StringToHash("Reset");
    private static readonly int SlimeMinimalAnimHash = Animator.StringToHash("ShineMinimal");
    private static readonly int SlimeShineRegularHash = Animator.StringToHash("ShineRegular");
    #endregion // constant hash keys
    #endregion // private member variables

    #region serialize fields and properties
    [Header("Slime Only Component Refs")]
    [SerializeField] private SpriteRenderer _slimeRenderer;
    [SerializeField] private SpriteRenderer _slimeShineRenderer;
    [SerializeField] private Animator _slimeAnimator;
    [SerializeField] private Animator _slimeShineAnimator;

    [Header("Slime Only Properties")]
    [SerializeField] private float _pachinkoBallVelocityReduction = 0.65f;
    #endregion // serialize fields and properties

    #region Monobehaviour Messages

    /// <summary>
    /// Trigger contacts use DoPegCollision's default COLLIDER type, so they slow the ball too; they
    /// are ignored once _revivedPegThisFrame is set.
    /// </summary>
    private void OnTriggerEnter2D(Collider2D collider) {
        if (!_revivedPegThisFrame) {
            DoPegCollision(collider.gameObject.GetComponent<PachinkoBall>());
        }
    }

    #endregion // Monobehaviour Messages

    #region Pegging Methods
    // used to reset the peg but do not pop it.
    public override void Reset(bool criticalHitActive = false) {
        // A peg replaced by a bomb stays DESTROYED; resetting it would bring back its colliders
        // and visuals.
        if (pegType == PegType.DESTROYED) {
            return;
        }

        pegType = PegType.SLIME_ONLY;
        SwitchToRegularColliders();

        // The count is hidden at zero buff: buffAmount 3 shows "3", while 0 hides the text.
        if(_pegText != null) {
            _pegText.text = buffAmount.ToString();
            _pegText.enabled = buffAmount != 0;
        }

        // Without a slime renderer there are no visuals to restore, so scale and animators are
        // left untouched.
        if (_slimeRenderer == null) {
            return;
        }

        // reset size from shrink on hit relic, etc.
        transform.localScale = _initialVector;
        _slimeShineRenderer.enabled = true;
        // CritActive is set before the Reset trigger fires, so the animator sees the current crit
        // state when it transitions.
        _slimeAnimator.SetBool(CritActiveAnimKey, criticalHitActive);
        _slimeAnimator.SetTrigger(ResetAnimKey);
        SetSlimeShine(buffAmount);
    }

    // used to turn this Peg into a bonus peg mid battle
    public override void ConvertToBonusPeg() {
        // Only a live, enabled slime peg changes its look; disabled or destroyed pegs keep theirs.
        if (_slimeRenderer != null && pegType == PegType.SLIME_ONLY && !IsDisabled()) {
            _slimeAnimator.SetBool(CritActiveAnimKey, true);
        }
    }

    // used to turn this Peg back into a regular peg mid battle
    public override void ConvertToRegularPeg() {
        if (_slimeRenderer != null && pegType == PegType.SLIME_ONLY && !IsDisabled()) {
            _slimeAnimator.SetBool(CritActiveAnimKey, false);
        }
    }

    // used to change peg type mid battle
    public override GameObject ConvertPegToType(PegType type) {
        GameObject peg = gameObject;
        // Unsupported types return this GameObject, and so does REGULAR, which is supported but
        // needs no change.
        if (!SupportsPegType(type)) {
            // Return this peg since it doesn't support alternate types
            return peg;
        }

        if (type == PegType.BOMB) {
            // The bomb is parented to this transform, while this peg is marked DESTROYED and
            // hidden so that only the bomb stays hittable.
            peg = Instantiate(_bombPrefab, transform);
            pegType = PegType.DESTROYED;
            HidePeg();
        }

        return peg;
    }

    public override void RemoveIfCleared() {
        if (pegType == PegType.DESTROYED || _slimeRenderer == null) {
            return;
        }
        // Fades only pegs that were hit and hold no coins. Disable runs when the slime fade
        // completes, and the other fades end 0.01 s earlier so they finish first.
        if (_cleared && NumCoins() <= 0) {
            _slimeRenderer.DOFade(0f, _endBattleFadeTime).onComplete += Disable;
            _slimeShineRenderer.DOFade(0f, _endBattleFadeTime - 0.01f);

            // only fade out if text is visible
            if (_pegText != null && _pegText.enabled) {
                _pegText.DOFade(0f, _endBattleFadeTime - 0.01f);
            }

            if (PegCoinOverlayInstance) {
                PegCoinOverlayInstance.EndBattleFadeOut(_endBattleFadeTime);
            }
        }
    }

    // use when changing a slime peg into another peg type (bomb, etc)
    private void HidePeg() {
        // The coin overlay uses a fixed 0.65 s fade here, whatever _endBattleFadeTime is.
        if (PegCoinOverlayInstance) {
            PegCoinOverlayInstance.EndBattleFadeOut(0.65f);
        }

        _collider.enabled = false;
        if (_slimeRenderer != null) {
            // Kills any running tween, such as an end-of-battle fade, before the renderer is
            // hidden.
            _slimeRenderer.DOKill();
            _slimeRenderer.enabled = false;
            if (_slimeShineRenderer != null) {
                _slimeShineRenderer.enabled = false;
            }
        }

        if (_pegText != null && _pegText.enabled) {
            _pegText.enabled = false;
        }
    }

    #endregion // Pegging Methods

    #region Detecting Peg Collisions
    /// <summary>
    /// Only REGULAR and BOMB report support; every listed special type and any unlisted type return
    /// false.
    /// </summary>
    public override bool SupportsPegType(PegType pType, SlimeType sType = SlimeType.None) {
        switch (pType) {
            case PegType.REGULAR:
            case PegType.BOMB:
                return true;
            case PegType.CRIT:
            case PegType.RESET:
            case PegType.SLIME_ONLY:
            case PegType.GOLD:
            case PegType.VINE:
                return false;
            default:
                return false;
        };
    }

    public override void DoPegCollision(PachinkoBall pachinko, CollisionType cType = CollisionType.COLLIDER) {
        if (pachinko == null) {
            return;
        }
        // The ball is slowed before any early return, so ignored and dummy balls still lose speed.
        ApplySlimeVelocityReduction(pachinko, cType);

        // handles if this effect can not hit this peg
        var dontPopSpecialPegs = pachinko.GetComponent<DontPopSpecialPegsOnHit>();
        // Balls that completely ignore special pegs skip this peg when its type is in
        // dontPopTheseTypes, or when it holds coins and they ignore coin pegs.
        if (dontPopSpecialPegs != null && dontPopSpecialPegs.completelyIgnore) {
            if (dontPopSpecialPegs.dontPopTheseTypes.HasFlag(pegType) || (dontPopSpecialPegs.ignorePegsWithCoins && NumCoins() > 0)) {
                return;
            }
        }

        // A resetting ball hitting a disabled peg marks a revive. PegActivated then skips the
        // destruction animation, and later trigger hits are blocked.
        if (IsDisabled() && pachinko.GetComponent<ResetPegOnCollision>()) {
            _revivedPegThisFrame = true;
        }

        // Dummy balls can still slow down and mark a revive, but they never activate the peg.
        if (pachinko.IsDummy) {
            return;
        }

        PegActivated(true, false);

        // check for multihit level
        Multihit multihit = pachinko.gameObject.GetComponent<Multihit>();
        if (multihit != null) {
            OnPegMultihit.Invoke(pegType, this, multihit.multihitLevel);
        }

        // handles if this peg does not have a visual representation for popping
        if (_slimeRenderer == null) {
            // Pegs without a slime renderer still count as activated, but they skip
            // CheckForPachinkoBuff.
            return;
        }
        CheckForPachinkoBuff(pachinko);
    }

    public void ApplySlimeVelocityReduction(PachinkoBall pachinko, CollisionType cType = CollisionType.COLLIDER) {
        var pierce = pachinko.GetComponent<PierceBehavior>();
        switch (cType) {
            case CollisionType.COLLIDER:
                // Only solid hits from balls that cannot pierce are slowed; other collision types
                // keep full speed.
                if (pierce == null || !pierce.CanPierce) {
                    pachinko.GetComponent<Rigidbody2D>().velocity *= _pachinkoBallVelocityReduction;
                }
                break;
            default:
                break;
        }
    }

    public override bool ShouldEndPierce() {
        // A slime peg never asks a piercing ball to end its pierce.
        return false;
    }
    #endregion // Detecting Peg Collisions

    #region Internal Pegging Handlers
    public override void PegActivated(bool playAudio = true, bool forcePop = false) {
        // being activated means that this peg was hit at some point
        _cleared = true;
        OnPegActivated.Invoke(pegType, this);
        if (playAudio) {
            OnPegAudioRequest?.Invoke(pegType);
        }

        if (_feedbacks != null) {
            _feedbacks.PlayFeedbacks();
        }

        // handles the case where this peg is not currently blocked and there is something to visually pop
        if (!IsDisabled()) {
            // disable colliders immediately to block the board and avoid pop/new ball overlaps
            DisableRegularColliders();

            // start coroutine to enable colliders to avoid overlap
            StartCoroutine(WaitAndEnablePoppedColliders());

            // A revived peg keeps its slime visible, while coin collection and relic buffs below
            // still run.
            if (!_revivedPegThisFrame) {
                PlayDestructionAnimation();
            }
        }

        CollectCoins();
        CheckForRelicBuff();
    }

    private void PlayDestructionAnimation() {
        _slimeAnimator.SetTrigger(SlimeOffAnimKey);
        _slimeShineAnimator.SetTrigger(SlimeOffAnimKey);
    }

    private IEnumerator WaitAndEnablePoppedColliders() {
        yield return new WaitForSeconds(0.25f);
        EnablePoppedColliders();
    }
    #endregion // Internal Pegging Handlers

    #region Peg Coins
    public override bool AddCoin(bool doParticleEffects = true) {
        bool added = base.AddCoin(doParticleEffects);

        if (PegCoinOverlayInstance) {
            // The overlay dims once it holds more than one coin: 1 coin gives alpha 1, 2 or more
            // give 0.78.
            float overlayAlpha = (PegCoinOverlayInstance.NumCoins > 1) ? 0.78f : 1f;
            PegCoinOverlayInstance.UpdateAlpha(overlayAlpha);
        }
        return added;
    }
    #endregion // Peg Coins

    #region Slime Peg Functionality
    #region Peg Time Methods
    protected override void CheckPegSlimeShineEnabled() {
        // Routes the base shine hook through the same buff-driven logic that Reset uses.
        SetSlimeShine(buffAmount);
    }

    #endregion // Peg Time Methods

    #region Peg Shine Methods
    private void SetSlimeShine(int pegBuffAmount) {
        // once a peg is cleared we set the shine as off
        // that animation option hides the shine
        if (IsDisabled()) {
            // Clears a pending ShineMinimal, and retriggers the off sequence only when layer 0 is
            // neither in Cleared nor in SlimeOff, so repeated calls don't restart it.
            _slimeShineAnimator.ResetTrigger(SlimeMinimalAnimHash);
            if (!_slimeShineAnimator.GetCurrentAnimatorStateInfo(0).IsName("Cleared") &&
                !_slimeShineAnimator.GetCurrentAnimatorStateInfo(0).IsName("SlimeOff")) {
                _slimeShineAnimator.SetTrigger(ResetAnimKey);
                _slimeShineAnimator.SetTrigger(SlimeOffAnimKey);
            }
            return;
        }

        // sets the shine to be off to reduce visual noise
        if (pegBuffAmount == 0) {
            // Clearing the opposite trigger stops a queued ShineMinimal from overriding the Reset.
            _slimeShineAnimator.ResetTrigger(SlimeMinimalAnimHash);
            _slimeShineAnimator.SetTrigger(ResetAnimKey);
            return;
        }

        // Any nonzero buff, negatives included, shows the minimal shine.
        _slimeShineAnimator.ResetTrigger(ResetAnimKey);
        _slimeShineAnimator.SetTrigger(SlimeMinimalAnimHash);
    }
    #endregion
    #endregion
}
