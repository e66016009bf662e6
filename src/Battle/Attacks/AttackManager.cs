/*
 * Runs one shot at a time for the current orb. Attack stores the shot's data, subscribes Fire to
 * the animation's fire-point event and raises OnAttackPerformed with the orb's animation trigger.
 * When the fire point comes, Fire unsubscribes itself, records run stats, calls the orb's Fire,
 * stores the shot's damage in the static PreviousAttackDamage and then raises OnFireComplete.
 * IsAttacking stays true until the attack animation has ended and every registered enemy damage
 * animation has finished, in either order. The 10-second timeout in Update is the other way it
 * ends.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Battle.Enemies;
using PeglinUtils;
using UnityEngine;

namespace Battle.Attacks
{
	public class AttackManager : MonoBehaviour
	{
		public delegate void AttackPerformed(string trigger);

		private struct AttackData
		{
			public Enemy Target;

			public float[] DmgValues;

			public float DmgMult;

			public int DmgBonus;

			public int CriticalHitCount;

			public AttackData(Enemy target, float[] dmgValues, float dmgMult, int dmgBonus, int criticalHitCount)
			{
				Target = target;
				DmgValues = dmgValues;
				DmgMult = dmgMult;
				DmgBonus = dmgBonus;
				CriticalHitCount = criticalHitCount;
			}
		}

		private const float PANIC_KILL_SWITCH = 10f;

		public static Action OnFireComplete = delegate
		{
		};

		public static AttackPerformed OnAttackPerformed;

		/// <summary>
		/// Set after each Fire and read by the echo relic in Attack.GetDamage on the next shot.
		/// </summary>
		public static float PreviousAttackDamage = 0f;

		public static int NumPegsHitThisBattle = 0;

		private Attack _attack;

		public bool isHeal;

		private bool _isAttacking;

		private EnemyManager _enemyManager;

		private PegManager _pegManager;

		private AttackData _currentAttackData;

		private float _elapsedTime;

		/// <summary>
		/// The peg count of the current shot, added to NumPegsHitThisBattle only once Fire runs.
		/// </summary>
		private int _cachedPegsHitThisShot;

		[SerializeField]
		private AudioSource _sfxAudioSource;

		private List<Enemy> _enemiesWaitingForAnimationList = new List<Enemy>();

		private bool _attackAnimationFinished = true;

		public EnemyManager enemyManager => _enemyManager;

		public PegManager pegManager => _pegManager;

		public AudioSource SfxAudioSource => _sfxAudioSource;

		public void Initialize(Attack attack, EnemyManager em, PegManager pm)
		{
			if (attack == null)
			{
				Debug.LogError("AttackManager::Initialize(): Attack was null");
			}
			_enemyManager = em;
			_pegManager = pm;
			_attack = attack;
			// A null attack is logged but still stored, and isHeal is then false.
			isHeal = attack is HealAction;
		}

		private void OnDisable()
		{
			// Unsubscribing here keeps a disabled manager from firing on a later fire point.
			PeglinBattleAnimationController.OnFirePoint -= Fire;
		}

		public void Attack(Enemy target, float[] dmgAmounts, float dmgMultiplier, int dmgBonus, int criticalHitCount = 0)
		{
			_cachedPegsHitThisShot = dmgAmounts.Length;
			_isAttacking = true;
			_elapsedTime = 0f;
			_attackAnimationFinished = false;
			_currentAttackData = new AttackData(target, dmgAmounts, dmgMultiplier, dmgBonus, criticalHitCount);
			// Fire removes this handler itself, so each Attack call fires at most once.
			PeglinBattleAnimationController.OnFirePoint += Fire;
			OnAttackPerformed?.Invoke(_attack.PeglinAttackAnimationTrigger);
		}

		public void SwapAttack(Attack attack)
		{
			_attack = attack;
		}

		public float GetCurrentDamage(float[] dmgValues, float dmgMult, int dmgBonus, int criticalHitCount = 0, bool displayNegative = false)
		{
			if (_attack == null)
			{
				return 0f;
			}
			return _attack.GetDamage(this, dmgValues, dmgMult, dmgBonus, criticalHitCount, displayNegative);
		}

		private void Fire()
		{
			PeglinBattleAnimationController.OnFirePoint -= Fire;
			if (StaticGameData.CurrentRunStats != null)
			{
				if (_currentAttackData.CriticalHitCount > 0)
				{
					StaticGameData.CurrentRunStats.critShotsTaken++;
				}
				else
				{
					StaticGameData.CurrentRunStats.shotsTaken++;
				}
				StaticGameData.CurrentRunStats.AddShotForAttack(_attack);
			}
			_attack.Fire(this, _currentAttackData.Target, _currentAttackData.DmgValues, _currentAttackData.DmgMult, _currentAttackData.DmgBonus, _currentAttackData.CriticalHitCount);
			// This runs after the orb's Fire, so any echo damage computed inside that call still
			// sees the previous shot's value.
			PreviousAttackDamage = GetCurrentDamage(_currentAttackData.DmgValues, _currentAttackData.DmgMult, _currentAttackData.DmgBonus, _currentAttackData.CriticalHitCount);
			if (StaticGameData.CurrentRunStats != null)
			{
				StaticGameData.CurrentRunStats.AddDamageForOrb(PreviousAttackDamage, _attack);
			}
			OnFireComplete?.Invoke();
			NumPegsHitThisBattle += _cachedPegsHitThisShot;
		}

		private void Update()
		{
			if (_isAttacking)
			{
				_elapsedTime += Time.deltaTime;
				// After 10 seconds the attack is cleared even if animations never report back.
				if (_elapsedTime > 10f)
				{
					Debug.LogWarning($"KILLING STUCK ATTACK. Stuck for {_elapsedTime} seconds!");
					_isAttacking = false;
				}
			}
		}

		public TargetingType GetCurrentAttackTargetingType()
		{
			if (_attack == null)
			{
				return TargetingType.SINGLE;
			}
			return _attack.targetingType;
		}

		public bool IsAttacking()
		{
			return _isAttacking;
		}

		public void AttackAnimationEnded()
		{
			_attackAnimationFinished = true;
			// If enemies are still animating, a coroutine polls each frame until the list empties.
			if (_enemiesWaitingForAnimationList.Count == 0)
			{
				_isAttacking = false;
			}
			else
			{
				StartCoroutine(ForceWaitUntilEnemiesFinishAnimating());
			}
		}

		private IEnumerator ForceWaitUntilEnemiesFinishAnimating()
		{
			while (_enemiesWaitingForAnimationList.Count > 0)
			{
				yield return WaitObjectAllocator.waitForEndOfFrame;
			}
			_isAttacking = false;
		}

		public void WaitForEnemyDamageAnimationToEnd(Enemy enemy)
		{
			// The enemy stays in the list until its damage-animation callback removes it.
			enemy.RegisterOnDamagedAnimationEnd(OnEnemyDamageAnimationEnded);
			_enemiesWaitingForAnimationList.Add(enemy);
		}

		private void OnEnemyDamageAnimationEnded(Enemy enemy)
		{
			enemy.UnregisterOnDamagedAnimationEnd(OnEnemyDamageAnimationEnded);
			_enemiesWaitingForAnimationList.Remove(enemy);
			// Attacking ends here only if the attack animation has already ended; otherwise
			// AttackAnimationEnded finishes it.
			if (_enemiesWaitingForAnimationList.Count == 0 && _attackAnimationFinished)
			{
				_isAttacking = false;
			}
		}

		public void WaitAndEndAnim()
		{
			// Ends the attack animation after a fixed one-second delay.
			StartCoroutine(EndAnimAfterSecond());
		}

		private IEnumerator EndAnimAfterSecond()
		{
			yield return new WaitForSeconds(1f);
			AttackAnimationEnded();
		}
	}
}
