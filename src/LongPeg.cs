/*
 * Runs a peg laid along a curve that reacts to ball hits, recolours and re-skins itself by peg
 * type, and vanishes after a ball has stayed in contact long enough. A collision first redirects
 * the ball along the curve in SlideOrb, then DoPegCollision applies slime and shield, sets the
 * popping blocks and calls PegActivated, which fires the hit events and asks ShouldPopPegOnHit
 * whether to pop. While _beingHit is set, Update adds up contact time and calls
 * SetActiveStatus(false) once it passes the limit. OnEnable subscribes to BattleController's crit
 * and turn events and OnDisable removes them. Initialize must run before any collision, because
 * SlideOrb reads the polygon and snap data it stores.
 */
using Battle.PegBehaviour;
using DG.Tweening;
using TMPro;
using UnityEngine;

public class LongPeg : Peg, Battle.PegBehaviour.IDummiablePegTypeChanger
{
	/// <summary>
	/// Empty until GenerateId stores a new GUID string; GetId returns whatever is stored.
	/// </summary>
	[HideInInspector]
	public string id = "";

	/// <summary>
	/// Seconds of ball contact before Update deactivates the peg; Update adds half a second while
	/// popping is held back.
	/// </summary>
	public float TimeToDisappear = 0.5f;

	/// <summary>
	/// Used by RemoveIfCleared, where the sprite and text fade 0.01 s faster so they finish before
	/// the mesh fade's callback deactivates the object.
	/// </summary>
	[Header("Long Peg Properties")] [SerializeField]
	private float _endBattleFadeTime = 1;

	/// <summary>
	/// Size of the push applied along the normalized direction from the peg to the ball in the
	/// meteorite relic branches of DoPegCollision.
	/// </summary>
	[SerializeField] protected float _bombRelicFlingForce = 450f;
	
	/// <summary>
	/// Spawned as a child at the peg centre when the peg is converted to BOMB.
	/// </summary>
	[SerializeField]  protected GameObject _bombPrefab;
	private Sprite _resetSprite;
	private Sprite _critSprite;
	private Sprite _vineCenterSprite;
	private MeshRenderer _renderer;
	private LongPegColors _colors;
	private Material _activeMaterial;
	private Material _refreshMaterial;
	private Material _persistentRefreshMaterial;
	private Material _critMaterial;
	private Material _persistentCritMaterial;
	private Material _destroyedMaterial;
	private Material _vineMaterial;
	/// <summary>
	/// Created lazily by CreateChildSpriteHolder; the type sprite, peg text, coin overlay and
	/// shield overlay all hang under it.
	/// </summary>
	private GameObject _resetAndCritSpriteHolder;
	private SpriteRenderer _resetOrCritSprite;
	private Battle.PegBehaviour.LongPegSlimeBehaviour _slimeBehaviour;
	private PhysicsMaterial2D _defaultPhysicsMat;
	/// <summary>
	/// Set per hit by CheckAndApplySlime and CheckAndApplyShield on trigger contact and cleared on
	/// collider contact; while either is true, ShouldPopPegOnHit returns false and PegActivated
	/// resets the peg instead of popping it.
	/// </summary>
	private bool _slimedThisHit;
	private bool _shieldedThisHit;
	/// <summary>
	/// True once the peg has popped and is waiting to vanish; PegActivated ignores further
	/// activations while it is set, and IsWaitingForDeath returns it.
	/// </summary>
	private bool _hit;
	/// <summary>
	/// Set on the first contact from a real ball and cleared on collision exit, ManuallyEndHit,
	/// EndPierce or when Update deactivates the peg; only while it is set does contact time
	/// accumulate.
	/// </summary>
	private bool _beingHit;
	/// <summary>
	/// Collision exit does not zero this, so separate contacts add up until Reset, SoftReset,
	/// HardReset, a new slime or deactivation clears it.
	/// </summary>
	private float _timeHit;
	/// <summary>
	/// One-shot flag set by a ball with ResetPegOnCollision and consumed by the next IsDelayedDeath
	/// call.
	/// </summary>
	private bool _skipDelayedDeath;
	/// <summary>
	/// Counts contacts made while the peg is already hit; the fifth one (at the limit of 5)
	/// deactivates the peg at once.
	/// </summary>
	private int _numBouncesCleared;
	private int _maxNumBouncesCleared = 5;
	private Mesh _mesh;
	private PolygonCollider2D _enclosingSplinePolygonCollider;
	/// <summary>
	/// Curve normal; its perpendicular is the tangent that SlideOrb steers balls along.
	/// </summary>
	private Vector2 _splineNormal;
	private LongPegSnapData _snapData;

	private bool _isDummy;

	public bool hit
	{
		get { return _hit; }
	}

	/// <summary>
	/// InitializeComponents runs first, so the renderer and collider are cached before anything
	/// else uses them.
	/// </summary>
	public void Initialize(float timeToDisappear, LongPegColors colors, Sprite resetSprite, Sprite critSprite,
		Vector3 normal, PolygonCollider2D polygon, LongPegSnapData longPegSnapData)
	{
		InitializeComponents();
		TimeToDisappear = timeToDisappear;
		_colors = colors;
		_resetSprite = resetSprite;
		_critSprite = critSprite;
		_splineNormal = normal;
		_enclosingSplinePolygonCollider = polygon;
		_snapData = longPegSnapData;
	}
	
	/// <summary>
	/// Copies only the curve geometry and snap data; colours, sprites and materials stay as they
	/// were.
	/// </summary>
	public void Initialize(LongPeg peg)
	{
		_enclosingSplinePolygonCollider = peg._enclosingSplinePolygonCollider;
		_splineNormal = peg._splineNormal;
		_snapData = peg._snapData;
	}

	[System.Serializable]
	public struct LongPegColors
	{
		public Color Regular;
		public Color Bonus;
		public Color Hit;
		public Color Cleared;
	}

