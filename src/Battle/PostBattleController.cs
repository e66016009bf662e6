/*
 * After a battle, shows the reward canvas, then either plays the win timeline or sets up ball
 * navigation to the next map node. If the current map node has no children, the player celebrates
 * and the win timeline plays at once. Otherwise the player walks to x = 0 and the cleared pegs are
 * removed. The left, center and right SlotManagers then show the child nodes, and the navigation
 * ball is armed when the walk finishes. SlotTrigger reports which slot the ball hit. That index
 * becomes StaticGameData.chosenNextNodeIndex, or it causes misnavigation damage. A success plays
 * the win timeline, waiting first for any coin collections still running.
 */
using System.Collections;
using Battle.PegBehaviour;
using Cruciball;
using DG.Tweening;
using Map;
using PeglinUI.PostBattle;
using Relics;
using UnityEngine;
using UnityEngine.Assertions;
using Worldmap;

namespace Battle
{
	public class PostBattleController : MonoBehaviour
	{
		[SerializeField]
		private BattleUpgradeCanvas _upgradeOptionsCanvas;
		public BattleUpgradeCanvas upgradeOptionsCanvas
		{
			get { return _upgradeOptionsCanvas; }
		}

		[SerializeField]
		private CruciballManager _cruciballManager;

		[SerializeField]
		private DeckManager _deckManager;

		[SerializeField]
		private RelicManager _relicManager;

		[SerializeField]
		private SlotManager _leftSlotManager;
		[SerializeField]
		private SlotManager _centerSlotManager;
		[SerializeField]
		private SlotManager _rightSlotManager;
		[SerializeField]
		private GameObject _winTimeline;

		/// <summary>
		/// Looked up by the "Player" tag in each OnEnable.
		/// </summary>
		private GameObject _player;
		public GameObject winTimeline => _winTimeline;

		[SerializeField]
		private PlayerHealthController _playerHealthController;
		private BattleController _battleController;

		/// <summary>
		/// Seconds the player takes to walk to x = 0. The navigation ball is armed only after this
		/// walk completes.
		/// </summary>
		public float endBattleMoveTime = 1.2f;
		/// <summary>
		/// Delay and fade time passed to every slot's navigation setup, so the slots fade in
		/// together.
		/// </summary>
		[SerializeField]
		private float _slotVisualTweenDelay = 0.2f;
		[SerializeField]
		private float _slotVisualTweenDuration = 0.8f;

		public SeededBattleNodeData seededBattleData;

		/// <summary>
		/// Animator parameter hashes computed once. MoveFinished sets the same "moving" parameter
		/// by its string name.
		/// </summary>
		private static readonly int Celebration = Animator.StringToHash("celebrate");
		private static readonly int Moving = Animator.StringToHash("moving");

		private void OnEnable()
		{
			BattleUpgradeCanvas.OnBattleUpgradeOver += OnUpgradeFinished;
			SlotTrigger.onSlotTriggerActivated += HandleSlotTriggerActivated;
			Peg.OnPegActivated += CheckPegboardClearedAchievement;

			// Both lookups run on every enable. The scene needs objects tagged Player and
			// GameController, and the latter must carry a BattleController.
			_player = GameObject.FindGameObjectWithTag("Player");
			_battleController = GameObject.FindGameObjectWithTag("GameController").GetComponent<BattleController>();

			// The canvas gets the deck, health and seeded battle data before it is activated.
			_upgradeOptionsCanvas.ConfigureForPostBattleRewards(_deckManager, _playerHealthController, seededBattleData);
			_upgradeOptionsCanvas.gameObject.SetActive(true);
		}

		private void OnUpgradeFinished()
		{
			StartNavigation();
		}

		/// <summary>
		/// Passing false skips the walk, so MoveFinished never runs and no question emote appears.
		/// The ball is armed here directly instead.
		/// </summary>
		public void SkipMimicNavigation()
		{
			StartNavigation(false);
			_battleController.ArmNavigationBall();
		}

