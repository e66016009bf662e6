/*
 * A peg that counts ball hits, arming on the first and detonating on the second. Detonation
 * disables its collider, may pay gold or coin healing, and with the splash relic activates pegs
 * within radius 1.8. Relics can start it armed (one hit counted) or swap its animator (rigged).
 * Start waits a frame before caching components and setting _inited, and until then hits are
 * ignored. A detonated bomb hides itself when its animation reaches SetInvis, and Reset(bool)
 * revives it only once BombsThrown has cleared the per-turn flag.
 */
using System.Collections;
using System.Collections.Generic;
using Relics;
using UnityEngine;

public class Bomb : Peg
{
  /// <summary>
  /// Impulse magnitude applied to a ball hitting an armed bomb, exposed read-only through
  /// bombFlingForce.
  /// </summary>
  private float _bombFlingForce = 1100;
  [Header("Bomb Attributes")]
  [SerializeField] private PhysicsMaterial2D _explodeMaterial;
  [SerializeField] private AudioClip _bombDetonationSfx;
  [SerializeField] private PegSfx _pegSfx;
  /// <summary>
  /// Animator integer parameter kept in step with HitCount through SetInteger calls.
  /// </summary>
  [SerializeField] private string _animHitsKey = "NumHits";
  /// <summary>
  /// Material captured in Start and restored by Reset after the armed material replaced it.
  /// </summary>
  private PhysicsMaterial2D _untouchedMaterial;
  private Animator _animator;
  private AudioSource _audioSource;
  private bool _detonated;
  /// <summary>
  /// Set on detonation and cleared only by BombsThrown; while set, Reset(bool) will not revive the
  /// bomb.
  /// </summary>
  private bool _detonatedThisTurn;
  private bool _inited;
  public bool isRigged;
  public RuntimeAnimatorController riggedAnim;
  public float bombFlingForce{get{return _bombFlingForce;}}
  public bool detonated{get{return _detonated;}}
  public bool detonatedThisTurn{get{return _detonatedThisTurn;}}
	/// <summary>
	/// 0 untouched, 1 armed, 2 or more detonated.
	/// </summary>
	public int HitCount;

	IEnumerator Start()
	{
    base.Start();
    pegType = PegType.BOMB;
    // _inited stays false until the end of Start, so hits arriving earlier are dropped.
    yield return null;
    _collider = GetComponent<Collider2D>();
    // Both fields get the same Collider2D component.
    _trigger = GetComponent<Collider2D>();
    _audioSource = GetComponent<AudioSource>();
    _untouchedMaterial = _collider.sharedMaterial;
    if(relicManager.RelicEffectActive(RelicEffect.ALL_BOMBS_RIGGED))
    {
      ConvertToRigged();
    }
    // Starts armed, so the next hit detonates.
    if(relicManager.RelicEffectActive(RelicEffect.BOMBS_ONE_HIT))
    {
      HitCount = 1;
      _animator.SetInteger(_animHitsKey, HitCount);
    }
    _inited = true;
	}

  protected override void OnEnable()
  {
    base.OnEnable();
    // Fetched here because OnEnable runs before Start, which uses the animator.
    _animator = GetComponent<Animator>();
    // Keeps the hit-count animation state across disable and re-enable.
    _animator.keepAnimatorStateOnDisable = true;
    RelicManager.OnRelicAdded += HandleRelicAddition;
  }

  private void OnDisable()
  {
    RelicManager.OnRelicAdded -= HandleRelicAddition;
  }

  void Update()
  {
    transform.rotation = Quaternion.identity;
  }

  //Added to avoid bomb parenting issue
  private void LateUpdate()
  {
		if(gameObject.activeSelf)
		{
			// Deactivates the detonated bomb; Reset(bool) reactivates it later.
			if(_animator.GetCurrentAnimatorStateInfo(0).IsName("SetInvis") && _detonated)
			{
				transform.gameObject.SetActive(false);
			}
		}
  }