	/// <summary>
	/// The active material is applied at once if a renderer exists; missing persistent variants
	/// fall back to the plain crit and refresh materials with a warning.
	/// </summary>
	public void SetMaterials(Material activeMaterial, Material refreshMaterial, Material critMaterial,
		Material destroyedMaterial, Material persistentCritMaterial, Material persistentRefreshMaterial,
		Material vineMaterial, Sprite vineCenterSprite)
	{
		_activeMaterial = activeMaterial;
		_refreshMaterial = refreshMaterial;
		_persistentRefreshMaterial = persistentRefreshMaterial;
		_critMaterial = critMaterial;
		_persistentCritMaterial = persistentCritMaterial;
		_destroyedMaterial = destroyedMaterial;
		_vineMaterial = vineMaterial;
		_vineCenterSprite = vineCenterSprite;
		if (_renderer != null)
		{
			_renderer.material = _activeMaterial;
		}

		if (_persistentRefreshMaterial == null)
		{
			_persistentRefreshMaterial = refreshMaterial;
			Debug.LogWarning("Persistent refresh material not set. Defaulting to regular refrsh material.");
		}

		if (_persistentCritMaterial == null)
		{
			_persistentCritMaterial = critMaterial;
			Debug.LogWarning("Persistent crit material not set. Defaulting to regular crit material.");
		}
	}

	/// <summary>
	/// Destroyed pegs keep their state and stay unsubscribed. Any other peg returns to an unhit
	/// REGULAR state on every enable, which overrides a type set before it was enabled.
	/// </summary>
	protected override void OnEnable()
	{
		InitializeComponents();
		base.OnEnable();

		if (pegType == PegType.DESTROYED)
		{
			return;
		}

		_hit = false;
		_beingHit = false;
		_numBounces = 0;
		pegType = PegType.REGULAR;

		BattleController.onCriticalHitActivated += ConvertToBonusPeg;
		BattleController.onCriticalHitDeactivated += ConvertToRegularPeg;

		BattleController.OnTurnComplete += SoftReset;
	}

	/// <summary>
	/// The slime behaviour is searched for among inactive children too, because ApplySlimeToPeg
	/// activates its object later. The physics material captured here is the one RemoveSlime
	/// restores. Renderer and mesh are fetched only once.
	/// </summary>
	private void InitializeComponents()
	{
		_slimeBehaviour = GetComponentInChildren<Battle.PegBehaviour.LongPegSlimeBehaviour>(true);
		_collider = GetComponent<Collider2D>();
		if (_collider != null)
		{
			_defaultPhysicsMat = _collider.sharedMaterial;
		}

		if (_renderer == null)
		{
			_renderer = GetComponent<MeshRenderer>();
		}

		if (_mesh == null)
		{
			_mesh = GetComponent<MeshFilter>().mesh;
		}
	}

	private void OnDisable()
	{
		BattleController.onCriticalHitActivated -= ConvertToBonusPeg;
		BattleController.onCriticalHitDeactivated -= ConvertToRegularPeg;
		BattleController.OnTurnComplete -= SoftReset;
	}

	/// <summary>
	/// SlideOrb runs for any collider before the hit logic; DoPegCollision then ignores non-ball
	/// colliders.
	/// </summary>
	private void OnCollisionEnter2D(Collision2D collision)
	{
		SlideOrb(collision);
		DoPegCollision(collision.collider.GetComponent<PachinkoBall>(), CollisionType.COLLIDER);
	}


	/// <summary>
	/// Only a ball leaving ends the contact, and the accumulated time is kept.
	/// </summary>
	private void OnCollisionExit2D(Collision2D collision)
	{
		if (collision.collider.GetComponent<PachinkoBall>() != null && _beingHit)
		{
			_beingHit = false;
		}
	}

	/// <summary>
	/// Example: with TimeToDisappear 0.5, the UNPOPPABLE_PEGS relic active and _numBounces below
	/// BouncesToPop, the limit becomes 1.0, so the peg vanishes after more than a second of total
	/// contact.
	/// </summary>
	private void Update()
	{
		if (_beingHit)
		{
			_timeHit += Time.deltaTime;
			float timeToDisappear = TimeToDisappear;
			if ((relicManager.RelicEffectActive(Relics.RelicEffect.UNPOPPABLE_PEGS) || _blockPoppingFromThisHit) &&
			    _numBounces < BouncesToPop)
			{
				timeToDisappear += .5f;
			}

			if (_timeHit > timeToDisappear)
			{
				SetActiveStatus(false);
				_beingHit = false;
				_timeHit = 0;
			}
		}
	}

	/// <summary>
	/// Stops the contact timer without zeroing it.
	/// </summary>
	public void ManuallyEndHit()
	{
		_beingHit = false;
	}

	/// <summary>
	/// Switches between the live state (main collider and trigger on) and the popped state (popped
	/// trigger and collider on). Destroyed pegs are left alone.
	/// </summary>
	public void SetActiveStatus(bool active)
	{
		if (pegType == PegType.DESTROYED)
		{
			return;
		}

		if (_collider != null)
		{
			_collider.enabled = active;
		}

		if (_trigger != null)
		{
			_trigger.enabled = active;
		}

		if (_poppedPegTrigger != null)
		{
			_poppedPegTrigger.enabled = !active;
		}

		if (_poppedPegCollider != null)
		{
			_poppedPegCollider.enabled = !active;
		}

		if (_specialPegCollider != null)
		{
			// The special collider is turned off both ways; only ConvertPegToType turns it back
			// on, for CRIT and RESET.
			_specialPegCollider.enabled = false;
		}

		if (_resetOrCritSprite != null && _resetOrCritSprite.enabled && !active)
		{
			_resetOrCritSprite.enabled = false;
		}

		if (active)
		{
			// Persistent slime is applied again on reactivation; any other slime type is dropped
			// here without touching the collider's physics material.
			if (SlimeTypeIsPersistent(slimeType))
			{
				_slimeBehaviour.ApplySlime(slimeType);
			}
			else
			{
				slimeType = SlimeType.None;
			}

			SetActiveMaterial();

			_hit = false;
		}
		else
		{
			// Going inactive clears slime visuals, breaks any shield, collects coins and shows the
			// destroyed material in the cleared colour.
			_slimeBehaviour.StartSlimeDestruction();
			if (_shielded)
			{
				BreakShieldPegImmediately();
			}

			CollectCoins();

			if (_renderer != null)
			{
				// Reading renderer.material gives this renderer its own material instance, so the
				// colour change affects only this peg.
				_renderer.material = _destroyedMaterial;
				_renderer.material.color = _colors.Cleared;
			}

			if (_hit)
			{
				_hit = false;
			}

			_numBouncesCleared = 0;
		}
	}

