/*
 * Multiplies the coins on regular pegs this ball hits. When onlyAffectPegsOncePerShot is set, a
 * peg already in the affected list is passed over. Special pegs, bombs, pegs without coins and
 * dummy balls are skipped.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Battle.Pachinko.BallBehaviours.Coins
{
    public class MultiplyCoinsOnHitPegs : MonoBehaviour
    {
        public float coinMultiplyer = 2f;

        public bool onlyAffectPegsOncePerShot = true;

        /// <summary>
        /// Remembers the pegs already multiplied; nothing in this component empties it.
        /// </summary>
        private List<Peg> affectedPegsList = new List<Peg>();

        private PachinkoBall _pachinkoBall;

        private void OnValidate()
        {
            var manager = GetComponent<I2.Loc.LocalizationParamsManager>();
            if (manager != null)
            {
                manager.SetParameterValue("COIN_MULTIPLICATION_ON_HIT_PEG", coinMultiplyer.ToString(), true);
            }
            else
            {
                Debug.Log(gameObject.name + " does not have loc param manager.");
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

        private void PegHit(Peg peg)
        {
            if (_pachinkoBall.IsDummy) return;
            if (peg.IsSpecialPeg() || peg.pegType == Peg.PegType.BOMB || peg.NumCoins() == 0 || (onlyAffectPegsOncePerShot && affectedPegsList.Contains(peg))) return;
            // The result is new total minus old count: 3 coins at 2 adds 3, and 1 coin at 1.5
            // rounds to 2 and adds 1. A multiplier of 1 or less gives no coins, since the loop
            // doesn't run.
            var addCount = Mathf.RoundToInt((peg.NumCoins() * coinMultiplyer)) - peg.NumCoins();
            for (var i = 0; i < addCount; i++)
            {
                peg.AddCoin();
            }

            if (onlyAffectPegsOncePerShot)
                affectedPegsList.Add(peg);
        }
    }
}
