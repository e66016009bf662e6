/*
 * Keeps two pegboard layouts under this object and shows only one at a time, starting with board
 * A. After the first frame it records the pegs and bombs of both boards as fixed lists for other
 * code to read. A dummy instance never hides board B and leaves these lists empty.
 */
using System.Collections;
using System.Collections.Generic;
using PeglinUtils;
using UnityEngine;

namespace Battle.PegBehaviour
{
    public class PegLayoutAlternator : NonDummyPegboardBehaviour
    {
        [SerializeField]
        public GameObject _pegboardA;
        [SerializeField]
        public GameObject _pegboardB;

        private bool _pegboardAActive = true;

        private List<Peg>   _pegboardAPegs   = new List<Peg>();
        private List<Bomb>  _pegboardABombs  = new List<Bomb>();
        private List<Peg>   _pegboardBPegs   = new List<Peg>();
        private List<Bomb>  _pegboardBBombs  = new List<Bomb>();

        public bool         pegboardAActive => _pegboardAActive;
        public List<Peg>    pegboardAPegs   => _pegboardAPegs;
        public List<Bomb>   pegboardABombs  => _pegboardABombs;
        public List<Peg>    pegboardBPegs   => _pegboardBPegs;
        public List<Bomb>   pegboardBBombs  => _pegboardBBombs;

        private IEnumerator Start()
        {
            if (!isDummy)
            {
                // Board B starts hidden so that board A is the layout shown first.
                _pegboardB.SetActive(false);
                yield return WaitObjectAllocator.waitForEndOfFrame;
                // The lists are filled after a frame, so until then they are empty; board B is
                // scanned while inactive, so its children are gathered with includeInactive set.
                _pegboardAPegs   = new List<Peg>      (_pegboardA.GetComponentsInChildren<Peg>    ());
                _pegboardABombs  = new List<Bomb>     (_pegboardA.GetComponentsInChildren<Bomb>   ());
                _pegboardBPegs   = new List<Peg>      (_pegboardB.GetComponentsInChildren<Peg>    (true));
                _pegboardBBombs  = new List<Bomb>     (_pegboardB.GetComponentsInChildren<Bomb>   (true));
            }
        }

        /// <summary>
        /// Flipping the flag and setting both boards from it keeps exactly one board active; the
        /// peg and bomb lists are not rebuilt, so they still hold what was gathered at start.
        /// </summary>
        public void AlternateLayouts()
        {
            _pegboardAActive = !_pegboardAActive;
            _pegboardA.SetActive(_pegboardAActive);
            _pegboardB.SetActive(!_pegboardAActive);
        }
    }
}
