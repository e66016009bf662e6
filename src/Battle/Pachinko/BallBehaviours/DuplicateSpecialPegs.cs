/*
 * Reports when a live ball hits a crit or reset peg that was not created as a bonus, by raising a
 * static event that carries the number of duplicates to add. Awake caches the ball, OnEnable and
 * OnDisable manage the peg-hit subscription, and OnValidate fills NUM_DUPLICATES_TO_ADD.
 */
using System;
using UnityEngine;

namespace Battle.Pachinko.BallBehaviours
{
    public class DuplicateSpecialPegs : MonoBehaviour
    {
        [Range(1, 10)] public int numberOfDuplicatesToAdd = 1;

        private PachinkoBall _pachinkoBall;

        private void OnValidate()
        {
            var locParam = GetComponent<I2.Loc.LocalizationParamsManager>();
            if (locParam != null)
            {
                locParam.SetParameterValue("NUM_DUPLICATES_TO_ADD", numberOfDuplicatesToAdd.ToString());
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

        public delegate void DuplicatorbHitSpecialPeg(Peg peg, int numberOfDuplicatesToAdd);

        /// <summary>
        /// The event is static, so every instance raises the same event. Its no-op initial delegate
        /// means invoking it needs no subscriber.
        /// </summary>
        public static DuplicatorbHitSpecialPeg OnDuplicatorbHitSpecialPeg = (peg, numberOfDuplicatesToAdd) => {};

        /// <summary>
        /// Bonus pegs, such as those ConvertHitPegs flags, are excluded, so no duplicates are made
        /// from them.
        /// </summary>
        public bool CanDuplicatePeg(Peg peg)
        {
            return (peg.pegType == Peg.PegType.CRIT || peg.pegType == Peg.PegType.RESET) && !peg.isBonusSpecialPeg;
        }

        private void PegHit(Peg peg)
        {
            if (_pachinkoBall.IsDummy)
                return;

            if (CanDuplicatePeg(peg))
            {
                OnDuplicatorbHitSpecialPeg?.Invoke(peg, numberOfDuplicatesToAdd);
            }
        }
    }
}
