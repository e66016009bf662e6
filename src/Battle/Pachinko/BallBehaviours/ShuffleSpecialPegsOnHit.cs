/*
 * Reshuffles the board's special pegs when this ball lands a regular-peg hit after at least
 * hitsUntilRefresh hits. This can happen at most refreshPerShotLimit times. The BattleController
 * comes from the GameController-tagged object; without one, no hits are counted.
 */
using System.Globalization;
using I2.Loc;
using UnityEngine;

namespace Battle.Pachinko.BallBehaviours
{
    public class ShuffleSpecialPegsOnHit : MonoBehaviour
    {
        public int hitsUntilRefresh = 5;
        public int refreshPerShotLimit = 10;
        
        private BattleController _battleController;
        private PachinkoBall _pachinkoBall;
        private int _currentHits;
        private int _numShuffles;

        /// <summary>
        /// Writes both limits into the localized text parameters.
        /// </summary>
        private void OnValidate()
        {
            var manager = GetComponent<LocalizationParamsManager>();
            manager.SetParameterValue(LocParamKeys.SHUFFLE_HITS, hitsUntilRefresh.ToString(CultureInfo.InvariantCulture), true);
            manager.SetParameterValue("SHUFFLE_LIMIT", refreshPerShotLimit.ToString(CultureInfo.InvariantCulture), true);
        }

        private void Awake()
        {
            _battleController = GameObject.FindWithTag("GameController")?.GetComponent<BattleController>();
            _pachinkoBall = GetComponent<PachinkoBall>();
        }

        private void OnEnable()
        {
            if (_pachinkoBall != null)
            {
                _pachinkoBall.OnPachinkoBallPegHit += PegHit;
            }
        }

        private void OnDisable()
        {
            if (_pachinkoBall != null)
            {
                _pachinkoBall.OnPachinkoBallPegHit -= PegHit;
            }
        }

        private void PegHit(Peg peg)
        {
            // Once refreshPerShotLimit shuffles have happened, later hits are ignored and don't
            // advance the counter.
            if (peg == null || _numShuffles >= refreshPerShotLimit) return;
            if (_battleController != null)
            {
                // Every hit counts, but only a regular peg can trigger. With hitsUntilRefresh 5, a
                // fifth hit on a bomb just goes on counting, and a sixth hit on a regular peg
                // shuffles and resets.
                if (++_currentHits >= hitsUntilRefresh && peg.pegType == Peg.PegType.REGULAR)
                {
                    _battleController.pegManager.ShuffleSpecialPegs(true);
                    _currentHits = 0;
                    _numShuffles++;
                }
            }
        }
    }
}
