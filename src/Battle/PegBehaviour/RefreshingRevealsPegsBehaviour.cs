/*
 * Hides a pre-placed peg layout and reveals it a few pegs at a time. Start records the position
 * and prefab of every PegLocation in the scene and destroys those objects. It then makes sure a
 * reset peg exists and reveals a first batch, limited to prefabs that can become reset pegs. Each
 * turn completion, pre-refresh and critical hit reveals pegsRevealedPerRefresh more, first
 * converting a regular peg into a bonus reset peg if none remains. New pegs are registered with
 * the BattleController, and gold set through SetCoinsToAdd is spread over the reveals.
 */
using System.Collections.Generic;
using PeglinUtils;
using UI;
using UnityEngine;

namespace Battle.PegBehaviour
{
    public class RefreshingRevealsPegsBehaviour : NonDummyPegboardBehaviour, ICustomCoinPegLayout
    {
        public int pegsRevealedPerRefresh = 3;
        
        public Peg initialPeg;

        [HideInInspector] 
        public string initialPegName;
        
        /// <summary>
        /// Where a hidden peg goes and which prefab to spawn there.
        /// </summary>
        private struct PegObjectLocation
        {
            public Vector3 location;
            public GameObject prefab;
            
            public PegObjectLocation(Vector3 location, GameObject prefab)
            {
                this.location = location;
                this.prefab = prefab;
            }
        }
        
        private List<PegObjectLocation> _pegObjectLocations = new List<PegObjectLocation>();
        
        /// <summary>
        /// Coin bookkeeping: the total to hand out, how much has been handed out so far, and the
        /// per-reveal portion computed in SetCoinsToAdd.
        /// </summary>
        private int _totalCoinsToAdd = 0;
        private int _addedCoinsCount = 0;
        private int _totalPegs = 0;
        private int _coinsToAddPerRefresh = 0;
        
        private BattleController _battleController;
        private PegManager _pegManager;

        private void Start()
        {
            if (isDummy)
            {
                return;
            }
            
            //Replace old peg locations with copy
            List<PegLocation> locations = new List<PegLocation>(FindObjectsOfType<PegLocation>());
            // Counts the hidden locations plus the initial peg; SetCoinsToAdd divides by this.
            _totalPegs = locations.Count + 1;

            foreach (var location in locations)
            {
                _pegObjectLocations.Add(new PegObjectLocation(location.transform.position, location.pegPrefab));
                // The location objects are only placeholders: their data is kept in
                // _pegObjectLocations and the objects are removed.
                Destroy(location.gameObject);
            }

            _battleController = FindObjectOfType<BattleController>();
            _pegManager = _battleController.pegManager;

            int pegCount = _pegManager.GetPegCount(Peg.PegType.RESET);

            // If the board has no reset peg, the initial peg becomes one and is flagged as a bonus
            // special peg.
            if (pegCount <= 0)
            {
                initialPeg.ConvertPegToType(Peg.PegType.RESET);
                initialPeg.SetIsBonusSpecialPeg(true);
            }

            // The first reveal is one smaller than a normal batch and limited to prefabs that
            // support the reset type; Mathf.Max keeps a batch size of 0 from going negative.
            CreatePegs(Mathf.Max(0, pegsRevealedPerRefresh - 1), true);
        }

        private void OnEnable()
        {
            // Dummy boards neither reveal pegs nor subscribe, matching the early return in Start.
            if (isDummy)
            {
                return;
            }
            
            BattleController.onCriticalHitActivated += OnCritActivated;
            BattleController.OnTurnComplete += OnTurnComplete;
            BattleController.OnPreRefreshActivated += OnPreRefresh;
        }

        private void OnDisable()
        {
            if (isDummy)
            {
                return;
            }
            
            BattleController.onCriticalHitActivated -= OnCritActivated;
            BattleController.OnTurnComplete -= OnTurnComplete;
            BattleController.OnPreRefreshActivated -= OnPreRefresh;
        }

        private void OnTurnComplete()
        {
            CreatePegs(pegsRevealedPerRefresh);
        }

        private void OnPreRefresh()
        {
            CreatePegs(pegsRevealedPerRefresh);
        }

        private void OnCritActivated()
        {
            CreatePegs(pegsRevealedPerRefresh);
        }

