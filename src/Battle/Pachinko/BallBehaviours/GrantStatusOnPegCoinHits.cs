/*
 * Narrows the peg-hit status grant to pegs carrying at least one coin, so pegs without coins never
 * reach the base counter.
 */
using UnityEngine;

namespace Battle.Pachinko.BallBehaviours
{
    public class GrantStatusOnPegCoinHits : GrantStatusOnPegHits
    {
        public override void PegHit(Peg peg)
        {
            if (peg.NumCoins() <= 0)
                return;

            base.PegHit(peg);
        }
    }
}