	/// <summary>
	/// The text goes under the sprite holder, so it takes the holder's centred position and
	/// base-aligned rotation.
	/// </summary>
	protected override void InitPegText()
	{
		if (_pegText == null && _renderer != null)
		{
			CreateChildSpriteHolder();
			GameObject pegTextGO = Instantiate(pegTextPrefab, _resetAndCritSpriteHolder.transform, false);
			_pegText = pegTextGO.GetComponentInChildren<TMP_Text>();
		}
	}

	/// <summary>
	/// Bonus special CRIT and RESET pegs use the persistent variant in place of the plain material;
	/// unlisted types get the active material.
	/// </summary>
	private void SetActiveMaterial()
	{
		if (_renderer == null)
		{
			return;
		}

		switch (pegType)
		{
			case PegType.CRIT:
				_renderer.material = _critMaterial;
				if (isBonusSpecialPeg)
				{
					_renderer.material = _persistentCritMaterial;
				}

				break;
			case PegType.RESET:
				_renderer.material = _refreshMaterial;
				if (isBonusSpecialPeg)
				{
					_renderer.material = _persistentRefreshMaterial;
				}

				break;
			case PegType.VINE:
				_renderer.material = _vineMaterial;
				break;
			default:
				_renderer.material = _activeMaterial;
				break;
		}
	}

	public override void SetIsBonusSpecialPeg(bool newIsBonusSpecialPeg)
	{
		isBonusSpecialPeg = newIsBonusSpecialPeg;
		SetActiveMaterial();
	}

	/// <summary>
	/// Counts the bounce, fires audio, hit and activation events, handles heal slime and refresh
	/// splash, then either pops the peg or resets it.
	/// </summary>
	public override void PegActivated(bool playAudio = true, bool forcePop = false)
	{
		// Exits if the peg is already hit, or if the shield test holds and the
		// SHIELD_PEGS_ADD_DAMAGE relic cannot be used.
		if (_hit ||
		    (TestShieldPegsOnActivated() && !relicManager.AttemptUseRelic(Relics.RelicEffect.SHIELD_PEGS_ADD_DAMAGE)))
		{
			return;
		}

		PegType oldPegType = pegType;
		// Counted before the pop decision, since ShouldPopPegOnHit compares it with BouncesToPop.
		_numBounces++;


		if (playAudio)
		{
			OnPegAudioRequest?.Invoke(pegType);
		}

		if (pegType == PegType.VINE)
		{
			bramballVine.DestroyVine(true);
		}

		// A slime applied on this same hit does not heal. Heal is 1 plus the buff, or the absolute
		// value of the debuff, divided by its step and floored; a buff smaller than one step adds
		// nothing.
		if (slimeType == SlimeType.HealSlime && !_slimedThisHit && !IsDisabled())
		{
			float healToProvide = 1;
			if (buffAmount > 0)
			{
				healToProvide += Mathf.Floor(buffAmount / BUFF_PER_HEAL_INCREASE);
			}
			else if (buffAmount < 0)
			{
				healToProvide += Mathf.Floor(Mathf.Abs(buffAmount) / DEBUFF_PER_HEAL_INCREASE);
			}
			Battle.PlayerHealthController.OnExternalHealRequested?.Invoke(healToProvide);
			OnSlimedPegAudioRequest?.Invoke(slimeType);
		}

		OnPegHit.Invoke(pegType, this);

		// Non-forced hits always fire the event; a forced pop fires it only while fewer than 10
		// overlap activations have occurred this shot.
		if (overlapActivationsThisShot < 10 || !forcePop)
		{
			OnPegActivated.Invoke(pegType, this);
		}

		if (pegType == PegType.RESET)
		{
			if (relicManager.AttemptUseRelic(Relics.RelicEffect.REFRESH_PEGS_SPLASH))
			{
				StartCoroutine(RefreshSplash());
			}

			// A freshly duplicated refresh peg keeps its type through this hit.
			if (!justDuplicated)
			{
				pegType = PegType.REGULAR;
			}
		}

		if (_renderer == null)
		{
			return;
		}

		CollectCoin();
		
		// forcePop skips ShouldPopPegOnHit. That method clears justDuplicated on each call, so the
		// later call in the last branch always sees it as false.
		if (forcePop || ShouldPopPegOnHit())
		{
			_cleared = true;
			_hit = true;
			ResetShieldOverlay();
				
			// The popped trigger is still off while the peg is live, so a live peg keeps the
			// active material and takes only the hit colour.
			if (!_poppedPegTrigger.enabled)
			{
				_renderer.material = _activeMaterial;
			}
			else
			{
				_renderer.material = _destroyedMaterial;
			}
			_renderer.material.color = _colors.Hit;
			pegType = PegType.REGULAR;
			SetSpriteCentered(null);

			RemoveSlime();
		}
		else if (_slimedThisHit || _shieldedThisHit)
		{
			Reset(BattleController.criticalActive);
			SetActiveStatus(true);
		}
		else if (!ShouldPopPegOnHit())
		{
			if (oldPegType == PegType.CRIT || oldPegType == PegType.RESET)
			{
				Reset(BattleController.criticalActive);
			}
		}

		CheckForRelicBuff();
		justDuplicated = false;
	}