		/// <summary>
		/// Every peg activation re-checks the board-cleared achievement; the peg's type and
		/// identity are ignored.
		/// </summary>
		private void CheckPegboardClearedAchievement(Peg.PegType pegType, Peg peg)
		{
			_battleController.CheckPegboardClearedAchievement();
		}

		private void StartNavigation(bool movePeglin = true)
		{
			StaticGameData.dataToLoad = null;

			_battleController.CheckPegboardClearedAchievement();

			// A missing node or a leaf node ends the run's navigation. The player celebrates, the
			// timeline plays, and the slots stay as they were.
			if (StaticGameData.currentNode == null || StaticGameData.currentNode.ChildNodes.Length == 0)
			{
				_player.GetComponent<Animator>().SetBool(Celebration, true);
				_winTimeline.SetActive(true);
				return;
			}

			if (movePeglin)
			{
				_player.GetComponent<Animator>().SetBool(Moving, true);
				// MoveFinished runs when the tween ends, and it arms the navigation ball.
				_player.transform.DOMoveX(0, endBattleMoveTime).onComplete = MoveFinished;
			}

			// damageAmounts is emptied here, so TriggerVictory's heal counts only damage recorded
			// during navigation.
			_battleController.RemoveClearedPegs();
			_battleController.damageAmounts.Clear();
			_battleController.PreparePegsForNavigation();

			MapNode nextNode;

			//Surely there's a better way to do this, but I don't deserve one if that's the case
			if (StaticGameData.currentNode.ChildNodes.Length == 1)
			{
				nextNode = StaticGameData.currentNode.ChildNodes[0];
				_leftSlotManager.gameObject.SetActive(true);
				_leftSlotManager.ConfigureHalfNavigation(MapNode.GetColorForNodeType(nextNode.RoomType), _slotVisualTweenDelay, _slotVisualTweenDuration);
				_rightSlotManager.gameObject.SetActive(true);
				_rightSlotManager.ConfigureHalfNavigation(MapNode.GetColorForNodeType(nextNode.RoomType), _slotVisualTweenDelay, _slotVisualTweenDuration);
				_centerSlotManager.gameObject.SetActive(true);
				_centerSlotManager.ConfigureForNavigation(nextNode.activeIcon, MapNode.GetColorForNodeType(nextNode.RoomType), _slotVisualTweenDelay, _slotVisualTweenDuration);
			}
			else
			{
				// With two or more children, the left slot shows ChildNodes[0] and the right shows
				// RightChild. The center shows ChildNodes[1] only when there are more than two
				// children, and otherwise becomes a dud. For example, with three children the left
				// shows [0], the center [1] and the right RightChild.
				nextNode = StaticGameData.currentNode.ChildNodes[0];
				_leftSlotManager.gameObject.SetActive(true);
				_leftSlotManager.ConfigureForNavigation(nextNode.activeIcon, MapNode.GetColorForNodeType(nextNode.RoomType), _slotVisualTweenDelay, _slotVisualTweenDuration);
				nextNode = StaticGameData.currentNode.RightChild;
				_rightSlotManager.gameObject.SetActive(true);
				_rightSlotManager.ConfigureForNavigation(nextNode.activeIcon, MapNode.GetColorForNodeType(nextNode.RoomType), _slotVisualTweenDelay, _slotVisualTweenDuration);

				_centerSlotManager.gameObject.SetActive(true);
				if (StaticGameData.currentNode.ChildNodes.Length > 2)
				{
					nextNode = StaticGameData.currentNode.ChildNodes[1];
					_centerSlotManager.ConfigureForNavigation(nextNode.activeIcon, MapNode.GetColorForNodeType(nextNode.RoomType), _slotVisualTweenDelay, _slotVisualTweenDuration);
				}
				else
				{
					_centerSlotManager.ConfigureDudNavigation();
				}
			}
		}

