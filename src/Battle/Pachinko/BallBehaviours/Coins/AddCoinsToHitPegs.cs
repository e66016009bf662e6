/*
 * Adds a coin to a peg after every hitsUntilAdd qualifying hits by this ball, and optionally to
 * the first qualifying peg. Special pegs, bombs and dummy balls are skipped. With a
 * DontPopSpecialPegsOnHit component that ignores or keeps coin pegs, pegs already holding coins
 * are skipped as well. OnValidate pushes the hit count into the localized text.
 */
using System.Globalization;
using I2.Loc;
using UnityEngine;

namespace Battle.Pachinko.BallBehaviours.Coins
{
    public class AddCoinsToHitPegs : MonoBehaviour
    {
        public int hitsUntilAdd = 10;
        private PachinkoBall _pachinkoBall;

        private DontPopSpecialPegsOnHit _dontPop;

        public bool addToFirstPeg;

        private int _currentHits;
        private bool _hasHitPeg;

        private void OnValidate()
        {
            var manager = GetComponent<LocalizationParamsManager>();
            if (manager != null)
            {
                manager.SetParameterValue("HIT_COUNT", hitsUntilAdd.ToString(CultureInfo.InvariantCulture), true);
            }
            else
            {
                Debug.Log(gameObject.name + " does not have loc param manager.");
            }
        }

        private void Awake()
        {
            _pachinkoBall = GetComponent<PachinkoBall>();
            _dontPop = GetComponent<DontPopSpecialPegsOnHit>();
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
            // Skipped hits don't advance the counter.
            if (peg.IsSpecialPeg() || peg.pegType == Peg.PegType.BOMB
                                   || _dontPop != null && (_dontPop.ignorePegsWithCoins || _dontPop.dontPopPegsWithCoins) && peg.NumCoins() > 0) return;

            // The first qualifying hit adds a coin without counting toward hitsUntilAdd.
            if (addToFirstPeg && !_hasHitPeg)
            {
                peg.AddCoin();
                _hasHitPeg = true;
            }

            else if (++_currentHits >= hitsUntilAdd)
            {
                // Example with hitsUntilAdd 10: the tenth counted hit adds a coin and the count
                // restarts from zero.
                peg.AddCoin();
                _currentHits = 0;
            }
        }
    }
}