	/// <summary>
	/// Checks run in a fixed order: duplication, hit blocks and shields stop the pop; slime
	/// fragility forces it; an unpoppable relic or slime needs the bounce threshold. Example: with
	/// UNPOPPABLE_PEGS and BouncesToPop 2, the first hit returns false and the second returns true.
	/// </summary>
	public override bool ShouldPopPegOnHit()
	{
		bool justDuplicatedPreviously = justDuplicated;
		justDuplicated = false;
		if (justDuplicatedPreviously)
		{
			return false;
		}

		if (_blockPoppingFromThisHit || _slimedThisHit || _shieldedThisHit || _shielded)
		{
			return false;
		}

		if (FragileFromSlime())
		{
			return true;
		}

		if ((relicManager.RelicEffectActive(Relics.RelicEffect.UNPOPPABLE_PEGS) || IndestructibleFromSlime()) &&
		    _numBounces >= BouncesToPop)
		{
			return true;
		}

		return !IndestructibleFromSlime() && !relicManager.RelicEffectActive(Relics.RelicEffect.UNPOPPABLE_PEGS);
	}

	/// <summary>
	/// Returns the peg to REGULAR with the colour that matches its state. DESTROYED, DULL and
	/// BOUNCER pegs are left alone.
	/// </summary>
	public override void Reset(bool criticalHitActive = false)
	{
		// The type is cached because it is overwritten with REGULAR below; since ConvertPegToType
		// refuses when the current type is VINE, the vine type can only be restored after that
		// overwrite.
		PegType pegTypeCache = pegType;
		switch (pegType)
		{
			case PegType.DESTROYED:
				return;
			case PegType.DULL:
			case PegType.BOUNCER:
				return;
		}

		_timeHit = 0;

		pegType = PegType.REGULAR;
		SetIsBonusSpecialPeg(false);
		if (PegCoinOverlayInstance)
		{
			PegCoinOverlayInstance.ToggleGuardingSpecialPeg(false);
		}

		_specialPegCollider.enabled = false;
		SetActiveMaterial();
		// A popped peg is brought back to life.
		if (IsDisabled())
		{
			SetActiveStatus(true);
		}

		if (_pegText != null)
		{
			_pegText.text = buffAmount.ToString();
			CheckPegTextEnabled();
		}

		if (_renderer == null)
		{
			return;
		}

		// A hit peg shows the hit colour and loses its hit flag. Otherwise the bonus colour wins
		// while a crit is active, then the cleared colour, then the regular one.
		if (!_hit)
		{
			Color colorChange = _colors.Regular;
			if (criticalHitActive)
			{
				colorChange = _colors.Bonus;
			}
			else if (_cleared)
			{
				colorChange = _colors.Cleared;
			}

			_renderer.material.color = colorChange;
			SetSpriteCentered(null);
		}
		else
		{
			_renderer.material.color = _colors.Hit;
			SetSpriteCentered(null);
			_hit = false;
		}

		if (pegTypeCache == PegType.VINE && bramballVine != null)
		{
			ConvertPegToType(PegType.VINE);
		}
	}

	/// <summary>
	/// Brings the peg back to an unhit, live state and reapplies the visuals for its current type;
	/// DoPegCollision uses it for balls that reset pegs.
	/// </summary>
	public void HardReset()
	{
		if (pegType == PegType.DESTROYED)
		{
			return;
		}

		_hit = false;
		_numBounces = 0;
		_numBouncesCleared = 0;
		_timeHit = 0f;
		SetActiveStatus(true);
		ConvertPegToType(pegType);
	}

	/// <summary>
	/// The one-shot skip flag wins. Otherwise it gives the same answer as ShouldPopPegOnHit,
	/// including that method's clearing of justDuplicated.
	/// </summary>
	public override bool IsDelayedDeath()
	{
		if (_skipDelayedDeath)
		{
			_skipDelayedDeath = false;
			return false;
		}

		if (!ShouldPopPegOnHit())
		{
			return false;
		}

		return true;
	}

	/// <summary>
	/// Returns the object that now stands for the peg: the peg itself, or the new bomb. It refuses
	/// destroyed pegs, turning a refresh peg into crit, any change away from VINE, and pegs without
	/// a renderer.
	/// </summary>
	public override GameObject ConvertPegToType(PegType type)
	{
		GameObject newPeg = gameObject;
		if (pegType == PegType.DESTROYED)
		{
			return newPeg;
		}

		PegType currentPeg = pegType;
		if (currentPeg == PegType.RESET && type == PegType.CRIT)
		{
			Debug.LogWarning("Crit potion is attempting to clobber a reset potion!");
			return newPeg;
		}

		if (currentPeg == PegType.VINE)
		{
			return newPeg;
		}

		if (_renderer == null)
		{
			return newPeg;
		}

		if (PegCoinOverlayInstance != null)
		{
			// The coin overlay is told whether it now guards a special peg before the type
			// changes.
			PegCoinOverlayInstance.ToggleGuardingSpecialPeg(type == PegType.CRIT || type == PegType.RESET || type == PegType.VINE);
		}
		pegType = type;
		SetActiveMaterial();
		switch (type)
		{
			case PegType.CRIT:
				SetPegTextVisible(false);
				SetSpriteCentered(_critSprite);
				_specialPegCollider.enabled = true;
				break;
			case PegType.RESET:
				SetPegTextVisible(false);
				SetSpriteCentered(_resetSprite);
				_specialPegCollider.enabled = true;
				if (_shielded)
				{
					BreakShieldPegImmediately();
				}

				break;
			case PegType.BOMB:
				// The bomb is announced through OnPegAdded and this peg is destroyed, so callers
				// must use the returned object.
				GameObject bomb = Instantiate(_bombPrefab, transform);
				newPeg = bomb;
				bomb.transform.position = GetCenterOfPeg();
				OnPegAdded?.Invoke(bomb);
				DestroyPeg();
				break;
			case PegType.VINE:
				SetPegTextVisible(false);
				SetSpriteCentered(_vineCenterSprite);
				break;
			case PegType.REGULAR:
				SetPegTextVisible(true);
				SetSpriteCentered(null);
				if (BattleController.criticalActive)
				{
					// A peg that turns regular during an active crit takes the bonus colour at
					// once.
					ConvertToBonusPeg();
				}
				break;
			default:
				Debug.LogWarning("Attempted to turn a peg into an unsupported peg type " + type);
				// For unsupported types the previous type is restored after the material has
				// already been changed.
				pegType = currentPeg;
				break;
		}

		return newPeg;
	}

