/*
 * Gives an enemy numShieldPegs shield pegs on the board, first by claiming random unclaimed shield
 * overlays and then by shielding regular pegs to cover any shortfall. While the enemy lives, each
 * of its shield pegs that is destroyed damages it. On death it breaks its own surviving shields,
 * and breaks random unclaimed ones to make up the count.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Battle.PegBehaviour;
using UnityEngine;
using System.Linq;
using Battle.Enemies;
using PeglinUtils;

namespace Battle.EnemyBehaviours
{
    public class CreateOrClaimPegboardShieldPegs : MonoBehaviour
    {
        public int numShieldPegs = 3;

        private List<PegShieldOverlay> _myShieldPegs;

        private BattleController _battleController;

        private void OnEnable()
        {
            PegShieldOverlay.OnShieldPegDestroyed += CheckShieldPegDestroyed;
        }

        private void OnDisable()
        {
            PegShieldOverlay.OnShieldPegDestroyed -= CheckShieldPegDestroyed;
        }

        private void Start()
        {
            StartCoroutine(CheckForShieldPegs());
            _battleController = FindObjectOfType<BattleController>();
        }

        private IEnumerator CheckForShieldPegs()
        {
            //wait a frame because some pegs haven't gotten their shield stuff yet on start
            yield return null;
            // _myShieldPegs stays null until this coroutine has run.
            _myShieldPegs = new List<PegShieldOverlay>();
            var pegShieldOverlays = FindObjectsOfType<PegShieldOverlay>();
            // Shuffled so that which unclaimed shields get claimed is random.
            pegShieldOverlays.Shuffle();
            int numShieldsOnboard = 0;
            foreach (var shieldPeg in pegShieldOverlays)
            {
                if (!shieldPeg.isClaimed)
                {
                    _myShieldPegs.Add(shieldPeg);
                    shieldPeg.isClaimed = true;
                    // Stops once numShieldPegs have been claimed; claimed overlays are marked so
                    // that other enemies pass them over.
                    if (++numShieldsOnboard >= numShieldPegs) break;
                }
            }

            // Example: with numShieldPegs 3 and one unclaimed overlay found, two regular pegs are
            // asked for.
            var pegsToPickFrom = numShieldPegs - numShieldsOnboard;
            if (pegsToPickFrom > 0)
            {
                var regularPegs = _battleController.pegManager.ApplyShieldToRegularPegs(pegsToPickFrom);
                
                if (regularPegs != null && regularPegs.Count > 0)
                {
                    foreach (var peg in regularPegs)
                    {
                        _myShieldPegs.Add(peg.GetComponentInChildren<PegShieldOverlay>());
                    }
                }
            }
        }

        /// <summary>
        /// Breaks this enemy's shields and tops up from unclaimed ones. With a target of 3 and one
        /// own shield still up, one own shield is broken and then up to two random unclaimed ones.
        /// </summary>
        public void OnEnemyDeath()
        {
            int shieldPegsBroken = 0;
            if (_myShieldPegs != null && _myShieldPegs.Count > 0)
            {
                foreach (var pegShield in _myShieldPegs)
                {
                    // Only shields that are still active and under their hit limit are broken and
                    // counted.
                    if (pegShield != null && pegShield.gameObject.activeInHierarchy && pegShield.hitCount < pegShield.hitLimit)
                    {
                        pegShield.GetComponentInParent<Peg>().BreakShieldPegImmediately();
                        shieldPegsBroken++;
                    }
                }

                _myShieldPegs.Clear();
            }

            if (shieldPegsBroken < numShieldPegs)
            {
                var pegShieldOverlays = FindObjectsOfType<PegShieldOverlay>();
                pegShieldOverlays.Shuffle();
                int numShieldPegsToBreak = numShieldPegs - shieldPegsBroken;

                foreach (var shieldPeg in pegShieldOverlays)
                {
                    // Claimed shields belonging to other enemies are left alone.
                    if (shieldPeg.gameObject.activeInHierarchy && !shieldPeg.isClaimed)
                    {
                        shieldPeg.GetComponentInParent<Peg>().BreakShieldPegImmediately();
                        if (--numShieldPegsToBreak <= 0) break;
                    }
                }
            }
        }

        private void CheckShieldPegDestroyed(PegShieldOverlay pegShield)
        {
            // Only this enemy's own shields trigger damage, and only if an Enemy sits on the same
            // object.
            if (_myShieldPegs.Contains(pegShield) && TryGetComponent(out Enemy enemy))
            {
                enemy.Damage(30, true, 1, 1);
            }
        }
    }
}
