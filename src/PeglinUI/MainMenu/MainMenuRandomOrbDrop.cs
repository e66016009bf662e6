/*
 * Drives the decorative pachinko board on the main menu. A random 3–6 s timer, plus a staggered
 * burst at start, raises OnPachinkoBallDropRequest at a spawn point above a random peg. When a
 * character's drop animation fires, a random orb from availableOrbs is instantiated there.
 * numPachinkoBalls (orbs in play) and _numDropRequests (requests not yet fulfilled) are compared
 * with CharacterSelectController.NumClassesUnlocked to decide whether to request more orbs or
 * retry after a failure. Peg fields are reset when a RESET peg is hit, when a field is fully
 * cleared, or through the static RequestBoardReset.
 */
using System.Collections;
using System.Collections.Generic;
using Battle;
using Battle.PegBehaviour;
using Peglin.ClassSystem;
using UnityEngine;

namespace PeglinUI.MainMenu
{

	public class MainMenuRandomOrbDrop : MonoBehaviour
	{
		public OrbPool availableOrbs;

		[SerializeField] RandomPegField[] _pegFields = null;

		public delegate void PachinkoBallDropEvent(Vector2 pos);
		public static PachinkoBallDropEvent OnNextDropPosChosen = (pos) => {};
		/// <summary>
		/// CharacterSelectController answers this either by making a character call MoveAndDropOrb
		/// or by raising OnOrbDropRequestFailed.
		/// </summary>
		public static PachinkoBallDropEvent OnPachinkoBallDropRequest = (pos) => {};

		/// <summary>
		/// Maps each spawned ball to the integer value of the Class that dropped it, filled in
		/// DropPachinkoBall.
		/// </summary>
		Dictionary<PachinkoBall, int> pBallClassIndexMap = new Dictionary<PachinkoBall, int>();

		int numPachinkoBalls = 0;

		/// <summary>
		/// Incremented for every request and decremented when a ball is dropped or a failure is
		/// counted. It therefore tracks requests still waiting on a character.
		/// </summary>
		int _numDropRequests = 0;
		int _numFailures = 0;

		float yDropOffset = 10.0f;

		float minDelay = 3f;
		float maxDelay = 6f;

		float[] delayProgressValues = null;
		float delay;

		public static System.Action RequestBoardReset = () => {};

		SpriteRenderer _spriteRenderer = null;

		Vector2 _nextOrbPos;

		void Awake()
		{
			_spriteRenderer = GetComponent<SpriteRenderer>();
			if (_spriteRenderer != null) {
				_spriteRenderer.enabled = false;
			}
			// The first timed drop happens between 3 and 6 seconds after the object wakes.
			delay = Random.Range(minDelay, maxDelay);
		}

		void Update()
		{
			// True on only one frame, as delay crosses zero. For example, delay 0.01 with a frame
			// of 0.016 s triggers the request. Afterwards delay stays negative until
			// DropPachinkoBall rolls a new one. Unscaled time keeps the timer running regardless
			// of timeScale.
			if (delay > 0 && delay - Time.unscaledDeltaTime <= 0) {
				RequestPachinkoDrop();
			}

			delay -= Time.unscaledDeltaTime;
		}

		IEnumerator Start()
		{
			yield return null; // Allow random peg fields to pick their reset pegs.
			// Each field starts with two reset pegs.
			foreach (var field in _pegFields) {
				field.ConvertRandomPegToReset();
				field.ConvertRandomPegToReset();
			}

			_nextOrbPos = GetSpawnPos();

			WaitForSeconds wait = new WaitForSeconds(0.6f);
			// One request per unlocked class. With 3 classes, requests go out at about 0.6, 1.2
			// and 1.8 seconds.
			for (int i = 0; i < CharacterSelectController.NumClassesUnlocked; ++i) {
				yield return wait;
				RequestPachinkoDrop();
			}
		}

		void OnEnable()
		{
			RequestBoardReset += ResetBoard;
			Peg.OnPegActivated += HandlePegHit;
			SelectableCharacter.OnDropOrbAnimationTrigger += DropPachinkoBall;
			CharacterSelectController.OnOrbDropRequestFailed += OrbDropRequestFailed;
			PachinkoBall.OnAdditionalPachinkoBallCreated += HandlePachinkoBallCreated;
			PachinkoBall.OnPachinkoBallDestroyed += HandlePachinkoDestroyed;
		}

		void OnDisable()
		{
			RequestBoardReset -= ResetBoard;
			Peg.OnPegActivated -= HandlePegHit;
			SelectableCharacter.OnDropOrbAnimationTrigger -= DropPachinkoBall;
			CharacterSelectController.OnOrbDropRequestFailed -= OrbDropRequestFailed;
			PachinkoBall.OnAdditionalPachinkoBallCreated -= HandlePachinkoBallCreated;
			PachinkoBall.OnPachinkoBallDestroyed -= HandlePachinkoDestroyed;
		}

