/*
 * Resets the battle board after every N regular-peg hits by a live ball, up to a limit, with an
 * optional reset on the first such hit. Awake finds the BattleController through the
 * GameController tag, OnEnable and OnDisable manage the peg-hit subscription, and OnValidate
 * writes REFRESH_PEG_COUNT and REFRESH_LIMIT.
 */
using UnityEngine;

namespace Battle.Pachinko.BallBehaviours
{
    public class RefreshBoardOnPegHits : MonoBehaviour
    {
        public int hitsUntilRefresh = 7;
        public int refreshLimit = 10;

        private BattleController _battleController;
        private PachinkoBall _pachinkoBall;

        public bool refreshesOnFirstHit = false;

        private int _currentHits = 0;
        private int _refreshCount = 0;

        private bool _hasHitFirstPeg = false;

        private void OnValidate()
        {
            var locParam = GetComponent<I2.Loc.LocalizationParamsManager>();
            locParam.SetParameterValue("REFRESH_PEG_COUNT", hitsUntilRefresh.ToString());
            locParam.SetParameterValue("REFRESH_LIMIT", refreshLimit.ToString());
        }

        private void Awake()
        {
            _battleController = GameObject.FindWithTag("GameController")?.GetComponent<BattleController>();
            _pachinkoBall = GetComponent<PachinkoBall>();
        }

        private void OnEnable()
        {
            _pachinkoBall.OnPachinkoBallPegHit += PegHit;
        }

        private void OnDisable()
        {
            _pachinkoBall.OnPachinkoBallPegHit -= PegHit;
        }

        private void PegHit(Peg peg)
        {
            if (_pachinkoBall.IsDummy)
                return;
            if (peg.pegType != Peg.PegType.REGULAR)
                return;

            // The first-hit reset neither advances the counter nor counts toward refreshLimit.
            if (refreshesOnFirstHit && !_hasHitFirstPeg)
            {
                ResetBoard();
                _hasHitFirstPeg = true;
                return;
            }

            _currentHits++;

            // With 7 and 10, resets fall on the 7th, 14th and so on up to the 70th counted hit.
            // After that the counter keeps rising but no reset happens.
            if (_currentHits >= hitsUntilRefresh && _refreshCount < refreshLimit)
            {
                ResetBoard();
                _currentHits = 0;
                _refreshCount++;
            }
        }

        private void ResetBoard()
        {
            // Without a tagged BattleController nothing resets, yet the counters still advance.
            if (_battleController != null)
            {
                _battleController.ResetField();
            }
        }
    }
}
