/*
 * Spawns pegs at random, evenly spaced points inside this object's sprite area, using Poisson disk
 * sampling so no two pegs are closer than spawnObjectRadius. Start hides the sprite and, outside
 * dummy boards, runs CreatePegs once. Each point picks a prefab with a cumulative roll, and the
 * non-bomb pegs are handed to the BattleController. With moveEveryTurn set, each turn-complete
 * event samples a fresh point set, shrinks each peg, moves it and grows it back, then asks the
 * prediction system to refresh after the tweens end. Other methods query or alter the spawned
 * list.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;

namespace Battle.PegBehaviour
{
    /**
     * The Random Peg Field should be used as a Sprite object and is controlled by Sprite Bounds.
     * By adjusting the size, we can get a field with x and y width and height, this width and height
     * can be used to spawn a certain amount of pegs.
     */
    public class RandomPegField : NonDummyPegboardBehaviour
    {
        [Header("Pegs To Spawn Details")]
        public Peg[] pegPrefabs;

        /// <summary>
        /// Cumulative thresholds read against one Random.value roll: with ratios {0.7, 1.0}, a roll
        /// of 0.85 skips index 0 and picks pegPrefabs[1].
        /// </summary>
        [Tooltip("Series of floats corresponding to the odds of spawning a particular peg.Size should equal pegPrefabs and values should ascend up to 1.0")]
        public float[] pegTypeSpawnRatio;

        [Header("Configuration")]
        [Tooltip("How far apart do we want our objects to be?")]
        public float spawnObjectRadius = 0.5f;

        [Tooltip("How many tries before we give up on a spawn point?")]
        public int samplesBeforeRejection = 25;

        [Header("Shuffle Options")]
        public bool moveEveryTurn;

        [Tooltip("If we're going to move our pegs then we want to ensure we don't lose places." +
                 "We'll sample higher and higher until all of our pegs can be placed.")]
        public int moveObjectsRetrySampleBoost = 5;

        [Tooltip("Beware of making this too long, or else the copy will happen mid-transform.")]
        public float moveTransformTime = 0.2f;

        private SpriteRenderer _spriteRenderer;

        /// <summary>
        /// Every peg this field spawned, bombs included; null until CreatePegs runs.
        /// </summary>
        private List<Peg> _pegs;

        /// <summary>
        /// World position of the sprite's lower-left corner, set in CreatePegs. Sampled points are
        /// relative to it, so MovePegAndScale reuses it to place moved pegs.
        /// </summary>
        private Vector3 _bottomLeft;
        
        private List<Vector2> generatedPoints;

        #region Subscribe
        
        private void OnEnable()
        {
            BattleController.OnTurnComplete += TurnComplete;
        }

        private void OnDisable()
        {
            BattleController.OnTurnComplete -= TurnComplete;
        }
        #endregion

        
        private void Start()
        {
            _spriteRenderer = GetComponent<SpriteRenderer>();
            // The sprite only marks out the field; its bounds size is read by CreatePegs and
            // FindSpawnPoints.
            _spriteRenderer.enabled = false;

            if (!isDummy)
            {
                CreatePegs();
            }
        }

        private void CreatePegs()
        {
            // Returns early so a second call does not spawn a duplicate set.
            if (_pegs != null && _pegs.Count > 0)
            {
                return;
            }
                
            _pegs = new List<Peg>();

            // Bombs stay in _pegs for moving and clear checks, but are kept out of the list
            // registered with the BattleController.
            List<Peg> nonBombPegs = new List<Peg>();

            _bottomLeft = transform.position - _spriteRenderer.bounds.size * 0.5f;

            generatedPoints = FindSpawnPoints();


            foreach (Vector2 point in generatedPoints)
            {
                float pegTypeRoll = Random.value;

                // Takes the first prefab whose threshold is at least the roll. If the roll exceeds
                // every threshold, no peg is spawned at this point.
                for (int i = 0; i < pegPrefabs.Length; i++)
                {
                    if (pegTypeRoll <= pegTypeSpawnRatio[i])
                    {
                        Peg pegPrefab = pegPrefabs[i];
                        
                        Peg peg = Instantiate(pegPrefab, transform.parent);
                        // Points run from (0,0) to the sprite size, so offsetting by the
                        // lower-left corner puts them inside the sprite's world bounds.
                        peg.transform.position = _bottomLeft + (Vector3)point;

                        _pegs.Add(peg);

                        if (peg.GetComponent<Bomb>() == null)
                        {
                            nonBombPegs.Add(peg);
                        }
                        break;
                    }
                }
            }

            //Not happy about this, but I don't want to handle which orb to add pegs to from here
            if (Application.IsPlaying(gameObject))
            {
                // Runs only in play mode. The controller is found by the GameController tag; if
                // none is found, the pegs are spawned but not registered.
                BattleController battleController = GameObject.FindWithTag("GameController")?.GetComponent<BattleController>();
                //Could technically never find battle controller, Solution to this is something like Manager Locator
                if (battleController != null)
                {
                    battleController.AddPegs(nonBombPegs);
                }
            }
        }

        private void TurnComplete()
        {
            if (moveEveryTurn && !isDummy)
            {
                List<Vector2> newPoints = FindSpawnPoints();

                // Re-samples until there is a point for every peg. Each retry adds
                // moveObjectsRetrySampleBoost to samplesBeforeRejection (e.g. 25, then 30, then
                // 35), and the raised value carries into later turns.
                while (newPoints.Count < _pegs.Count)
                {
                    samplesBeforeRejection += moveObjectsRetrySampleBoost;
                    newPoints = FindSpawnPoints();
                    
                    Debug.Log("Retry Shuffle on RandomPegField. Current Samples: " + samplesBeforeRejection);
                }

                //Reposition the pegs
                for (int i = 0; i < _pegs.Count; i++)
                {
                    // Copied into locals so each tween callback captures its own peg and point
                    // rather than the loop index.
                    Peg peg = _pegs[i];
                    Vector3 spawnPoint = newPoints[i];
                    // Shrinks the peg to zero and only moves and regrows it on completion, so the
                    // jump happens while it is invisible.
                    _pegs[i].transform.DOScale(Vector3.zero, moveTransformTime).onComplete = () => MovePegAndScale(peg, spawnPoint);
                }
                
                StartCoroutine(RequestPredictionUpdate());
            }
        }

        IEnumerator RequestPredictionUpdate()
        {
            // Waits for the shrink, the regrow tween and a small margin (e.g. 2 * 0.2 + 0.02 =
            // 0.42 seconds), so the prediction copy sees the pegs at their new positions.
            yield return new WaitForSeconds(2 * moveTransformTime + 0.02f);
            
            PredictionManager.RequestSimulationPegboardUpdate?.Invoke();
        }

        private void MovePegAndScale(Peg peg, Vector3 pos)
        {
            // pos is relative to the field, like the points from FindSpawnPoints.
            peg.transform.position = _bottomLeft + pos;
            peg.transform.DOScale(Vector3.one, moveTransformTime);
        }
        
        private List<Vector2> FindSpawnPoints()
        {
            // Fetched here too because this method can run before Start has cached the renderer.
            // With no renderer there is nothing to sample, and an empty list is returned.
            if (_spriteRenderer == null)
            {
                _spriteRenderer = GetComponent<SpriteRenderer>();
            }

            if (_spriteRenderer == null)
            {
                return new List<Vector2>();
            }
            
            //Define sample region
            Vector2 sampleRegionSize = _spriteRenderer.bounds.size;
            
            //We'll work in 2D for now, but this will have to be updated for more complex fields in the future
            float cellSize = spawnObjectRadius / Mathf.Sqrt(2);

            // A cell of side radius/√2 has a diagonal equal to the radius, so it can hold at most
            // one point. Each cell stores the accepted point's index plus one, with 0 meaning
            // empty. For a 4 by 2 sprite and radius 0.5, cellSize is about 0.354 and the grid is
            // 12 by 6.
            int[,] grid = new int[Mathf.CeilToInt(sampleRegionSize.x / cellSize), Mathf.CeilToInt(sampleRegionSize.y / cellSize)];
            List<Vector2> points = new List<Vector2>();
            List<Vector2> spawnPoints = new List<Vector2>();

            // Seeds the active list with the centre of the region; the seed itself is not added to
            // the returned points.
            spawnPoints.Add(sampleRegionSize/2);

            // The loop ends once every active point has been retired after failing
            // samplesBeforeRejection times in one pass.
            while (spawnPoints.Count > 0)
            {
                int spawnIndex = Random.Range(0, spawnPoints.Count);
                Vector2 spawnCentre = spawnPoints[spawnIndex];

                bool candidateAccepted = false;

                for (int i = 0; i < samplesBeforeRejection; i++)
                {
                    float angle = Random.value * Mathf.PI * 2;
                    Vector2 dir = new Vector2(Mathf.Sin(angle), Mathf.Cos(angle));

                    // Candidates fall in the ring between one and two radii from the chosen active
                    // point.
                    Vector2 candidate = spawnCentre + dir * Random.Range(spawnObjectRadius, 2 * spawnObjectRadius);

                    if (IsValid(candidate, sampleRegionSize, cellSize, points, grid))
                    {
                        points.Add(candidate);
                        // An accepted point becomes active too, and the chosen point stays active,
                        // so one accepted candidate per pass is enough.
                        spawnPoints.Add(candidate);
                        // Stores index plus one so the default 0 keeps meaning an empty cell.
                        grid[(int)(candidate.x / cellSize), (int)(candidate.y / cellSize)] = points.Count;
                        candidateAccepted = true;
                        break;
                    }
                }

                if (!candidateAccepted)
                {
                    // A point is retired only when none of its candidates was accepted in this
                    // pass.
                    spawnPoints.RemoveAt(spawnIndex);
                }
            }

            return points;
        }
        
        private bool IsValid(Vector2 candidatePoint, Vector2 sampleRegionSize, float cellSize, List<Vector2> points, int[,] grid)
        {
            // Candidates outside the sprite's rectangle are rejected outright.
            if (candidatePoint.x >= 0 && candidatePoint.x < sampleRegionSize.x && candidatePoint.y >= 0 && candidatePoint.y < sampleRegionSize.y)
            {
                int cellX = (int)(candidatePoint.x / cellSize);
                int cellY = (int)(candidatePoint.y / cellSize);

                // Any point within one radius lies at most two cells away on each axis, so only
                // the clamped 5 by 5 block of cells needs checking.
                int searchStartX = Mathf.Max(0, cellX - 2);
                // The end bounds are exclusive, so the scan covers cells from two before to two
                // after the candidate's cell on each axis.
                int searchEndX = Mathf.Min(cellX + 3, grid.GetLength(0));
                int searchStartY = Mathf.Max(0, cellY - 2);
                int searchEndY = Mathf.Min(cellY + 3, grid.GetLength(1));

                //Bruteforce check of all points
                for (int x = searchStartX; x < searchEndX; x++)
                {
                    for (int y = searchStartY; y < searchEndY; y++)
                    {
                        // Undoes the plus-one offset, so an empty cell gives -1.
                        int pointIndex = grid[x, y] - 1;

                        if (pointIndex != -1)
                        {
                            float sqrDistance = (candidatePoint - points[pointIndex]).sqrMagnitude;

                            // Squared distances avoid a square root; a neighbour strictly closer
                            // than the radius rejects the candidate.
                            if (sqrDistance < spawnObjectRadius * spawnObjectRadius)
                            {
                                return false;
                            }
                        }
                    }
                }
                
                return true;
            }

            return false;
        }

        /// <summary>
        /// Returns true when every peg reports disabled, including when the field has no pegs.
        /// </summary>
        public bool AreAllPegsClear()
        {
            foreach (Peg peg in _pegs)
            {
                if (!peg.IsDisabled())
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Only disabled pegs are reset, each with Reset(false).
        /// </summary>
        public void ResetAllPegs(bool resetBombs = false)
        {
            foreach (Peg peg in _pegs)
            {
                if (peg.IsDisabled())
                {
                    peg.Reset(false);
                }
            }
        }

        public bool ContainsPeg(Peg peg)
        {
            return _pegs.Contains(peg);
        }

        public void ConvertRandomPegToReset()
        {
            // Starts at a random index and wraps around, so each peg is tested once and the first
            // eligible one is chosen. With 5 pegs and start 3, the order is 3, 4, 0, 1, 2. With no
            // pegs, the loop does not run and only the warning is logged.
            int randomStartPoint = Random.Range(0, _pegs.Count);

            //Look through both sides from random point.
            for (int i = _pegs.Count; i > 0; i--)
            {
                Peg potentialPeg = _pegs[randomStartPoint];
                // A peg is eligible if it is active, can become a reset peg without slime, and is
                // not already a reset peg.
                if (!potentialPeg.IsDisabled() && potentialPeg.SupportsPegType(Peg.PegType.RESET, Peg.SlimeType.None) &&
                    potentialPeg.pegType != Peg.PegType.RESET)
                {
                    potentialPeg.ConvertPegToType(Peg.PegType.RESET);
                    return;
                }
                
                randomStartPoint++;
                if (randomStartPoint >= _pegs.Count)
                {
                    randomStartPoint = 0;
                }
            }
            
            Debug.LogWarning("RandomPegField->ConvertRandomPegToReset couldn't find a valid peg to convert!");
        }

        public Vector2 GetRandomPegPosition()
        {
            //Pick a random peg
            int randomStartPoint = Random.Range(0, _pegs.Count);
            
            //Work both ways around the array to find a valid peg
            for (int i = _pegs.Count; i > 0; i--)
            {
                Peg peg = _pegs[randomStartPoint];
                if (peg != null && !peg.IsDisabled())
                {
                    // Narrows the world position to a Vector2, dropping z.
                    return peg.transform.position;
                }
                
                randomStartPoint++;
                if (randomStartPoint >= _pegs.Count)
                {
                    randomStartPoint = 0;
                }
            }
            
            //No valid pegs found
            return Vector2.zero;
        }
    }
}