	/// <summary>
	/// The collider is destroyed rather than disabled; once it is gone, IsDisabled and IsPopped see
	/// it as null and report true.
	/// </summary>
	protected override void HidePeg()
	{
		base.HidePeg();
		if (slimeType != SlimeType.None && _slimeBehaviour != null)
		{
			_slimeBehaviour.StartSlimeDestruction();
		}

		Destroy(_collider);
		if (_renderer != null)
		{
			_renderer.enabled = false;
		}

		if (_resetAndCritSpriteHolder != null)
		{
			_resetAndCritSpriteHolder.SetActive(false);
		}
	}

	/// <summary>
	/// Visibility uses alpha, not enabled, so the enabled checks in CheckPegTextEnabled and
	/// RemoveIfCleared act on their own.
	/// </summary>
	private void SetPegTextVisible(bool visible)
	{
		if (_pegText == null)
		{
			return;
		}

		_pegText.alpha = visible ? 1 : 0;
	}

	public override bool IsWaitingForDeath()
	{
		return _hit;
	}

	/// <summary>
	/// Acts only when SupportsPegType accepts the slime (a higher rank than the current one) and it
	/// differs from the current slime. It then zeroes the timer and bounce counters and sets the
	/// collider material, which a buffed material from GetMaterialForSlimeAndBuffs replaces when
	/// there is one.
	/// </summary>
	public override void ApplySlimeToPeg(SlimeType sType)
	{
		base.ApplySlimeToPeg(sType);
		if (SupportsPegType(PegType.SLIME_ONLY, sType) && sType != slimeType)
		{
			_timeHit = 0;
			_numBounces = 0;
			_numBouncesCleared = 0;
			_slimeBehaviour.gameObject.SetActive(true);
			slimeType = sType;
			_slimeBehaviour.ApplySlime(sType);

			if (_collider != null)
			{
				_collider.sharedMaterial = _slimeBehaviour.GetMaterialForSlimeType(sType);


				PhysicsMaterial2D buffedMat = GetMaterialForSlimeAndBuffs();
				if (buffedMat != null)
				{
					_collider.sharedMaterial = buffedMat;
				}
			}
		}
	}

	public override void RemoveSlime(bool forceRemoval = false)
	{
		if (slimeType != SlimeType.None)
		{
			_slimeBehaviour.StartSlimeDestruction();

			// The non-short-circuit | calls ShouldIgnoreSlimeOnPegPop even when forceRemoval is
			// true; slime that should be ignored keeps its type and physics unless the removal is
			// forced.
			if (!ShouldIgnoreSlimeOnPegPop(slimeType) |  forceRemoval)
			{
				slimeType = SlimeType.None;

				if (_collider != null)
				{
					_collider.sharedMaterial = _defaultPhysicsMat;
				}
			}
		}
	}

	/// <summary>
	/// Crit event handler: recolours only live, unhit REGULAR pegs.
	/// </summary>
	private void ConvertToBonusPeg()
	{
		if (_renderer == null)
		{
			return;
		}


		if (pegType == PegType.REGULAR && !IsDisabled() && !_hit)
		{
			_renderer.material.color = _colors.Bonus;
		}
	}

	/// <summary>
	/// A regular peg that was cleared earlier goes back to the cleared colour, not the regular one.
	/// </summary>
	private void ConvertToRegularPeg()
	{
		if (_renderer == null)
		{
			return;
		}

		if (pegType == PegType.REGULAR && !IsDisabled() && !_hit)
		{
			_renderer.material.color = _cleared ? _colors.Cleared : _colors.Regular;
		}
	}

	/// <summary>
	/// Runs on each completed turn and clears the per-shot counters. Live regular pegs are reset,
	/// and so are crit pegs unless they are bonus special or the DUPLICATE_SPECIAL_PEGS relic is
	/// active; refresh pegs keep their type.
	/// </summary>
	private void SoftReset()
	{
		_timeHit = 0f;
		_hasSplashedThisShot = false;
		overlapActivationsThisShot = 0;
		if (!IsDisabled())
		{
			if (pegType == PegType.REGULAR || (pegType == PegType.CRIT && !isBonusSpecialPeg &&
			                                   !relicManager.RelicEffectActive(Relics.RelicEffect
				                                   .DUPLICATE_SPECIAL_PEGS)))
			{
				Reset();
			}
		}
	}

	/// <summary>
	/// Reports whether this peg can take a type or, for SLIME_ONLY, a slime. Example: a peg that is
	/// already CRIT, asked about RESET, returns false at the second check.
	/// </summary>
	public override bool SupportsPegType(PegType pType, SlimeType sType = SlimeType.None)
	{
		//Some pegs are immutable. The type is set on level generation, and can't be changed even when crit is active
		if ((pType == PegType.RESET || pType == PegType.CRIT) && isBonusSpecialPeg)
		{
			return false;
		}

		//Some pegs support the crit peg type, but they shouldn't convert into a crit peg once it's been hit
		if ((pegType == PegType.RESET || pegType == PegType.CRIT) &&
		    (pType == PegType.RESET || pType == PegType.CRIT))
		{
			return false;
		}

		switch (pType)
		{
			case PegType.BOMB:
				return !_shielded && !_hit;
			case PegType.CRIT:
				return pegType != PegType.RESET;
			case PegType.REGULAR:
			case PegType.RESET:
			case PegType.GOLD:
			case PegType.VINE:
				return true;
			case PegType.SLIME_ONLY:
				// Compares enum order, so only a slime ranked above the current one is accepted.
				return sType > slimeType;
		}

		return false;
	}

