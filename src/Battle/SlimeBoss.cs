/*
 * Gives a slime boss enemy its mechanic of swallowing the player and moving where the ball spawns.
 * When the Player collider enters its trigger, the boss moves, rotates and animates the player as
 * eaten. The ball spawn then switches to eatenAimPosition. While the player is not eaten, each
 * attack start steps the spawn through regularAimPositions in order. If the boss's health reaches
 * zero while the player is eaten, the player is released back to the stored height and the boss
 * fades out.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.Assertions;

namespace Battle
{
	public class SlimeBoss : MonoBehaviour
	{
		[Header("Alternating Aim Positions")]
		public Vector2[] regularAimPositions;

		public Vector2 eatenAimPosition;

		[Header("Peglin Eating Mechanics")]
		public float goblinEatTime = 0.6f;
		public Vector3 goblinOffset = new Vector3(0.8f, 1.2f);
		public Vector3 goblinRotation = new Vector3(0f, 25f, 0f);

		private Enemies.Enemy _enemy;
		
		/// <summary>
		/// Starts at -1 so the first increment selects index 0.
		/// </summary>
		private int _lastRegularPositionIndex = -1;
		
		private bool _dead = false;
		private bool _eatingPlayer = false;

		/// <summary>
		/// The player's world y at the moment of being eaten, used to put the player back down on
		/// release.
		/// </summary>
		private float _originalY = float.MinValue;

		private static readonly int Eaten = Animator.StringToHash("eaten");

		private BattleController _battleController;

		private void OnEnable()
		{
			_enemy = GetComponent<Enemies.Enemy>();
			Enemies.Enemy.OnEnemyDamaged += HandleEnemyDamaged;
			BattleController.OnAttackStarted += HandleEnemyTurnEnd;
		}

		private void OnDisable()
		{
			Enemies.Enemy.OnEnemyDamaged -= HandleEnemyDamaged;
			BattleController.OnAttackStarted -= HandleEnemyTurnEnd;
		}

		private void Start()
		{
			_battleController = FindObjectOfType<BattleController>();
		}

		private void OnTriggerEnter2D(Collider2D collision)
		{
			// The flags stop the player from being eaten again while already eaten or after the
			// boss has died.
			if (collision.CompareTag("Player") && !_eatingPlayer && !_dead)
			{
				_eatingPlayer = true;
				_originalY = collision.transform.position.y;
				// For example, a player at (-3, -1, 0) moves to (-2.2, 0.2, 0).
				Vector3 movePos = collision.transform.position + goblinOffset;

				collision.transform.DOMove(movePos, goblinEatTime);
				collision.transform.DORotate(goblinRotation, goblinEatTime);

				collision.GetComponent<Animator>().SetBool(Eaten, true);

				PeglinBattleAnimationController peglinAnimationController = collision.GetComponent<PeglinBattleAnimationController>();
				peglinAnimationController.EatenBySlimeBoss = true;

				UpdatePachinkoPos();
			}
		}

		private void HandleEnemyDamaged(Enemies.Enemy enemy, float damage)
		{
			// Reacts only to this boss's own damage, and only when health is at or below zero
			// while the player is eaten. A kill without the player eaten leaves _dead false.
			if (enemy == _enemy && enemy.CurrentHealth <= 0 && !_dead && _eatingPlayer)
			{
				_dead = true;
				_eatingPlayer = false;

				GameObject player = GameObject.FindGameObjectWithTag("Player");

				// The player starts rotating and moving back after 0.3 s, and the boss sprite
				// begins its 1.3 s fade after 0.5 s.
				float vomitDelay = 0.3f;

				player.transform.DORotate(new Vector3(0, 0, 0), 0.3f).SetDelay(vomitDelay);
				player.transform.DOLocalMoveY(_originalY, 0.4f).SetDelay(vomitDelay);
				base.GetComponent<SpriteRenderer>().DOFade(0, 1.3f).SetDelay(0.5f);

				player.GetComponent<Animator>().SetBool(Eaten, false);
			}
		}

		private void HandleEnemyTurnEnd()
		{
			UpdatePachinkoPos();
		}

		private void UpdatePachinkoPos()
		{
			if (_eatingPlayer)
			{
				_battleController.pachinkoBallSpawnLocation = eatenAimPosition;
			}
			else
			{
				_lastRegularPositionIndex++;
				// Wraps around the array, so three positions cycle 0, 1, 2, 0. An empty array
				// makes the modulo throw.
				_lastRegularPositionIndex %= regularAimPositions.Length;
				_battleController.pachinkoBallSpawnLocation = regularAimPositions[_lastRegularPositionIndex];
			}
		}
	}
}