  void HandleRelicAddition(Relic relic)
  {
    // Only an untouched bomb is armed; armed or detonated bombs keep their count.
    if (relic.effect == RelicEffect.BOMBS_ONE_HIT && HitCount == 0)
    {
		  HitCount = 1;
		  _animator.SetInteger(_animHitsKey, HitCount);
    }
  }

  public bool ShouldExplode()
  {
		return (HitCount > 1);
  }

  void OnCollisionEnter2D(Collision2D collision)
  {
		if(_inited)
		{
			DoPegCollision(collision.collider.GetComponent<PachinkoBall>());
		}
  }
  public override void PegActivated(bool playAudio = true, bool forcePop = false)
  {
	  if(!_inited)
	  {
		  return;
	  }
    HitCount = HitCount + 1;
    _animator.SetInteger(_animHitsKey, HitCount);
    OnPegHit.Invoke(PegType.BOMB, this);
    // Detonation happens once; later hits only raise the count because _detonated is set.
    if(HitCount > 1 && !_detonated)
    {
      relicManager.AttemptUseRelic(RelicEffect.BOMBS_ONE_HIT);
      _detonated = true;
      _detonatedThisTurn = true;
      // Base 5 gold, or 20 with INCREASED_NAV_GOLD (5 * 4).
      int toGive = 5;
      if(relicManager.AttemptUseRelic(RelicEffect.INCREASED_NAV_GOLD)) {toGive *= 4;}
      // Pays only outside battle or during navigation; with CONVERT_COIN_TO_DAMAGE active the same
      // amount goes to the coin-healing effect instead.
      if
      (
        (!BattleController.BattleActive || BattleController.CurrentBattleState == BattleController.BattleState.NAVIGATION)
        && relicManager.AttemptUseRelic(RelicEffect.BOMB_NAV_GOLD)
        && !relicManager.RelicEffectActive(RelicEffect.CONVERT_COIN_TO_DAMAGE)
      )
      {
        Currency.CurrencyManager.Instance.AddGold(toGive,false);
      }
      else if
      (
        (!BattleController.BattleActive || BattleController.CurrentBattleState == BattleController.BattleState.NAVIGATION)
        && relicManager.AttemptUseRelic(RelicEffect.BOMB_NAV_GOLD)
        && relicManager.RelicEffectActive(RelicEffect.CONVERT_COIN_TO_DAMAGE)
      )
      {
        relicManager.DoCoinsProvideHealingRelicsEffect(toGive);
      }
      if(relicManager.AttemptUseRelic(RelicEffect.BOMB_SPLASH))
      {
        _audioSource.PlayOneShot(_bombDetonationSfx);
        // Radius 1.8 matches the gizmo drawn in OnDrawGizmos.
        Collider2D[] colliders = Physics2D.OverlapCircleAll(transform.position, 1.8f);
        foreach(Collider2D collider in colliders)
        {
          if(collider.TryGetComponent(out Peg peg))
          {
            Battle.PegBehaviour.PegGridObscurer obscurer = peg.GetComponentInParent<Battle.PegBehaviour.PegGridObscurer>();
            bool isObscured = false;
            // Pegs under an unrevealed PegGridObscurer are skipped.
            if(obscurer != null && !obscurer.isRevealed)
            {
              isObscured = true;
            }
            // An armed neighbouring bomb hit here reaches its second hit and detonates, possibly
            // splashing in turn.
            if(peg != this && !peg.IsDisabled() && !isObscured)
            {
              peg.PegActivated(false);
            }
          }
        }
      }
      else
      {
        _audioSource.PlayOneShot(_pegSfx.BombExplosionSfx);
      }
      // Stops further ball hits until Reset re-enables it.
      _collider.enabled = false;
      OnPegActivated.Invoke(PegType.BOMB, this);
    }
    else if(HitCount == 1)
    {
      if(_audioSource != null && _pegSfx != null)
      {
        _audioSource.PlayOneShot(_pegSfx.BombBeforeExplosionSfx);
      }
      // Armed bombs use the explode material until Reset restores the original.
      _collider.sharedMaterial = _explodeMaterial;
    }
  }
  public void CompletelyResetBomb()
  {
			// Calls the private Reset directly, skipping the CanResetBomb check.
			Reset();
  }
  void Reset()
  {
    _collider.enabled = true;
    _collider.sharedMaterial = _untouchedMaterial;
    // Under the one-hit relic a revived bomb starts armed.
    HitCount = relicManager.RelicEffectActive(RelicEffect.BOMBS_ONE_HIT) ? 1 : 0;
    _animator.SetInteger(_animHitsKey, HitCount);
    _detonated = false;
  }
  public void BombsThrown()
  {
    // Lets CanResetBomb succeed for bombs that detonated before this call.
    _detonatedThisTurn = false;
  }
  public override bool IsDelayedDeath()
  {
    return false;
  }
  public override GameObject ConvertPegToType(PegType type)
  {
    Debug.LogWarning("Attempted to convert a bomb to " + type.ToString());

    return gameObject;
  }
  public override void Reset(bool criticalHitActive = false)
  {
    // Untouched or armed bombs keep their state; criticalHitActive is not used.
    if(CanResetBomb())
    {
      gameObject.SetActive(true);
      Reset();
    }
  }
  public bool CanResetBomb()
  {
    return (_detonated && !_detonatedThisTurn);
  }
  public override bool SupportsPegType(PegType pType, SlimeType sType)
  {
    return false;
  }
  public override void RemoveIfCleared()
  {
    Debug.LogWarning("Attempted to clear a bomb peg");
  }
  public override bool IsDisabled()
  {
    // Deactivated bombs count as disabled, so splashes skip them.
    return !gameObject.activeInHierarchy;
  }
  void ConvertToTrigger()
  {
    _collider.isTrigger = true;
  }
  void ConvertToCollider()
  {
    _collider.isTrigger = false;
  }
  public override void DoPegCollision(PachinkoBall pachinko, CollisionType cType = CollisionType.COLLIDER)
  {
    // Only real firing balls change state; dummy balls just preview the fling.
    if(pachinko != null && !pachinko.IsDummy && pachinko.IsFiring())
    {
		  if(HitCount == 0)
		  {
		    // A DetonateBomb or Multihit ball sets an untouched bomb to 1 here, so PegActivated
		    // raises it to 2 and it detonates on this single hit.
		    if(pachinko.gameObject.GetComponent<Battle.Pachinko.BallBehaviours.DetonateBomb>() || pachinko.gameObject.GetComponent<Battle.Pachinko.Multihit>())
		    {
          HitCount = 1;
		    }
		  }
      PegActivated();
      if(ShouldExplode())
      {
        // Pushes the ball away from the bomb: normalised bomb-to-ball direction times 1100.
        Vector2 flingDirection = pachinko.transform.position - transform.position;
        pachinko.gameObject.GetComponent<Rigidbody2D>().AddForce(flingDirection.normalized * _bombFlingForce);
      }
    }
    else if(pachinko != null && pachinko.IsDummy)
    {
      // Predicts the count this hit would produce without touching HitCount.
      int testingHitCount = HitCount + 1;
		  if(HitCount == 0)
		  {
		    if(pachinko.gameObject.GetComponent<Battle.Pachinko.BallBehaviours.DetonateBomb>() || pachinko.gameObject.GetComponent<Battle.Pachinko.Multihit>())
		    {
          testingHitCount = 2;
		    }
		  }
      if(testingHitCount > 1)
      {
      Vector2 flingDirection = pachinko.transform.position - transform.position;
      pachinko.gameObject.GetComponent<Rigidbody2D>().AddForce(flingDirection.normalized * _bombFlingForce);
      }
    }
  }
  public override float GetMagnetForce()
  {
    return 1.1f;
  }
  public void ConvertToRigged()
  {
    isRigged = true;
    _animator.runtimeAnimatorController = riggedAnim;
    // Re-sent so the new controller shows the current hit state.
    _animator.SetInteger(_animHitsKey, HitCount);
  }
  private void OnDrawGizmos()
  {
    Gizmos.DrawWireSphere(transform.position, 1.8f);
  }
  public override void ResetHitCount()
  {

  }
}