		/// <summary>
		/// Rolls one delay between minDelay and maxDelay for each unlocked class, then rerolls the
		/// shared delay.
		/// </summary>
		void CreateDelayValues()
		{
			delayProgressValues = new float[CharacterSelectController.NumClassesUnlocked];
			for (int i = 0; i < delayProgressValues.Length; ++i) {
				delayProgressValues[i] = Random.Range(minDelay, maxDelay);
			}
			delay = Random.Range(minDelay, maxDelay);
		}

		void HandlePegHit(Peg.PegType pegType, Peg peg)
		{
			if (pegType == Peg.PegType.RESET) {
				ResetBoard();
			}
		}

		void ResetBoard()
		{
			foreach (var field in _pegFields) {
				field.ResetAllPegs(false);
				field.ConvertRandomPegToReset();
			}
		}

		void HandlePachinkoBallCreated()
		{
			numPachinkoBalls++;
		}

		void HandlePachinkoDestroyed(PachinkoBall pBall)
		{
			Destroy(pBall.gameObject);

			numPachinkoBalls--;
		}

		/// <summary>
		/// Uses the position picked earlier, then picks the next one. It also refreshes any field
		/// whose pegs are all clear.
		/// </summary>
		void RequestPachinkoDrop()
		{
			_numDropRequests++;
			OnPachinkoBallDropRequest?.Invoke(_nextOrbPos);
			_nextOrbPos = GetSpawnPos();

			foreach (var field in _pegFields) {
				if (field.AreAllPegsClear()) {
					field.ResetAllPegs(false);
					field.ConvertRandomPegToReset();
				}
			}
		}

		/// <summary>
		/// After 10 counted failures in a row, further failures are only logged. If balls plus
		/// pending requests are below the class count, it retries in 2 s. For example, 3 classes
		/// with 1 ball and 1 pending gives 2 &lt; 3, so it retries. Otherwise the failure is
		/// counted and the request withdrawn.
		/// </summary>
		void OrbDropRequestFailed()
		{
			if (_numFailures >= 10) {
				Debug.LogWarning($"Random Orb Drop Failure count too high: {_numFailures}. Cancelling request.");
				return;
			}

			if (numPachinkoBalls + _numDropRequests < CharacterSelectController.NumClassesUnlocked) {
				// Likely the character animations are not synced properly (some were skipped),
				// or one of the class drops was skipped. We ignore the skip.
				StartCoroutine(WaitAndRequest());
			}
			else {
				_numFailures++;
				_numDropRequests--;
			}
		}

		IEnumerator WaitAndRequest()
		{
			yield return new WaitForSeconds(2f);
			RequestPachinkoDrop();
		}

		/// <summary>
		/// A successful drop uses up one pending request and clears the failure streak.
		/// </summary>
		void DropPachinkoBall(Vector2 pos, Class cl)
		{
			_numDropRequests--;
			_numFailures = 0;

			var orbPrefab = availableOrbs.GetRandomOrbs(1)[0];

			var pBallInst = Instantiate(orbPrefab, pos, Quaternion.identity);
			var pBall = pBallInst.GetComponent<PachinkoBall>();

			int multiballLevel = 0;
			Multiball clickerMultiball = pBall.GetComponent<Multiball>();
			if (clickerMultiball != null)
				multiballLevel += clickerMultiball.multiballLevel;

			pBall.multiballLevel = multiballLevel;

			// Zero fire force, a non-battle flag and no launch sound before WaitAndFire.
			pBall.FireForce = 0;
			pBall.isBattleOrb = false;

			pBall._launchSound = null;

			numPachinkoBalls++;

			// For example, with 3 classes and this being the second ball, another request is
			// raised at once.
			int numClassesUnlocked = CharacterSelectController.NumClassesUnlocked;
			if (numPachinkoBalls < numClassesUnlocked) {
				// Recurse until we've dropped all the orbs.
				RequestPachinkoDrop();
			}

			pBall.WaitAndFire(0.1f);
			pBallClassIndexMap.Add(pBall, (int)cl);
			// Restarts the timer so the next timed request comes 3–6 s after this drop.
			delay = Random.Range(minDelay, maxDelay);
		}

		Vector3 GetSpawnPos()
		{
            var fld = _pegFields[Random.Range(0, _pegFields.Length)];

			// x is a random peg's x jittered by up to ±0.03. y is fixed at yDropOffset above this
			// object.
			Vector2 selectedPos = new Vector2(fld.GetRandomPegPosition().x + (Random.value - 0.5f) * 0.06f, transform.position.y + yDropOffset);
			
			return selectedPos;
		}


		void OnDrawGizmos()
		{
			Gizmos.DrawSphere(transform.position + Vector3.up * yDropOffset, 1f);
		}
	}
}
