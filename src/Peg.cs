/*
 * Abstract base component for every peg on the board. It holds the peg's type, slime, buff amount
 * and its lazily created shield and coin overlays, and exposes static delegates that other systems
 * listen to. Subclasses implement collision, activation, conversion and reset; this class supplies
 * the shared math they call. Buffs from orbs, relics or AddBuff all go through UpdateBuff, which
 * clamps the value, refreshes the peg text and, for bouncy slime, swaps the collider's physics
 * material. Multihits are summed from ball components and reduced by shield tests, and lightning
 * slime chains activation to nearby pegs.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Battle;
using Battle.PegBehaviour;
using Battle.Pachinko;
using Battle.Pachinko.BallBehaviours;
using Battle.Pachinko.Obstacles;
using Battle.StatusEffects;
using DG.Tweening;
using Relics;
using TMPro;
using UnityEngine;
using UnityEngine.Serialization;

public abstract class Peg : MonoBehaviour
{
    /// <summary>
    /// Function event for all peg types and what happens when hit.
    /// </summary>
    /// <param name="pegType">The type of peg that was hit.</param>
    public delegate void PegHitEvent(PegType pegType, Peg peg);
    
    /// <summary>
    /// The static events start as empty lambdas, so they are non-null and can be invoked before
    /// anything subscribes.
    /// </summary>
    public static PegHitEvent OnPegHit = (PegType a, Peg b) => { };
    
    public static PegHitEvent OnPegActivated = (PegType a, Peg b) => { };

    /// <summary>
    /// Each value is a distinct power of two, so types can be combined as a bit mask and tested
    /// with HasFlag, as SetBlockPopping does.
    /// </summary>
    public enum PegType
    {
        NONE                = 0,      //When the peg type is not initialized
        REGULAR             = 1 << 0, //Regular blue peg. Not effected by orbs in the traditional sense.
        CRIT                = 1 << 1, //Triggers the critHitBonus orb effect
        BOMB                = 1 << 2, // ALSO KNOWN AS GRENADES!!!
        RESET               = 1 << 3, //Triggers the widePierce orb effect (orb counter reset)
        DELAYED_DEATH       = 1 << 4, //A lifetime charge animation that triggers an explosion.
        DESTROYED           = 1 << 5, //Destroyable pegs - stunned, and other variants
        SLIME_ONLY          = 1 << 6, //Do nothing on their own, only exist to work as a slime.
        DULL                = 1 << 7, //Dull pegs are dull--uninteracting, and can't be slimed.
        BOUNCER             = 1 << 8, //Bouncer pegs are too massive to be affected by orbs, and simply bounce them along.
        GOLD                = 1 << 9, //Gold pegs are converted into gold when the ball hits them.
        VINE                = 1 << 10, //Vine pegs take extra damage from ground shuffler attacks, and add some bounces / multihits to the orb.
    }

    public enum SlimeType
    {
        None = 0,
        Slow = 1,
        Web = 3,
        Yolk = 5,
        LightningSlime = 7,
        BouncySlime = 10,
        DoubleDamageSlime = 12,
        PoisonSlime = 13,
        DamageReductionSlime = 14,
        HealSlime = 15,
        FlameOverlay = 99,
    }
    
    public RelicManager relicManager;
    
    //Init as foundation peg, this will get set to a subclass through various dynamic means in the editor
    public PegType pegType = PegType.REGULAR; // should use base peg for generic slimes (instead of (SlimeOnlyPeg))
    
    //Slime overlays should spawn under the peg, but modifier pegs like CRIT should be above the slime.
    // For dynamic spawned pegs, handle by manually setting the sorting order to below a peg.

    //Peg contains no slimes by default
    public SlimeType slimeType;
    public GameObject pegTextPrefab;

    /// <summary>
    /// Set by subclasses when the peg is cleared, and exposed read-only through Cleared.
    /// </summary>
    protected bool _cleared = false;
    protected TMP_Text _pegText;
    public int buffAmount = 0;
    public bool Cleared => _cleared;
    /// <summary>
    /// Negative infinity acts as an "unset" sentinel for GetCenterOfPeg, which falls back to the
    /// transform position while the cached value is still below -500000.
    /// </summary>
    protected Vector3 _position = Vector3.negativeInfinity;

    [FormerlySerializedAs("_shieldPegOverlayPrefab")] [SerializeField] 
    protected PegShieldOverlay pegShieldOverlayPrefab;
    protected PegShieldOverlay PegShieldOverlayInstance;
    /// <summary>
    /// True while the shield overlay is up. ApplyShielding, TestShieldPegsOnActivated,
    /// ResetShieldOverlay and BreakShieldPegImmediately are the only places in this class that
    /// change it.
    /// </summary>
    protected bool _shielded = false;
    public bool shielded => _shielded;

    /// <summary>
    /// When above zero, Start adds this many coins through AddCoinsForceBouncer, which skips the
    /// CanAddCoin type and cap checks.
    /// </summary>
    public int numCoinOverride = 0;
    [SerializeField] protected PegCoinOverlay pegCoinOverlayPrefab;
    protected PegCoinOverlay PegCoinOverlayInstance;
    
    [SerializeField] protected Collider2D _collider;
    [SerializeField] protected Collider2D _trigger;
    [SerializeField] protected Collider2D _poppedPegTrigger;
    [SerializeField] protected Collider2D _poppedPegCollider;
    [SerializeField] protected Collider2D _specialPegCollider;
    
    [HideInInspector] public int BouncesToPop = 3;
    
    /// <summary>
    /// Accumulates bounces from AddBounce and, when GetNumberOfMultihits is asked to, from
    /// multihits.
    /// </summary>
    protected int _numBounces;
    
    /// <summary>
    /// Raised by SetBlockPopping at the start of a collision; subclasses read these flags to skip
    /// popping or coin collection for that hit.
    /// </summary>
    protected bool _blockPoppingFromThisHit;
    protected bool _blockCoinCollectionFromThisHit;
    [HideInInspector] public bool isBonusSpecialPeg; // determines whether to multiply coins/damage and other unaccounted effects.
    [HideInInspector] public bool justDuplicated;
    
    private LineRenderer _lightningSlimeLineRenderer;

    [HideInInspector] public bool convertedToGold;
    [HideInInspector] public PegBoardBramballVine bramballVine;

    protected bool _hasSplashedThisShot;
    public int overlapActivationsThisShot;
    public const int MAX_OVERLAP_ACTIVATIONS_PER_SHOT = 10;

    public GameObject AddCoinParticles;
    
    /// <summary>
    /// Lightning zaps and bounciness use the same scale: every 10 points of buff or 3 points of
    /// debuff adds one step.
    /// </summary>
    private const int BUFF_PER_EXTRA_LIGHTNING_SLIME_ZAP = 10;
    private const int DEBUFF_PER_EXTRA_LIGHTNING_SLIME_ZAP = 3;
    private const int MAX_EXTRA_LIGHTNING_SLIME_ZAPS = 5;
    public static int BUFF_PER_DAMAGE_REDUCTION_INCREASE = 10;
    public static int DEBUFF_PER_DAMAGE_REDUCTION_INCREASE = 3;
    public static int BUFF_PER_HEAL_INCREASE = 10;
    public static int DEBUFF_PER_HEAL_INCREASE = 3;
    public static float POISON_SLIME_DAMAGE = 10f;

    private const float DEFAULT_BOUNCY_SLIME_BOUNCINESS = 1.05f;
    private const float MAX_BOUNCINESS = 1.5f;
    private const int BUFF_PER_BOUNCINESS_INCREASE = 10;
    private const int DEBUFF_PER_BOUNCINESS_INCREASE = 3;
    private const float EXTRA_BOUNCINESS_INCREASE = .05f;

    protected const float DOUBLE_DAMAGE_SLIME_MULTIPLIER = 2f;
    protected const float NEGATIVE_DOUBLE_DAMAGE_SLIME_MULTIPLIER = -2f;
    
    public float defaultDamageMultiplier = 1f;

    /// <summary>
    /// Base multiplier, doubled under double-damage slime. For example, with a default of 1.5 it
    /// yields 3.
    /// </summary>
    public float damageMultiplier
    {
        get
        {
            var multiplier = defaultDamageMultiplier;
            
            if (slimeType == SlimeType.DoubleDamageSlime)
                multiplier *= DOUBLE_DAMAGE_SLIME_MULTIPLIER;

            return multiplier;
        }
    }
    
    /// <summary>
    /// Ignores defaultDamageMultiplier and gives 1 without double-damage slime. With it the result
    /// takes the sign of the buff: buffAmount 5 gives 2, buffAmount -5 gives -2, and 0 counts as a
    /// buff.
    /// </summary>
    public float buffDamageMultiplier
    {
        get
        {
            var multiplier = 1f;
            
            if (slimeType == SlimeType.DoubleDamageSlime)
            {
                // For a debuff, -2 is used in place of the doubling, giving 2 for a buff and -2
                // for a debuff.
                if (buffAmount < 0)
                    multiplier *= NEGATIVE_DOUBLE_DAMAGE_SLIME_MULTIPLIER;
                else
                    multiplier *= DOUBLE_DAMAGE_SLIME_MULTIPLIER;
            }

            return multiplier;
        }
    }

    protected virtual void Awake()
    {
        // A shield overlay already present as a child makes the peg start shielded. The startup
        // flag keeps the Ballwark relic from firing for it.
        PegShieldOverlayInstance = GetComponentInChildren<PegShieldOverlay>();
        if (PegShieldOverlayInstance != null)
            ApplyShielding(startupShield: true);
    }

    protected virtual void Start()
    {
        // Coins are added in Start rather than Awake, after Awake has handled any prefab shield.
        if (numCoinOverride > 0)
            AddCoinsForceBouncer(numCoinOverride);
    }

    protected virtual void OnEnable()
    {
    }

    public virtual bool ShouldPopPegOnHit()
    {
        return false;
    }

    /// <summary>
    /// Applies a slime to the peg. Peg subclasses may override with special functionality.
    /// Should always call base if overriding.
    /// </summary>
    /// <param name="sType"></param>
    public virtual void ApplySlimeToPeg(SlimeType sType)
    {
        // Only counts slime for the run statistics; it does not set slimeType. Stats are kept only
        // during an active run and only for player-applied types, and the first peg of a type adds
        // a dictionary entry with count 1.
        if (StaticGameData.CurrentRunStats != null && StaticGameData.CurrentRunStats.isRunActive && IsSlimeTypePlayerApplied(sType))
        {
            if (StaticGameData.CurrentRunStats.slimePegsPerSlimeType.ContainsKey(sType))
                StaticGameData.CurrentRunStats.slimePegsPerSlimeType[sType]++;
            else
                StaticGameData.CurrentRunStats.slimePegsPerSlimeType.Add(sType, 1);
        }
    }

    /// <summary>
    /// Removes the parameter slime from the peg. Called by many things, but mainly by statuses.
    /// </summary>
    /// <param name="forceRemoval"></param>
    public virtual void RemoveSlime(bool forceRemoval = false)
    {
        
    }

    /// <summary>
    /// Lists the same six types that IndestructibleFromSlime checks, but tests the argument instead
    /// of this peg's current slime.
    /// </summary>
    public bool SlimeTypeIsPersistent(SlimeType sType)
    {
        return sType is
            SlimeType.BouncySlime or
            SlimeType.HealSlime or
            SlimeType.DoubleDamageSlime or 
            SlimeType.LightningSlime or
            SlimeType.PoisonSlime or 
            SlimeType.DamageReductionSlime;
    }

    /// <summary>
    /// Heal and lightning slime are the two types reported as ignored when the peg pops.
    /// </summary>
    public bool ShouldIgnoreSlimeOnPegPop(SlimeType sType)
    {
        return sType == SlimeType.HealSlime || sType == SlimeType.LightningSlime;
    }

    public bool FragileFromSlime()
    {
        return slimeType == SlimeType.Web;
    }
    
    public bool IndestructibleFromSlime()
    {
        return slimeType == SlimeType.BouncySlime || 
            slimeType == SlimeType.HealSlime || 
            slimeType == SlimeType.LightningSlime ||
            slimeType == SlimeType.PoisonSlime ||
            slimeType == SlimeType.DoubleDamageSlime ||
            slimeType == SlimeType.DamageReductionSlime;
    }
    
    public abstract void PegActivated(bool playAudio = true, bool forcePop = false);

    /// <summary>
    /// By default a peg counts as popped exactly when it is disabled; subclasses may separate the
    /// two.
    /// </summary>
    public virtual bool IsPopped()
    {
        return IsDisabled();
    }

    public abstract bool IsDelayedDeath();

    public abstract GameObject ConvertPegToType(PegType type);

    /// <summary>
    /// Function event for all peg types and what happens when they refresh.
    /// For example, when a peg is gilded or at the start of a new battle.
    /// </summary>
    /// <param name="newPeg">The new peg being spawned in the peg board.</param>
    public delegate void PegAdded(GameObject newPeg);
    
    public delegate void PegMultihit(PegType pegType, Peg peg, int level);
    
    public static PegAdded OnPegAdded = (GameObject type) => {  };
    
    /// <summary>
    /// Function event for all peg types and what happens when a peg is destroyed.
    /// </summary>
    /// <param name="pegType">The type of peg that was refreshed</param>
    /// <param name="peg">The peg that was refreshed</param>
    public delegate void PegDestroyed(PegType pegType, Peg peg);
    
    public static PegDestroyed OnPegDestroyed = (PegType a, Peg b) => {  };
    
    public delegate void PegAudioRequest(PegType pegType);
    public static PegAudioRequest OnPegAudioRequest = (PegType type) => {};

    public delegate void PegSlimeAudioRequest(SlimeType slimeType);
    public static PegSlimeAudioRequest OnSlimedPegAudioRequest = (SlimeType slimeType) => { };

    public static PegMultihit OnPegMultihit = (PegType pegType, Peg peg, int level) => { };
    
    public abstract void ResetHitCount();

    /// <summary>
    /// Resets a peg in the battle phase.
    /// </summary>
    /// <param name="criticalHitActive">Used to change color of peg if a critical hit is active</param>
    public abstract void Reset(bool criticalHitActive = false);

    public abstract bool SupportsPegType(PegType pType, SlimeType sType = SlimeType.None);

    public abstract void RemoveIfCleared();
    /// <summary>
    /// Returns true if a peg is destroyed or popped. <br/> This is used to test during a board refresh step.
    /// </summary>
    /// <returns></returns>
    public abstract bool IsDisabled();

    public abstract void DoPegCollision(PachinkoBall pachinko, CollisionType cType = CollisionType.COLLIDER);

    /// <summary>
    /// A hit through a solid collider or through a trigger. GetNumberOfMultihits counts Morbid only
    /// on TRIGGER and runs shield tests only on COLLIDER.
    /// </summary>
    public enum CollisionType
    {
        COLLIDER, 
        TRIGGER
    }
    
    /// <summary>
    /// Sums the extra hits from the ball's Multihit level, a matching MultihitOnPegType level, and
    /// Morbid level minus one when on a trigger. For example, levels 2, 1 and 3 on a trigger give 2
    /// + 1 + 2 = 5. On a collider Morbid is left out, giving 3, and shield tests may then reduce
    /// it.
    /// </summary>
    protected int GetNumberOfMultihits(PachinkoBall pachinko, CollisionType cType, PegType pegType, bool updateNumBounces = false)
    {
        Multihit multihit = pachinko.gameObject.GetComponent<Multihit>();
        MultihitOnPegType onPegType = pachinko.gameObject.GetComponent<MultihitOnPegType>();
        MorbidPachinkoBehaviour morbidBehaviour = pachinko.gameObject.GetComponent<MorbidPachinkoBehaviour>();
        
        bool hasMultihit = multihit != null && multihit.multihitLevel > 0;
        bool hasMultihitOnPegType = onPegType != null && onPegType.multihitPegType == pegType;
        // Morbid level 1 adds nothing, so it is required to be above 1 and the contribution is
        // level minus one.
        bool hasMorbid = morbidBehaviour != null && morbidBehaviour.morbidLevel > 1 && cType == CollisionType.TRIGGER;
        int multihitAdded = 0;
        if (hasMultihit || hasMultihitOnPegType || hasMorbid)
        {
            if (hasMultihit) {
                multihitAdded += multihit.multihitLevel;
            }
            if (hasMultihitOnPegType) {
                multihitAdded += onPegType.multihitLevel;
            }
            if (hasMorbid) {
                multihitAdded += morbidBehaviour.morbidLevel - 1;
            }
            // Bounces are credited before shield reduction, so blocked multihits still count
            // toward _numBounces.
            if (updateNumBounces) {
                _numBounces += multihitAdded;
            }

            if (cType != CollisionType.TRIGGER)
            {
                // Each extra hit tests the shield once. A hit the shield survives is removed,
                // unless the SHIELD_PEGS_ADD_DAMAGE relic is used for it. With 3 extra hits and a
                // shield that breaks on the second test, one hit is removed and 2 remain.
                int numShieldsDestroyed = 0;
                // Preempt any multihits from shield pegs.
                for (int j = 0; j < multihitAdded; j++) {
                    // Short-circuiting means the relic use is only attempted when the shield held.
                    if (TestShieldPegsOnActivated() && !relicManager.AttemptUseRelic(RelicEffect.SHIELD_PEGS_ADD_DAMAGE)) {
                        numShieldsDestroyed += 1;
                    }
                }

                multihitAdded -= numShieldsDestroyed;
            }
        }

        return multihitAdded;
    }

    public abstract float GetMagnetForce();
    
    /// <summary>
    /// Gives the peg its animation, and handles multihit dispatches.
    /// </summary>
    /// <param name="peg"></param>
    /// <param name="multihitLevel"></param>
    /// <param name="multihitPegType"></param>
    protected void HandleMultihits(Peg peg, int multihitLevel, PegType multihitPegType)
    {
        if (multihitLevel > 0) {
            OnPegMultihit.Invoke(multihitPegType, peg, multihitLevel);
        }
    }

    public void AddBounce(int bounceCount)
    {
        _numBounces += bounceCount;
    }

    public virtual bool ShouldEndPierce()
    {
        return true;
    }

    /// <summary>
    /// Takes the center of the first active collider in a fixed order: collider, trigger, popped
    /// collider, then special collider. The result is cached, so with all of them disabled it keeps
    /// returning the last known center. It falls back to the transform position only if no center
    /// was ever cached.
    /// </summary>
    public Vector3 GetCenterOfPeg()
    {
        if (_collider != null && _collider.isActiveAndEnabled)
        {
            _position = _collider.bounds.center;
        }
        else if (_trigger != null && _trigger.isActiveAndEnabled)
        {
            _position = _trigger.bounds.center;
        }
        else if (_poppedPegCollider != null && _poppedPegCollider.isActiveAndEnabled)
        {
            _position = _poppedPegCollider.bounds.center;
        }
        else if (_specialPegCollider != null && _specialPegCollider.isActiveAndEnabled)
        {
            _position = _specialPegCollider.bounds.center;
        }
        else if (_position.x < -500000f)
        {
            //This is a defensive measure, and should never trigger
            _position = transform.position;
        }

        return _position;
    }

    /// <summary>
    /// Creates the text object once, from the prefab, as a child of this peg.
    /// </summary>
    protected virtual void InitPegText()
    {
        if (_pegText == null)
        {
            var instance = GameObject.Instantiate(pegTextPrefab, transform, false);
            _pegText = instance.GetComponentInChildren<TMP_Text>();
        }
    }

    /// <summary>
    /// This will always add the amount passed in to the already existing buffamount, it does not override the original amount.
    /// </summary>
    /// <param name="amount"></param>
    public void AddBuff(int amount)
    {
        UpdateBuff(amount);
    }

    /// <summary>
    /// Buffs from the ball apply only while a battle is active and not in navigation. Otherwise
    /// UpdateBuff still runs with 0, which creates the text and refreshes the material without
    /// changing the value.
    /// </summary>
    protected void CheckForPachinkoBuff(PachinkoBall pachinko = null)
    {
        int additionalBuff = 0;
        
        if (pachinko != null && BattleController.CurrentBattleState != BattleController.BattleState.NAVIGATION && BattleController.BattleActive) {
            PachinkoBuff buffAmount = pachinko.gameObject.GetComponent<PachinkoBuff>();
            
            if (buffAmount != null)
            {
                additionalBuff += buffAmount.buffAmount;
            }

            // Both relic checks must pass before AttemptUseRelic, so the relic is only consumed on
            // the ball's first qualifying peg.
            if (relicManager.RelicEffectActive(RelicEffect.BUFF_FIRST_PEG_HIT))
            {
                if (pachinko.CheckForApplyingFirstPegHitBuff()) {
                    //This must be called after the check as CheckForAppllyingFirstPegHitBuff() checks if the relic effect is active and if the game was active
                    if (relicManager.AttemptUseRelic(RelicEffect.BUFF_FIRST_PEG_HIT)) {
                        additionalBuff += RelicManager.FIRST_PEG_HIT_BUFF_AMOUNT;
                    }
                }
            }
            
            BuffFirstPegHit buffFirstPegHit = pachinko.gameObject.GetComponent<BuffFirstPegHit>();
            // hasBuffed marks the component as spent, so only the first peg this ball reaches gets
            // its buff.
            if (buffFirstPegHit != null && !buffFirstPegHit.hasBuffed) {
                additionalBuff += buffFirstPegHit.buffAmmount;
                buffFirstPegHit.hasBuffed = true;
            }
        }

        UpdateBuff(additionalBuff);
    }

    /// <summary>
    /// Both relics can apply at once and their amounts are summed before one UpdateBuff call.
    /// </summary>
    public void CheckForRelicBuff()
    {
        int additionalBuff = 0;

        if (relicManager.AttemptUseRelic(RelicEffect.ALL_ORBS_BUFF))
        {
            additionalBuff += RelicManager.ALL_ORBS_BUFF_AMOUNT;
        }
        
        if (relicManager.AttemptUseRelic(RelicEffect.ALL_ORBS_DEBUFF))
        {
            additionalBuff += RelicManager.ALL_ORBS_DEBUFF_AMOUNT;
        }

        UpdateBuff(additionalBuff);
    }
    
    /// <summary>
    /// Adds to the current buff and clamps to -999..999; for example, 990 plus 20 becomes 999. Only
    /// bouncy slime returns a material, so the collider's material changes only then.
    /// </summary>
    private void UpdateBuff(int buffMod)
    {
        InitPegText();
        buffAmount += buffMod;
        buffAmount = Mathf.Clamp(buffAmount, -999, 999);

        if (_pegText != null)
        {
            _pegText.text = buffAmount.ToString();
            CheckPegTextEnabled();
            // The slime shine hook runs only for slimed pegs or SlimeOnlyPeg instances and is a
            // no-op in this class.
            if (slimeType != SlimeType.None || this is SlimeOnlyPeg)
                CheckPegSlimeShineEnabled();
        }
        
        var newMaterial = GetMaterialForSlimeAndBuffs();
        if (newMaterial != null && _collider != null)
            _collider.sharedMaterial = newMaterial;
    }

    /// <summary>
    /// Starts bounciness at 1.05 and adds 0.05 per whole step, using integer division. buffAmount
    /// 25 gives 25/10 = 2 steps, so 1.15. buffAmount -7 gives 7/3 = 2 steps, also 1.15, so a debuff
    /// raises bounciness too. buffAmount 100 gives 1.55, clamped to 1.5.
    /// </summary>
    protected PhysicsMaterial2D GetMaterialForSlimeAndBuffs()
    {
        if (slimeType == SlimeType.BouncySlime)
        {
            // A new material is built on every call rather than edited in place.
            PhysicsMaterial2D newMat = new PhysicsMaterial2D();
            newMat.friction = 0f;
            newMat.bounciness = DEFAULT_BOUNCY_SLIME_BOUNCINESS;
            
            // if the bouncy slime has a buff,
            // don't allow the bounciness to go below the default bounciness
            // otherwise it will be clamped to the default bounciness
            if (buffAmount >= 0)
                newMat.bounciness += ((buffAmount / BUFF_PER_BOUNCINESS_INCREASE) * EXTRA_BOUNCINESS_INCREASE);
            else
                newMat.bounciness += ((-buffAmount / DEBUFF_PER_BOUNCINESS_INCREASE) * EXTRA_BOUNCINESS_INCREASE);
            
            newMat.bounciness = Mathf.Clamp(newMat.bounciness, DEFAULT_BOUNCY_SLIME_BOUNCINESS, MAX_BOUNCINESS);
            
            return newMat;
        }

        return null;
    }
    
    protected virtual void CheckPegSlimeShineEnabled() {}

    /// <summary>
    /// Hides the number when the buff is zero, for CRIT, RESET and BOMB pegs, and whenever the peg
    /// holds coins.
    /// </summary>
    protected void CheckPegTextEnabled()
    {
        //Star pegs never show shots
        _pegText.enabled = buffAmount != 0 
                           && pegType != PegType.CRIT 
                           && pegType != PegType.RESET 
                           && pegType != PegType.BOMB 
                           && NumCoins() <= 0;
    }

    /// <summary>
    /// Waits one frame, then, if the REFRESH_PEGS_SPLASH relic is used, activates every enabled peg
    /// within 1.5 units that isn't under an unrevealed obscurer. Activation is silent and doesn't
    /// force a pop.
    /// </summary>
    protected IEnumerator RefreshSplash()
    {
        yield return null;

        if (relicManager.AttemptUseRelic(RelicEffect.REFRESH_PEGS_SPLASH) && !_hasSplashedThisShot) {
            Collider2D[] results = Physics2D.OverlapCircleAll(GetCenterOfPeg(), 1.5f);

            foreach (Collider2D collider in results) {
                if (collider.TryGetComponent(out Peg otherPeg)) {
                    PegGridObscurer otherObscurer = otherPeg.GetComponentInParent<PegGridObscurer>();
                    if (otherPeg != this && !otherPeg.IsDisabled()) {
                        if (otherObscurer == null || otherObscurer.isRevealed) {
                            otherPeg.PegActivated(playAudio: false, forcePop: false);
                        }
                    }
                }
            }

            // Marks the splash as done, so a later call with the flag still set does not splash
            // again.
            _hasSplashedThisShot = true;
        }
    }

    public void StartDelayedBombConversion(bool makeRigged = false)
    {
        StartCoroutine(WaitAndConvertToBomb(makeRigged));
    }

    /// <summary>
    /// Converts on the next frame instead of immediately. If a rigged bomb is wanted and the new
    /// object has a Bomb component, it is made rigged.
    /// </summary>
    protected IEnumerator WaitAndConvertToBomb(bool makeRigged = false)
    {
        yield return null;
        
        GameObject bomb = ConvertPegToType(PegType.BOMB);

        if (makeRigged)
            bomb.GetComponent<Bomb>()?.ConvertToRigged();
    }

    public virtual bool IsWaitingForDeath()
    {
        return false;
    }
    
    /// <summary>
    /// The type is set to DESTROYED before the event fires, so listeners always receive DESTROYED
    /// rather than the old type. Any coin overlay fades out over 0.65 seconds.
    /// </summary>
    public void DestroyPeg()
    {
        // Double negation uses Unity's object-to-bool conversion, so this is true only for an
        // overlay that exists and hasn't been destroyed.
        if(!!PegCoinOverlayInstance){
            PegCoinOverlayInstance.EndBattleFadeOut(0.65f);
        }
        pegType = PegType.DESTROYED;
        _collider.enabled = false;
        _poppedPegCollider.enabled = false;
        _poppedPegTrigger.enabled = false;
        _specialPegCollider.enabled = false;
        HidePeg();
        OnPegDestroyed?.Invoke(pegType, this);
    }

    protected virtual void HidePeg()
    {
        ResetShieldOverlay();
    }

    /// <summary>
    /// Only RESET and CRIT count as special; this affects coin-based blocking in SetBlockPopping.
    /// </summary>
    public bool IsSpecialPeg()
    {
        return pegType == PegType.RESET || pegType == PegType.CRIT;
    }

    public virtual void SetIsBonusSpecialPeg(bool newIsBonusSpecialPeg)
    {
        isBonusSpecialPeg = newIsBonusSpecialPeg;
    }

    /// <summary>
    /// Should be called at the beginning of DoPegCollision to test if hit should be blocked for this peg.
    /// </summary>
    /// <param name="pachinko"></param>
    protected virtual void SetBlockPopping(PachinkoBall pachinko)
    {
        var block = pachinko.GetComponent<DontPopSpecialPegsOnHit>();
        if (block != null)
        {
            if (block.dontPopTheseTypes.HasFlag(pegType)
                || (!IsSpecialPeg() 
                && (block.dontPopPegsWithCoins || block.ignorePegsWithCoins)
                && NumCoins() > 0))
            {
                _blockPoppingFromThisHit = true;
            }

            if (block.dontPopPegsWithCoins)
            {
                _blockCoinCollectionFromThisHit = true;
            }
        }
        else
        {
            _blockPoppingFromThisHit = false;
            _blockCoinCollectionFromThisHit = false;
        }
    }
    
    public void UpdateOverlayAlpha(float alpha){
        if(!!PegCoinOverlayInstance){
            PegCoinOverlayInstance.UpdateAlpha(alpha);
        }
        if(!!PegShieldOverlayInstance){
            PegShieldOverlayInstance.UpdateAlpha(alpha);
        }
    }

    /// <summary>
    /// Bombs and bouncers never take coins, a prefab is required, and an overlay holds at most 9. A
    /// missing overlay counts as zero coins, so 8 coins allows one more and 9 does not.
    /// </summary>
    public virtual bool CanAddCoin() {
        return pegType != PegType.BOMB && pegType != PegType.BOUNCER && pegCoinOverlayPrefab != null && (PegCoinOverlayInstance == null || PegCoinOverlayInstance.NumCoins < 9);
    }

    public virtual bool AddCoin(bool doParticleEffects = true) {
        if(InitCoinPrefab() && CanAddCoin()){
            PegCoinOverlayInstance.AddCoins(1);
            // The overlay is told whether it sits on a CRIT, RESET or VINE peg;
            // AddCoinsForceBouncer and CollectExtraCoins pass the same check.
            PegCoinOverlayInstance.ToggleGuardingSpecialPeg(pegType == PegType.CRIT || pegType == PegType.RESET || pegType == PegType.VINE);
            if (doParticleEffects) Instantiate(AddCoinParticles, GetCenterOfPeg(), Quaternion.identity);
            return true;
        }
        return false;
    }

    /// <summary>
    /// Used only from Start for numCoinOverride. It skips CanAddCoin, so it ignores the 9-coin cap
    /// and the bomb and bouncer exclusion.
    /// </summary>
    private void AddCoinsForceBouncer(int numCoins) {
        if (InitCoinPrefab()) {
            PegCoinOverlayInstance.AddCoins(numCoins);
            PegCoinOverlayInstance.ToggleGuardingSpecialPeg(
                pegType == PegType.CRIT ||
                pegType == PegType.RESET ||
                pegType == PegType.VINE);
        }
    }

    //For effects that let you double Multihits and crits
    //Will return true if it's able to add a coin (It has a coin overlay)
    public virtual bool CollectExtraCoins(int amount = 1){
        // Adds the amount and then collects the same amount at once, so a peg without coins can
        // still pay out. It returns false for bombs, bouncers or when there is no prefab.
        if(pegType == PegType.BOMB || pegType == PegType.BOUNCER) return false;
        if(InitCoinPrefab()){
            //If it has a coin overlay, its gauranteed to have coins
            PegCoinOverlayInstance.AddCoins(amount);
            PegCoinOverlayInstance.CollectCoins(amount);
            PegCoinOverlayInstance.ToggleGuardingSpecialPeg(pegType == PegType.CRIT || pegType == PegType.RESET || pegType == PegType.VINE);
            return true;
        }
        return false;
    }

    public int NumCoins(){
        if(PegCoinOverlayInstance != null){
            return PegCoinOverlayInstance.NumCoins;
        }
        return 0;
    }
    
    /// <summary>
    /// Returns false only when no prefab is set. Otherwise it creates the overlay once as a child
    /// and afterwards just reactivates the same instance.
    /// </summary>
    protected virtual bool InitCoinPrefab()
    {
        if (pegCoinOverlayPrefab == null) {
            return false;
        }

        if (PegCoinOverlayInstance == null) {
            PegCoinOverlayInstance = Instantiate(pegCoinOverlayPrefab, transform);
        } else {
            PegCoinOverlayInstance.gameObject.SetActive(true);
        }

        return true;
    }

    /// <summary>
    /// A single collection is skipped when SetBlockPopping blocked coin collection for this hit.
    /// CollectCoins below does not check that flag.
    /// </summary>
    protected void CollectCoin() {
        if (!!PegCoinOverlayInstance && !_blockCoinCollectionFromThisHit) {
            PegCoinOverlayInstance.CollectCoin();
        }
    }
    
    protected void CollectCoins() {
        if (!!PegCoinOverlayInstance) {
            PegCoinOverlayInstance.CollectCoins(-1);
        }
    }

    /// <summary>
    /// Zeroes the hit count and hides the overlay. _shielded is cleared only when an overlay
    /// exists.
    /// </summary>
    protected virtual void ResetShieldOverlay()
    {
        if (PegShieldOverlayInstance != null)
        {
            PegShieldOverlayInstance.hitCount = 0;
            PegShieldOverlayInstance.gameObject.SetActive(false);
            _shielded = false;
        }
    }

    

    /// <summary>
    /// Only REGULAR pegs that are enabled and not already shielded can receive a shield.
    /// </summary>
    public bool SupportsShielding()
    {
        if (pegType != PegType.REGULAR || IsDisabled())
        {
            return false;
        }
        if (_shielded)
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Does nothing if already shielded, so repeated calls neither reset hitCount nor fire the
    /// relic twice. Only shields applied after startup can consume the Ballwark relic.
    /// </summary>
    public void ApplyShielding(bool claimed = false, bool startupShield = false)
    {
        if (_shielded)
            return;

        _shielded = true;

        InitShieldPrefab();
        PegShieldOverlayInstance.hitCount = 0;
        PegShieldOverlayInstance.isClaimed = claimed;

        if (!startupShield && relicManager.AttemptUseRelic(RelicEffect.ADD_BALLWARK_WHEN_SHIELD_PEG_CREATED))
        {
            var ballwark = new StatusEffect[]{new StatusEffect(StatusEffectType.Ballwark, 4) };
            PlayerStatusEffectController.OnStatusEffectsAdded?.Invoke(ballwark);
        }
    }
    
    /// <summary>
    /// Reuses an existing overlay by reactivating it; otherwise it instantiates the prefab as a
    /// child.
    /// </summary>
    protected virtual void InitShieldPrefab()
    {
        if (PegShieldOverlayInstance == null)
        {
            PegShieldOverlayInstance = Instantiate(pegShieldOverlayPrefab, transform);
        }
        else
        {
            PegShieldOverlayInstance.gameObject.SetActive(true);
        }
    }

    /// <summary>
    /// Asks the overlay whether the shield survives this activation and stores the answer. An
    /// unshielded peg returns false without touching the overlay.
    /// </summary>
    protected bool TestShieldPegsOnActivated()
    {
        if (_shielded)
        {
            _shielded = PegShieldOverlayInstance.TestShieldedOnActivated();
        }

        return _shielded;
    }

    /// <summary>
    /// Clears the flag even when there is no overlay to break.
    /// </summary>
    public void BreakShieldPegImmediately()
    {
        _shielded = false;
        if (PegShieldOverlayInstance != null)
        {
            PegShieldOverlayInstance.BreakShieldPegImmediately();
        }
    }

    /// <summary>
    /// The renderer is created only once; later calls, or a null prefab, leave the existing one in
    /// place.
    /// </summary>
    public void SetLightningSlimeLineRenderer(GameObject lineRendererPrefab)
    {
        if (_lightningSlimeLineRenderer == null && lineRendererPrefab != null)
        {
            // Spawn Line Renderer and set it up if it's a prefab
            GameObject instance = Instantiate(lineRendererPrefab, Vector3.zero, Quaternion.identity);
            instance.transform.parent = transform;
            _lightningSlimeLineRenderer = instance.GetComponent<LineRenderer>();
        }
    }

    /// <summary>
    /// Zaps a chain of pegs. It starts with one jump and adds one per step of buff or debuff, up to
    /// 5 extra, so buffAmount 25 gives 3 jumps, -7 gives 3, and 80 gives 6. Pegs are still
    /// activated without a line renderer; only the visual is skipped, after a warning.
    /// </summary>
    protected void ActivateLightningSlime()
    {
        bool canActivateLineRenderer = _lightningSlimeLineRenderer != null;
        if (!canActivateLineRenderer)
        {
            Debug.LogWarning("Peg does not have lightning slime line renderer set. Any orb that applies lightning slime must also set this pegs lightningSlimeLineRenderer. You can do so using the SetLightningSlimeLineRenderer function passing in Assets/Prefabs/LightningSlimeLineRenderer.prefab");
        }

        int jumps = 1;
        if (buffAmount > 0)
        {
            jumps += Mathf.Min(buffAmount / BUFF_PER_EXTRA_LIGHTNING_SLIME_ZAP, MAX_EXTRA_LIGHTNING_SLIME_ZAPS);
        }
        else if (buffAmount < 0)
        {
            jumps += Mathf.Min(Mathf.Abs(buffAmount) / DEBUFF_PER_EXTRA_LIGHTNING_SLIME_ZAP, MAX_EXTRA_LIGHTNING_SLIME_ZAPS);
        }
        
        float range = 2f;
        float duration = 0.2f;
        List<Peg> otherPegIndices = new ();
        Peg startPeg = this;
        // A LongPeg that has already been hit cannot start a chain.
        if (startPeg != null && (!(startPeg is LongPeg) || !(startPeg as LongPeg).hit) && !otherPegIndices.Contains(startPeg))
        {
            otherPegIndices.Add(startPeg);

            Peg prevPeg = startPeg;
            List<Vector3> positions = new ();
            for (int i = 0; i < jumps; i++)
            {
                // Each jump searches within 2 units of the previous peg's center, so the chain can
                // travel outward. The list of chained pegs keeps any peg from being zapped twice.
                Collider2D[] pegsInRange = Physics2D.OverlapCircleAll(prevPeg.GetCenterOfPeg(), range);
                float shortestDistance = float.PositiveInfinity;
                Peg closestPeg = null;
                foreach (Collider2D col in pegsInRange)
                {
                    if (col.TryGetComponent(out Peg peg) && !otherPegIndices.Contains(peg))
                    {
                        if (!(peg is LongPeg && (peg as LongPeg).hit))
                        {
                            PegGridObscurer otherObscurer = peg.GetComponentInParent<PegGridObscurer>();
                            if (otherObscurer == null || otherObscurer.isRevealed)
                            {
                                // Excludes this peg, disabled pegs, and delayed-death pegs that
                                // are already waiting to die; a delayed-death peg not yet waiting
                                // can still be zapped.
                                if (peg != this && !peg.IsDisabled() && (!peg.IsDelayedDeath() || !peg.IsWaitingForDeath()))
                                {
                                    float distance = Vector2.Distance(peg.GetCenterOfPeg(), transform.position);
                                    if (distance < shortestDistance)
                                {
                                        closestPeg = peg;
                                        shortestDistance = distance;
                                    }
                                }
                            }
                        }
                    }
                }

                if (closestPeg != null)
                {
                    // Every link adds two points, the previous center and the new one, so the line
                    // renderer draws one segment per zap.
                    closestPeg.PegActivated();
                    positions.Add(prevPeg.GetCenterOfPeg());
                    positions.Add(closestPeg.GetCenterOfPeg());
                    otherPegIndices.Add(closestPeg);
                    prevPeg = closestPeg;
                }
                else
                {
                    // The chain ends early when no eligible peg is found, so fewer jumps than
                    // computed may happen.
                    break;
                }
            }

            //We don't always have a line renderer, only based on relics and such.
            if (positions.Count > 0 & canActivateLineRenderer)
            {
                _lightningSlimeLineRenderer.enabled = true;
                _lightningSlimeLineRenderer.positionCount = positions.Count;
                _lightningSlimeLineRenderer.SetPositions(positions.ToArray());
                // Any running fade is killed first, so a new zap restarts the 0.2-second fade. Its
                // completion hides the renderer.
                _lightningSlimeLineRenderer.material.DOKill();
                _lightningSlimeLineRenderer.material.DOFade(0f, duration).From(1f).onComplete += DisableLightningSlimeLineRenderer;
            }
        }

        otherPegIndices.Clear();
    }

    private void DisableLightningSlimeLineRenderer()
    {
        _lightningSlimeLineRenderer.enabled = false;
    }

    /// <summary>
    /// Maps player-facing slime types to localization keys. None, Slow, Web and FlameOverlay have
    /// no case and return the initial empty key.
    /// </summary>
    public static string GetSlimeLocKey(SlimeType type)
    {
        string key = "";
        
        switch (type)
        {
            case SlimeType.Yolk:
                key = "Statuses/yolk_slime_name";
                break;
            case SlimeType.BouncySlime:
                key = "Statuses/bouncy_slime_name";
                break;
            case SlimeType.HealSlime:
                key = "Statuses/heal_slime_name";
                break;
            case SlimeType.LightningSlime:
                key = "Statuses/lightning_slime_name";
                break;
            case SlimeType.PoisonSlime:
                key = "Statuses/poison_slime_name";
                break;
            case SlimeType.DamageReductionSlime:
                key = "Statuses/damage_reduction_slime_name";
                break;
            case SlimeType.DoubleDamageSlime:
                key = "Statuses/double_damage_slime";
                break;
        }
        
        return key;
    }
    
    /// <summary>
    /// DULL, BOUNCER and DESTROYED are the only indestructible types; every other type returns
    /// false.
    /// </summary>
    public static bool PegTypeIndestructible(PegType pegType)
    {
        switch (pegType) 
        {
            case PegType.DULL:
            case PegType.BOUNCER:
                return true;
            case PegType.DESTROYED:
                return true;
        }

        return false;
    }

    /// <summary>
    /// Yolk plus the six persistent slimes count as player-applied; None, Slow, Web and
    /// FlameOverlay do not, so ApplySlimeToPeg does not record them.
    /// </summary>
    public static bool IsSlimeTypePlayerApplied(SlimeType type)
    {
        switch (type)
        {
            case SlimeType.Yolk:
            case SlimeType.LightningSlime:
            case SlimeType.BouncySlime:
            case SlimeType.DoubleDamageSlime:
            case SlimeType.PoisonSlime:
            case SlimeType.DamageReductionSlime:
            case SlimeType.HealSlime:
                return true;
            default:
                return false;
        }
    }
}