	/// <summary>
	/// A cleared peg with no coins fades out and deactivates when the mesh fade completes. Any
	/// other peg goes back to REGULAR with the regular colour; its material and sprite are left as
	/// they are.
	/// </summary>
	public override void RemoveIfCleared()
	{
		if (_renderer == null)
		{
			return;
		}

		if (_cleared && NumCoins() <= 0)
		{
			if (_collider != null)
			{
				_collider.enabled = false;
			}

			if (_poppedPegTrigger != null)
			{
				_poppedPegTrigger.enabled = true;
			}

			if (_poppedPegCollider != null)
			{
				_poppedPegCollider.enabled = true;
			}

			if (_specialPegCollider != null)
			{
				_specialPegCollider.enabled = false;
			}

			if (_resetOrCritSprite != null)
			{
				_resetOrCritSprite.DOFade(0, _endBattleFadeTime - .01f);
			}

			if (_pegText != null && _pegText.enabled)
			{
				_pegText.DOFade(0, _endBattleFadeTime - .01f);
			}

			GetComponent<MeshRenderer>().material
				.DOFade(0, _endBattleFadeTime)
				.onComplete += (() => { gameObject.SetActive(false); });

			return;
		}

		if (pegType != PegType.REGULAR)
		{
			pegType = PegType.REGULAR;
			_renderer.material.color = _colors.Regular;
		}
	}

	/// <summary>
	/// Inactive in the hierarchy, a missing collider or a disabled collider each count as disabled.
	/// </summary>
	public override bool IsDisabled()
	{
		return !gameObject.activeInHierarchy || _collider == null || !_collider.enabled;
	}

	/// <summary>
	/// Unlike IsDisabled, this ignores whether the GameObject is active.
	/// </summary>
	public override bool IsPopped()
	{
		return _collider == null || !_collider.enabled;
	}

	/// <summary>
	/// A null sprite hides the existing sprite renderer, or does nothing if no holder exists yet. A
	/// real sprite creates the holder if needed and fades it in over 0.05 s, undoing an earlier
	/// fade-out.
	/// </summary>
	private void SetSpriteCentered(Sprite sprite)
	{
		if (_resetAndCritSpriteHolder == null && sprite == null)
		{
			return;
		}

		if (sprite == null && _resetOrCritSprite != null)
		{
			_resetOrCritSprite.enabled = false;
			return;
		}

		CreateChildSpriteHolder();
		_resetAndCritSpriteHolder.SetActive(true);
		_resetOrCritSprite.enabled = true;
		_resetOrCritSprite.sprite = sprite;
		_resetOrCritSprite.DOFade(1, .05f);
	}

	/// <summary>
	/// Built once: placed at the centre of the renderer's bounds after parenting, drawn above the
	/// peg on its sorting layer, and rotated by AlignWithBase.
	/// </summary>
	private void CreateChildSpriteHolder()
	{
		if (_resetAndCritSpriteHolder == null && _renderer != null)
		{
			_resetAndCritSpriteHolder = new GameObject("Sprites", typeof(SpriteRenderer));
			_resetOrCritSprite = _resetAndCritSpriteHolder.GetComponent<SpriteRenderer>();
			_resetOrCritSprite.sortingLayerName = "PegBoardMain";
			_resetOrCritSprite.sortingOrder = 1;
			_resetAndCritSpriteHolder.transform.parent = transform;
			_resetAndCritSpriteHolder.transform.position = _renderer.bounds.center;

			_resetAndCritSpriteHolder.transform.Rotate(new Vector3(0, 0, 1),
				AlignWithBase(_resetAndCritSpriteHolder.transform.up));
		}
	}

	/// <summary>
	/// Finds the rotation that turns up toward the normal of the base line through mesh vertices 0
	/// and 2, folded into -90..90 so the sprite is never upside down. Example: up (0,1), vertices
	/// (0,0) and (1,1) give normal (-1,1), angle 45, sign +1, so 45.
	/// </summary>
	private float AlignWithBase(Vector2 up)
	{
		Mesh mesh = GetComponent<MeshFilter>().mesh;
		Vector2 first = mesh.vertices[0];
		Vector2 second = mesh.vertices[2];
		Vector2 baseDirection = Vector2.Perpendicular(second - first);
		float modifier = second.y > first.y ? 1 : -1;

		float angle = Vector2.Angle(up, baseDirection) * modifier;
		// Vector2.Angle gives 0..180, so the signed value lies in -180..180; 135 folds to -45.
		if (angle > 90)
		{
			angle -= 180;
		}
		else if (angle < -90)
		{
			angle += 180;
		}

		return angle;
	}

