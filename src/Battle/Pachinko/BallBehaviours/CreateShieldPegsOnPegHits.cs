/*
 * Counts a live ball's hits on regular pegs and reports when a peg should be shielded. It has no
 * event subscription of its own, so counting happens only when ShouldShieldCurrentPeg is called.
 */
using UnityEngine;

namespace Battle.Pachinko.BallBehaviours
{
    public class CreateShieldPegsOnPegHits : MonoBehaviour
    {
        [Header("Shield Params")] public int hitsUntilShieldPeg = 5;

        private PachinkoBall _pachinkoBall;
        private int _currentHits = 0;

        protected virtual void Awake()
        {
            _pachinkoBall = GetComponent<PachinkoBall>();
        }

        /// <summary>
        /// Base class will return true based on the hit counter, derived classes can add more requirements for shielding the peg
        /// </summary>
        public virtual bool ShouldShieldCurrentPeg(Peg peg)
        {
            if (_pachinkoBall.IsDummy)
                return false;
            if (peg.pegType != Peg.PegType.REGULAR)
                return false;

            // Each call changes the counter, so two calls for one hit count twice. With the
            // default of 5, every fifth regular peg returns true and the count restarts.
            _currentHits++;

            if (_currentHits >= hitsUntilShieldPeg)
            {
                _currentHits = 0;
                return true;
            }

            return false;
        }

        private void OnValidate()
        {
            var locParam = GetComponent<I2.Loc.LocalizationParamsManager>();
            locParam.SetParameterValue("SHIELD_PEG_COUNT", hitsUntilShieldPeg.ToString());
        }
    }
}