        private void CreatePegs(int amount, bool forceRefresh = false)
        {
            //Safety check
            if (_pegManager == null)
            {
                // _pegManager is set in Start, so a call before Start, or on a dummy board, does
                // nothing.
                return;
            }
            
            //Spawn x amount of pegs
            List<Peg> newPegs = new List<Peg>();
            
            //Don't loop if we run out
            int toSpawn = Mathf.Min(amount, _pegObjectLocations.Count);
            
            // Shuffling makes the front of the list a random choice of locations.
            _pegObjectLocations.Shuffle();

            // When the board lacks a reset peg, one slot of this batch goes to converting a random
            // regular peg in CreateExtraRefresh.
            if (_pegManager.GetPegCount(Peg.PegType.RESET) <= 0 && toSpawn > 0)
            {
                CreateExtraRefresh();

                toSpawn--;
            }
            
            //Locations passed over are kept for later reveals
            List<PegObjectLocation> skippedLocations = new List<PegObjectLocation>();
            int i = 0;
            
            // After the loop, i points just past the last location examined, whether it was
            // spawned or skipped.
            for (; toSpawn > 0 && i < _pegObjectLocations.Count; i++)
            {
                //When forcing a refresh, only spawn peg types that support restart
                if (!forceRefresh || _pegObjectLocations[i].prefab.GetComponent<Peg>().SupportsPegType(Peg.PegType.RESET, Peg.SlimeType.None))
                {
                    GameObject newPeg = Instantiate(_pegObjectLocations[i].prefab, transform);
                    newPeg.transform.position = _pegObjectLocations[i].location;

                    Peg peg = newPeg.GetComponent<Peg>();
                    newPegs.Add(peg);

                    toSpawn--;
                }
                else
                {
                    skippedLocations.Add(_pegObjectLocations[i]);
                }
            }
            
            //Remove used locs, keep the skipped ones
            _pegObjectLocations.RemoveRange(0, i);
            // Example: amount 3 with forceRefresh, and locations 0 and 2 unsupported. Locations 1,
            // 3 and 4 spawn and i is 5; the first five entries are removed and the two skipped
            // ones go back at the end.
            _pegObjectLocations.AddRange(skippedLocations);
            
            _battleController.AddPegs(newPegs);
            
            //Add coins
            int toAdd = Mathf.Min(_coinsToAddPerRefresh, _totalCoinsToAdd - _addedCoinsCount);

            // The portion is capped by what is left: with 2 per refresh and 1 coin remaining, 1 is
            // added, and once the total is reached this adds 0.
            _pegManager.ApplyGoldToPegs(toAdd, false, default);
            
            _addedCoinsCount += toAdd;
        }

        private void CreateExtraRefresh()
        {
            // Shuffled so the first RegularPeg prefab found is a random one.
            _pegObjectLocations.Shuffle();

            int convertToResetPegIndex = -1;
            //Search through for our first available regular peg
            for (int i = 0; i < _pegObjectLocations.Count; i++)
            {
                if (_pegObjectLocations[i].prefab.GetComponent<RegularPeg>() != null)
                {
                    convertToResetPegIndex = i;
                    break;
                }
            }

            if (convertToResetPegIndex == -1)
            {
                // If no regular peg prefab is left, nothing is converted.
                return;
            }

            GameObject newPeg = Instantiate(_pegObjectLocations[convertToResetPegIndex].prefab, transform);
            newPeg.transform.position = _pegObjectLocations[convertToResetPegIndex].location;

            Peg peg = newPeg.GetComponent<Peg>();
            peg.ConvertPegToType(Peg.PegType.RESET);
            peg.SetIsBonusSpecialPeg(true);
            
            List<Peg> span = new List<Peg> { peg };
         
            // Removes the used location so it is not revealed again.
            _pegObjectLocations.Remove(_pegObjectLocations[convertToResetPegIndex]);
            
            _battleController.AddPegs(span);
        }
        
        //Do not call add coins, our original refresh should do that for us. Instead, we'll request it at an interval. 
        public void SetCoinsToAdd(int newTotalCoinsToAdd)
        {
            _totalCoinsToAdd = newTotalCoinsToAdd;

            // Divides in floating point before rounding up: 20 coins over 31 pegs with 3 per
            // reveal gives ceil(1.94) = 2 per reveal. Relies on _totalPegs, which Start sets.
            _coinsToAddPerRefresh = Mathf.CeilToInt((float)_totalCoinsToAdd / _totalPegs * pegsRevealedPerRefresh);
        }
    }
}
