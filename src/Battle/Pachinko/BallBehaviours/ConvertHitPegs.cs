/*
 * Converts pegs hit by a live ball into another peg type, either on the first eligible hit or on
 * every Nth eligible hit. Awake caches the ball, and OnEnable and OnDisable attach PegHit to the
 * ball's peg-hit event. PegHit filters and counts the hits, then hands the chosen peg to
 * DoConversion. OnValidate copies the threshold into the CONVERT_COUNT localisation parameter.
 */
using UnityEngine;

namespace Battle.Pachinko.BallBehaviours
{
    public class ConvertHitPegs : MonoBehaviour
    {
        [Header("Conversion Params")] public Peg.PegType convertTo = Peg.PegType.BOMB;
        public int hitsUntilConversion = 8;
        public bool makeRiggedBomb = false;
        public bool convertsFirstPeg = false;

        private PachinkoBall _pachinkoBall;
        private int _currentHits = 0;
        private bool _hasHitPeg = false;

        private void OnValidate()
        {
            var locParam = GetComponent<I2.Loc.LocalizationParamsManager>();
            if (locParam != null)
            {
                locParam.SetParameterValue("CONVERT_COUNT", hitsUntilConversion.ToString());
            }
            else
            {
                Debug.Log(gameObject.name + " does not have loc param manager   ");
            }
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

        /// <summary>
        /// Dummy balls, and pegs that cannot take the target type, are rejected before counting, so
        /// they never advance the counter.
        /// </summary>
        private void PegHit(Peg peg)
        {
            if (_pachinkoBall.IsDummy)
                return;
            if (!peg.SupportsPegType(convertTo, Peg.SlimeType.None))
                return;

            // The first-peg conversion returns early, so that hit is not counted and the Nth-hit
            // count starts from the next eligible peg.
            if (convertsFirstPeg && !_hasHitPeg)
            {
                DoConversion(peg);
                _hasHitPeg = true;
                return;
            }

            _currentHits++;

            // With the default of 8, the 8th, 16th and 24th eligible hits convert. A threshold of
            // 0 or 1 converts every counted hit, since 1 >= 0.
            if (_currentHits >= hitsUntilConversion)
            {
                DoConversion(peg);
                _currentHits = 0;
            }
        }

        private void DoConversion(Peg peg)
        {
            if (convertTo == Peg.PegType.BOMB)
            {
                peg.StartDelayedBombConversion(makeRiggedBomb);
            }
            else
            {
                // Crit and reset pegs made here are flagged as bonus special pegs, which
                // DuplicateSpecialPegs.CanDuplicatePeg refuses to duplicate.
                if (convertTo == Peg.PegType.CRIT || convertTo == Peg.PegType.RESET)
                {
                    peg.ConvertPegToType(convertTo);
                    peg.SetIsBonusSpecialPeg(true);
                }
                else
                {
                    peg.ConvertPegToType(convertTo);
                }

            }
        }
    }
}
