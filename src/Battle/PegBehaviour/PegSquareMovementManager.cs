/*
 * Holds a list of square-moving pegs and calls DoMove on each of them at Start; movers added later
 * through AddPegMover are only reached when TellMoversToMove runs again.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Battle.PegBehaviour
{
    public class PegSquareMovementManager : MonoBehaviour
    {
        public List<PegSquareMovement> pegMovers = new List<PegSquareMovement>();
        void Start()
        {
            TellMoversToMove();
        }

        public void TellMoversToMove()
        {
            foreach (PegSquareMovement peg in pegMovers)
            {
                peg.DoMove();
            }
        }

        public void AddPegMover(PegSquareMovement m)
        {
            pegMovers.Add(m);
        }
    }
}