		private void MoveFinished()
		{
			_player.GetComponent<Animator>().SetBool("moving", false);
			_player.GetComponent<Emoter>().ShowEmote(Emoter.Emote.QUESTION, -1);
			_battleController.ArmNavigationBall();
		}

		private void HandleSlotTriggerActivated(int index)
		{
			// Slot index rules. With one child, indices 1 to 3 succeed and 0 or 4 misnavigate.
			// With more children, 0 and 1 pick the left node, 3 and above pick the right, and 2
			// picks the center.
			int nodeCount = StaticGameData.currentNode.ChildNodes.Length;
			if (nodeCount == 1)
			{
				if (index > 0 && index < 4)
				{
					StaticGameData.chosenNextNodeIndex = 0;
					TriggerVictory();
				}
				else
				{
					MisNavigation();
				}
			}
			else if (nodeCount > 1)
			{
				if (index < 2)
				{
					StaticGameData.chosenNextNodeIndex = 0;
					TriggerVictory();
				}
				else if (index > 2)
				{
					// The right slot maps to the last child, so two children give index 1 and
					// three give index 2.
					StaticGameData.chosenNextNodeIndex = StaticGameData.currentNode.ChildNodes.Length - 1;
					TriggerVictory();
				}
				else if (StaticGameData.currentNode.ChildNodes.Length > 2)
				{
					StaticGameData.chosenNextNodeIndex = 1;
					TriggerVictory();
				}
				else
				{
					// Index 2 with only two children hits the dud center slot.
					MisNavigation();
				}
			}
		}

		private void MisNavigation()
		{
			// A used SUPER_BOOTS relic cancels the damage, and navigation resets whether or not
			// damage was taken.
			if (!_relicManager.AttemptUseRelic(RelicEffect.SUPER_BOOTS))
			{
				_playerHealthController.Damage(_cruciballManager.GetModifiedMisnavigationDamage());
			}
			_battleController.ResetNavigationAfterFailure();
		}

		private void TriggerVictory()
		{

			// Slot hits outside the NAVIGATION battle state are ignored.
			if (BattleController.CurrentBattleState == BattleController.BattleState.NAVIGATION)
			{
				_battleController.NavigationSuccessful();

				// The relic heals one point per damage entry recorded since StartNavigation
				// cleared the list; for example, three entries heal 3.
				if (_battleController.damageAmounts.Count > 0 && _relicManager.AttemptUseRelic(RelicEffect.SUPER_BOOTS))
				{
					_playerHealthController.Heal(_battleController.damageAmounts.Count);
				}

				_player.GetComponent<Emoter>().HideEmote();
				_player.GetComponent<Animator>().SetBool(Celebration, false);

				// Coins still flying to the counter delay the timeline through the coroutine.
				if (PegCoinOverlay.ongoingCoinCollections > 0) {
					StartCoroutine(WaitForCoinsToFinishCollecting());
					return;
                }

				_winTimeline.SetActive(true);
			}
		}

		IEnumerator WaitForCoinsToFinishCollecting() {
			float totalWait = 0f;
			WaitForSeconds waitForSeconds = new(.4f);
			// The coroutine polls every 0.4 s and stops once the added wait reaches 2.5 s. The sum
			// goes 0.4, 0.8, … 2.4, 2.8, so there are at most seven waits, about 2.8 s.
			while (PegCoinOverlay.ongoingCoinCollections > 0 && totalWait < 2.5f) {
				yield return waitForSeconds;
				totalWait += .4f;
			}

			_winTimeline.SetActive(true);
			// The counter is forced to zero so that a timed-out wait does not carry over to later
			// checks.
			PegCoinOverlay.ongoingCoinCollections = 0;
		}

		private void OnDisable()
		{
			// Matches the subscriptions made in OnEnable.
			BattleUpgradeCanvas.OnBattleUpgradeOver -= OnUpgradeFinished;
			SlotTrigger.onSlotTriggerActivated -= HandleSlotTriggerActivated;
			Peg.OnPegActivated -= CheckPegboardClearedAchievement;
		}
	}
}
