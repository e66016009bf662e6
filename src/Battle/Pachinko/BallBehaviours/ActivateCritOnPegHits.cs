/*
 * Counts a real orb's hits on regular pegs and raises a static event each time enough hits build
 * up for a crit, up to a cap. While the component is enabled, it listens to the ball's peg-hit
 * event. The editor values are also copied into localization parameters for description text.
 */
using UnityEngine;
using Battle;
using I2.Loc;

namespace Battle.Pachinko.BallBehaviours
{
    public class ActivateCritOnPegHits : MonoBehaviour
    {
        public delegate void CritOnPegHitActivated();
        /// <summary>
        /// Starts as an empty lambda, so invoking it needs no null check when nothing is listening.
        /// </summary>
        public static CritOnPegHitActivated OnCritOnPegHitActivated = () => { };

        public int hitsUntilCrit = 7;
        public int critLimit = 10;
        private PachinkoBall _pachinkoBall;
        private int _currentHits;
        private int _critCount;

        public bool critOnFirstHit;
        private bool _hasHitFirstPeg;

        private void OnValidate()
        {
            LocalizationParamsManager paramsManager = GetComponent<LocalizationParamsManager>();
            paramsManager.SetParameterValue("CRIT_PEG_COUNT", hitsUntilCrit.ToString(), true);
            paramsManager.SetParameterValue("CRIT_LIMIT", critLimit.ToString(), true);
        }

        private void Awake()
        {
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
            // Dummy orbs and non-regular pegs are ignored entirely and do not advance the count.
            if(!_pachinkoBall.IsDummy && peg.pegType == Peg.PegType.REGULAR)
            {
                // The optional first-hit crit advances neither _currentHits nor _critCount, so it
                // does not count toward critLimit.
                if(critOnFirstHit && !_hasHitFirstPeg)
                {
                    OnCritOnPegHitActivated();
                    _hasHitFirstPeg = true;
                }
                else if (++_currentHits >= hitsUntilCrit && _critCount < critLimit)
                {
                    OnCritOnPegHitActivated();
                    // Resetting restarts the count: with 7 hits per crit the event fires on the
                    // 7th, 14th, 21st qualifying hit, and so on, until critLimit crits have fired.
                    _currentHits = 0;
                    _critCount++;
                }
            }
        }
    }
}