	/// <summary>
	/// Trigger contacts may apply slime and shield, while collider contacts clear those flags. Only
	/// the first contact of a contact period runs the hit logic; later contacts on a hit peg count
	/// towards forced deactivation.
	/// </summary>
	public override void DoPegCollision(PachinkoBall pachinko, CollisionType cType = CollisionType.COLLIDER)
	{
		if (pachinko == null || pachinko.IsDummy)
		{
			return;
		}

		if (SupportsPegType(PegType.BOMB) &&
		    relicManager.AttemptUseRelic(Relics.RelicEffect.SPAWN_BOMB_ON_PEG_HITS))
		{
			// The bomb conversion is delayed through a coroutine and not done during the
			// collision.
			StartCoroutine(WaitAndConvertToBomb());
		}

		if (cType == CollisionType.TRIGGER)
		{
			CheckAndApplySlime(pachinko);
			CheckAndApplyShield(pachinko);
		}
		else
		{
			_slimedThisHit = false;
			_shieldedThisHit = false;
		}

		SetBlockPopping(pachinko);

		if (pachinko.GetComponent<PierceBehavior>() && cType == CollisionType.TRIGGER)
		{
			// A piercing ball on a trigger sets the bounce count to the threshold, so unpoppable
			// pegs pop on this pass.
			_numBounces = BouncesToPop;
		}

		// Records whether the peg was already hit, so repeated contacts skip the buff check at the
		// end.
		bool overlap = _hit;
		if (pachinko != null && !_beingHit && !pachinko.IsDummy)
		{
			_beingHit = true;
			Battle.Pachinko.BallBehaviours.DestroyPegsOnHit destroyPegsOnHit =
				pachinko.GetComponent<Battle.Pachinko.BallBehaviours.DestroyPegsOnHit>();

			bool pierced = false;
			if (!_hit)
			{
				// The GetComponent result becomes a bool through Unity's implicit object-to-bool
				// conversion.
				bool skipDelayedDeath = pachinko.GetComponent<Battle.Pachinko.BallBehaviours.ResetPegOnCollision>();
				PegType oldPegType = pegType;

				if (skipDelayedDeath)
				{
					_skipDelayedDeath = true;
				}

				if (slimeType == SlimeType.LightningSlime)
				{
					ActivateLightningSlime();
				}

				// Worked out before PegActivated can change pegType, so it uses the type the ball
				// actually hit.
				int multihitsAllowed = GetNumberOfMultihits(pachinko, cType, pegType);
				Battle.Pachinko.BallBehaviours.BreakPegShieldOnHit breakPegShieldOnHit =
					pachinko.GetComponent<Battle.Pachinko.BallBehaviours.BreakPegShieldOnHit>();

				if (_shielded && breakPegShieldOnHit != null)
				{
					pierced = true;
					BreakShieldPegImmediately();
				}

				if (_shielded && destroyPegsOnHit)
				{
					pierced = true;
					BreakShieldPegImmediately();
				}

				// A hit that only broke a shield activates nothing unless SHIELD_PEGS_ADD_DAMAGE
				// is active.
				if (!pierced || relicManager.RelicEffectActive(Relics.RelicEffect.SHIELD_PEGS_ADD_DAMAGE))
				{
					if (!_blockPoppingFromThisHit)
					{
						PegActivated(true);
					}
				}

				// A reset-on-collision ball ends the contact and restores the peg at once, so it
				// never times out.
				if (skipDelayedDeath)
				{
					_beingHit = false;
					HardReset();
				}

				HandleMultihits(this, multihitsAllowed, oldPegType);
				if (cType == CollisionType.TRIGGER)
				{
					if (relicManager.AttemptUseRelic(Relics.RelicEffect.LEGACY_METEORITE))
					{
						// This relic pushes from the transform position, while the other branch
						// pushes from GetCenterOfPeg.
						Vector2 forceDir = pachinko.transform.position - transform.position;
						pachinko.gameObject.GetComponent<Rigidbody2D>()
							.AddForce(forceDir.normalized * _bombRelicFlingForce);
					}
					else if (pachinko.meteoriteEnabled &&
					         relicManager.AttemptUseRelic(Relics.RelicEffect.BOMB_FORCE_ALWAYS))
					{
						Vector2 forceDir = pachinko.transform.position - GetCenterOfPeg();
						pachinko.gameObject.GetComponent<Rigidbody2D>()
							.AddForce(forceDir.normalized * _bombRelicFlingForce);
					}
				}
			}
			else
			{
				_numBouncesCleared++;
				if (_numBouncesCleared >= _maxNumBouncesCleared)
				{
					SetActiveStatus(false);
				}
			}



			// Both destroy paths return before the buff check.
			if (!pierced && destroyPegsOnHit != null)
			{
				DestroyPeg();
				return;
			}

			if (convertedToGold)
			{
				DestroyPeg();
				return;
			}
		}

		if (!overlap)
		{
			CheckForPachinkoBuff(pachinko);
		}
	}

	private void CheckAndApplyShield(PachinkoBall pachinko)
	{
		Battle.Pachinko.BallBehaviours.CreateShieldPegsOnPegHits shieldBehavior =
			pachinko.GetComponent<Battle.Pachinko.BallBehaviours.CreateShieldPegsOnPegHits>();
		if (shieldBehavior == null)
		{
			_shieldedThisHit = false;
			return;
		}

		// The ball's behaviour decides per peg; shielding applied here stops this hit from popping
		// the peg.
		_shieldedThisHit = shieldBehavior.ShouldShieldCurrentPeg(this);
		if (_shieldedThisHit)
		{
			ApplyShielding(false);
		}
	}

	/// <summary>
	/// Applies at most one slime per hit, because each later source requires _slimedThisHit to be
	/// false. Order of priority: the ball's slimer, the healing relic, then the random relic.
	/// </summary>
	private void CheckAndApplySlime(PachinkoBall pachinko)
	{
		_slimedThisHit = false;
		Battle.Pachinko.PachinkoPegSlimer pachinkoSlimer = pachinko.GetComponent<Battle.Pachinko.PachinkoPegSlimer>();
		if (pachinkoSlimer != null && !_hit && SupportsPegType(PegType.SLIME_ONLY, pachinkoSlimer.slimeType) &&
		    pachinkoSlimer.ShouldSlimeCurrentPeg(this) && !_slimedThisHit)
		{
			_slimedThisHit = true;
			ApplySlimeToPeg(pachinkoSlimer.slimeType);
		}

		if (relicManager.AttemptUseRelic(Relics.RelicEffect.APPLIES_HEALING_SLIME) && !_hit &&
		    SupportsPegType(PegType.SLIME_ONLY, SlimeType.HealSlime) && !_slimedThisHit)
		{
			_slimedThisHit = true;
			ApplySlimeToPeg(SlimeType.HealSlime);
		}

		// The random slime relic only applies while the current slime is below the first prime slime (LightningSlime), and
		// only if no other slime landed this hit.
		if (slimeType < SlimeType.LightningSlime &&
		    relicManager.AttemptUseRelic(Relics.RelicEffect.RANDOM_SLIME_ON_PEGS_HIT) && !_hit && !_slimedThisHit)
		{
			SlimeType randomSlimeType = Relics.RelicManager.GetRandomPrimeSlimeType();
			if (SupportsPegType(PegType.SLIME_ONLY, randomSlimeType))
			{
				if (randomSlimeType == SlimeType.LightningSlime)
				{
					// The lightning line renderer is set before the slime is applied.
					SetLightningSlimeLineRenderer(relicManager.lightningSlimeLineRendererObject);
				}

				_slimedThisHit = true;
				ApplySlimeToPeg(randomSlimeType);
			}
		}

		// Any slime landing this hit adds 5 buff when the SLIME_BUFFS_PEGS relic is used.
		if (_slimedThisHit && relicManager.AttemptUseRelic(Relics.RelicEffect.SLIME_BUFFS_PEGS))
		{
			AddBuff(5);
		}
	}

	/// <summary>
	/// With the behaviour present, the flags are only ever set to true; both go back to false only
	/// when a ball without the behaviour hits, so an earlier true value survives hits whose
	/// conditions are not met.
	/// </summary>
	protected override void SetBlockPopping(PachinkoBall pachinko)
	{
		Battle.Pachinko.BallBehaviours.DontPopSpecialPegsOnHit dontDestroyPegsOnHit =
			pachinko.GetComponent<Battle.Pachinko.BallBehaviours.DontPopSpecialPegsOnHit>();
		if (dontDestroyPegsOnHit != null)
		{
			// HasFlag tests the peg type against the ball's mask of types it will not pop.
			if (dontDestroyPegsOnHit.dontPopTheseTypes.HasFlag(pegType) ||
			    (!IsSpecialPeg() && dontDestroyPegsOnHit.ignorePegsWithCoins && NumCoins() > 0))
			{
				_blockPoppingFromThisHit = true;
			}

			if (dontDestroyPegsOnHit.dontPopPegsWithCoins)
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

	public override float GetMagnetForce()
	{
		// Refresh and crit pegs return the larger force.
		if (pegType == PegType.RESET || pegType == PegType.CRIT)
		{
			return 6f;
		}

		return .9f;
	}

	/// <summary>
	/// Returns false with a warning when no prefab is set; otherwise it reuses an existing overlay
	/// by reactivating it instead of spawning another.
	/// </summary>
	protected override bool InitCoinPrefab()
	{
		if (pegCoinOverlayPrefab == null)
		{
			Debug.LogWarning("Peg Prefab has null coin overlay: " + gameObject.name);
			return false;
		}
		
		CreateChildSpriteHolder();
		if (PegCoinOverlayInstance == null)
		{
			PegCoinOverlayInstance = Instantiate(pegCoinOverlayPrefab, _resetAndCritSpriteHolder.transform);
		}
		else
		{
			PegCoinOverlayInstance.gameObject.SetActive(true);
		}
		return true;
	}

	/// <summary>
	/// Like InitCoinPrefab, but without a null check on the prefab.
	/// </summary>
	protected override void InitShieldPrefab()
	{
		CreateChildSpriteHolder();
		if (PegShieldOverlayInstance == null)
		{
			PegShieldOverlayInstance = Instantiate(pegShieldOverlayPrefab, _resetAndCritSpriteHolder.transform);
		}
		else
		{
			PegShieldOverlayInstance.gameObject.SetActive(true);
		}
	}

	/// <summary>
	/// Same effect as ManuallyEndHit: the timer stops but keeps its value.
	/// </summary>
	public void EndPierce()
	{
		_beingHit = false;
	}

	/// <summary>
	/// Clears only the bounce count, not the cleared-contact count or the timer.
	/// </summary>
	public override void ResetHitCount()
	{
		_numBounces = 0;
	}

	public void GenerateId()
	{
		id = System.Guid.NewGuid().ToString();
	}

	public string GetId()
	{
		return id;
	}

	public void SetDummyStatus(bool status)
	{
		_isDummy = status;
	}

	public PegType GetPegType() { return pegType; }

	/// <summary>
	/// Sets the field directly, with no material, sprite or collider updates, unlike
	/// ConvertPegToType.
	/// </summary>
	public void SetPegType(PegType pType) { pegType = pType; }
	
	/// <summary>
	/// Replaces the ball's velocity with the curve tangent nearest to its direction, at the same
	/// speed, when the ball is on a side allowed by the snap flags and within the snap angle.
	/// Example: normal (0,1) gives tangents (-1,0) and (1,0); velocity (3,-1) is closer to (1,0) at
	/// about 18.4°, so with maxSnapAngle of at least that it becomes about (3.16,0).
	/// </summary>
	void SlideOrb(Collision2D collision)
	{
		Vector2 orbPosition = collision.collider.transform.position;
		// The polygon around the curve decides whether the ball is inside or outside the curve.
		bool orbInsideCurve = _enclosingSplinePolygonCollider.OverlapPoint(orbPosition);
		if ((_snapData.slideSide.HasFlag(LongPegSnapData.LongPegSlideSide.INSIDE_OF_CURVE) && orbInsideCurve) ||
		    (_snapData.slideSide.HasFlag(LongPegSnapData.LongPegSlideSide.OUTSIDE_OF_CURVE) && !orbInsideCurve))
		{
			var ballRigidBody = collision.collider.attachedRigidbody;
			Vector2 incomingVelocity = ballRigidBody.velocity;
			Vector2 unitVector = incomingVelocity.normalized;
			Vector2 knobPeg1NormalizedSpline = Vector2.Perpendicular(_splineNormal);
			Vector2 knobPeg2NormalizedSpline = -knobPeg1NormalizedSpline;
			Vector2 directionToSnapTo = knobPeg2NormalizedSpline;
			if ((unitVector - knobPeg1NormalizedSpline.normalized).magnitude <
			    (unitVector - knobPeg2NormalizedSpline.normalized).magnitude)
				directionToSnapTo = knobPeg1NormalizedSpline;

			if (Vector2.Angle(unitVector, directionToSnapTo) <= _snapData.maxSnapAngle)
			{
				Vector2 magnitudeDir = directionToSnapTo.normalized * incomingVelocity.magnitude;
				collision.collider.attachedRigidbody.velocity = magnitudeDir;
			}
		}
	}
}
