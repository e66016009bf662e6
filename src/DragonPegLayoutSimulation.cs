/*
 * Generates a random peg layout by running a falling-sand simulation on a cell grid, then places a
 * peg prefab on each occupied cell. Start (skipped for dummies) or the editor button calls
 * SimulateSandPegs, which clears old children, builds an empty grid, creates spawners, runs
 * simulationFrames frames and finally instantiates prefabs. In each frame the spawners first drop
 * pegs into their own cells if free, and then every peg tries to fall straight down and, failing
 * that, diagonally. The grid, the fixed obstacle cells and the spawner list are shared fields, and
 * spawners must exist before any frame runs because SpawnSandPegs reads _currentSpawners.
 */
using System.Collections.Generic;
using Battle.PegBehaviour;
using MoreMountains.Tools;
using NaughtyAttributes;
using UnityEngine;

public class DragonPegLayoutSimulation : NonDummyPegboardBehaviour
{
    public GameObject pegPrefab;

    /// <summary>
    /// The target total is drawn uniformly from avg minus variance to avg plus variance inclusive,
    /// so 250 and 30 give 220 to 280.
    /// </summary>
    public int totalPegCountAvg = 250;
    public int totalPegCountVarience = 30;
    /// <summary>
    /// Each frame is one spawn pass plus one fall pass; spawns still pending after the last frame
    /// are never placed.
    /// </summary>
    public int simulationFrames = 300;

    [Header("Board Params")]
    public Vector2 gridBottomLeft = new Vector2(-0.5f, -0.5f);
    /// <summary>
    /// Both components are inclusive maximum indices, so the default grid is 30 columns (x 0..29)
    /// by 21 rows (y 0..20); row gridMaxSize.y is the top row where random spawners sit.
    /// </summary>
    public Vector2Int gridMaxSize = new Vector2Int(29, 20);

    /// <summary>
    /// Cell (x, y) is placed at gridBottomLeft + spacing * (x, y); with defaults, cell (29, 20)
    /// lands at (15.8125, 10.75) in local space.
    /// </summary>
    public float distanceBetweenPegs = 0.5625f;

    [Header("Spawner Params")]
    [SerializeField]
    public List<Vector2Int> guarenteedSpawnerGridLocations = new List<Vector2Int>();
    
    /// <summary>
    /// This bonus is taken out of the total before the even split and then added back only to
    /// guaranteed spawners.
    /// </summary>
    [Tooltip("How much more pegs the middle spawners will spawn compared to the randomly generated spawners.")]
    public int extraSpawnsForPerGuarenteedSpawner = 30;

    // Amount a spawner's spawn amount can vary by up-and-down
    public int spawnAmountVarience = 20;

    /// <summary>
    /// Inclusive bounds for how many random top-row spawners are created.
    /// </summary>
    public int minExtraSpawners = 3;
    public int maxExtraSpawners = 5;

    /// <summary>
    /// The lower bound is inclusive and the upper is exclusive, so the defaults allow columns 4 to
    /// 22.
    /// </summary>
    public int minSpawerX = 4;
    public int maxSpawerX = 23;
    /// <summary>
    /// Columns within this distance of a chosen column are removed from the candidates; 1 blocks
    /// the column itself and both neighbours.
    /// </summary>
    public int minXDistanceBetweenSpawners = 1;

    /// <summary>
    /// Candidate columns within this distance of each guaranteed spawner's x are removed, whatever
    /// that spawner's row.
    /// </summary>
    public int minXDistanceFromGuarenteedSpawners = 2;

    /// <summary>
    /// Inclusive bounds; with both at 1 a spawner emits on every frame its cell is free.
    /// </summary>
    public int minSpawnerFramesPerSpawn = 1;
    public int maxSpawnerFramesPerSpawn = 1;

    private class SandPegSpawner
    {
        public Vector2Int gridPosition;
        public int framesPerSpawn;
        public int framesUntilNextSpawn;
        public int totalSpawns;
        public int spawnsLeft;

        public SandPegSpawner(Vector2Int gridPosition, int framesPerSpawn, int totalSpawns)
        {
            this.gridPosition = gridPosition;
            this.framesPerSpawn = framesPerSpawn;
            this.framesUntilNextSpawn = framesPerSpawn;
            this.totalSpawns = totalSpawns;
            this.spawnsLeft = totalSpawns;
        }

        /// <summary>
        /// Returns true on the call that reaches zero, then reloads the countdown; with
        /// framesPerSpawn 2 the first call goes 2 to 1 (false) and the second goes to 0 (true).
        /// Nothing happens once spawnsLeft reaches 0, or if totalSpawns started at zero or below.
        /// SpawnSandPegs only calls this when the cell is free, so frames with a blocked cell do
        /// not advance the countdown.
        /// </summary>
        public bool TrySpawn()
        {
            if (spawnsLeft > 0)
            {
                if (--framesUntilNextSpawn <= 0)
                {
                    framesUntilNextSpawn = framesPerSpawn;
                    spawnsLeft--;

                    return true;
                }
            }

            return false;
        }
    }

    private class SandPeg
    {
        /// <summary>
        /// Must match the cell that holds this peg; SwapGridCells keeps the two in step.
        /// </summary>
        public Vector2Int gridPosition;
        public bool simulatedThisFrame;

        public SandPeg(Vector2Int gridPosition)
        {
            this.gridPosition = gridPosition;
            this.simulatedThisFrame = false;
        }
    }

    /// <summary>
    /// Fixed cells in rows 0 to 3 that SandPegAtGridPosition reports as occupied, so pegs never
    /// enter them. Lookups are a linear Contains scan on every check.
    /// </summary>
    private List<Vector2Int> _obsticals = new List<Vector2Int>()
    {
        new Vector2Int(3, 0),
        new Vector2Int(4, 0),
        new Vector2Int(10, 0),
        new Vector2Int(17, 0),
        new Vector2Int(23, 0),
        new Vector2Int(24, 0),

        new Vector2Int(3, 1),
        new Vector2Int(4, 1),
        new Vector2Int(10, 1),
        new Vector2Int(17, 1),
        new Vector2Int(23, 1),
        new Vector2Int(24, 1),

        new Vector2Int(3, 2),
        new Vector2Int(4, 2),
        new Vector2Int(9, 2),
        new Vector2Int(10, 2),
        new Vector2Int(11, 2),
        new Vector2Int(16, 2),
        new Vector2Int(17, 2),
        new Vector2Int(18, 2),
        new Vector2Int(23, 2),
        new Vector2Int(24, 2),

        new Vector2Int(3, 3),
        new Vector2Int(4, 3),
        new Vector2Int(9, 3),
        new Vector2Int(10, 3),
        new Vector2Int(11, 3),
        new Vector2Int(16, 3),
        new Vector2Int(17, 3),
        new Vector2Int(18, 3),
        new Vector2Int(23, 3),
        new Vector2Int(24, 3),
    };

    private List<SandPegSpawner> _currentSpawners;

    /// <summary>
    /// Indexed [y][x], with null meaning an empty cell.
    /// </summary>
    private List<List<SandPeg>> _grid;

    private void Start()
    {
        if (isDummy)
        {
            return;
        }

        SimulateSandPegs();
    }

    private void SimulateSandPegs()
    {
        // Removes children from earlier runs so regenerating in the editor does not stack layouts.
        transform.MMDestroyAllChildren();

        _grid = new List<List<SandPeg>>();

        // Uses <= because gridMaxSize holds maximum indices, not counts.
        for (int y = 0; y <= gridMaxSize.y; y++)
        {
            _grid.Add(new List<SandPeg>());
            for (int x = 0; x <= gridMaxSize.x; x++)
            {
                _grid[y].Add(null);
            }
        }

        // Create all spawners at random spots at the top of the screen.
        CreateSandPegSpawners();

        for (int i = 0; i < simulationFrames; i++)
        {
            SimulateSandPegFrame();
        }

        SpawnPegPrefabs();
    }

    private void SimulateSandPegFrame()
    {
        SpawnSandPegs();
        SimulateGrid();
    }

    /// <summary>
    /// A spawner whose cell is occupied, outside the grid or on an obstacle is skipped, because
    /// SandPegAtGridPosition reports all three as taken; this also keeps _grid from being indexed
    /// out of range.
    /// </summary>
    private void SpawnSandPegs()
    {
        for (int i = 0; i < _currentSpawners.Count; i++)
        {
            // Cant spawn a peg if the tile is already taken
            if (!SandPegAtGridPosition(_currentSpawners[i].gridPosition))
            {
                if (_currentSpawners[i].TrySpawn())
                {
                    _grid[_currentSpawners[i].gridPosition.y][_currentSpawners[i].gridPosition.x] = new SandPeg(_currentSpawners[i].gridPosition);
                }
            } 
        }
    }

    /// <summary>
    /// The reset pass and the move pass each visit every cell. Rows are scanned bottom-up and every
    /// move goes one row down into a row already visited, so each peg moves at most one cell per
    /// frame. A peg spawned earlier in the same frame falls in this pass.
    /// </summary>
    private void SimulateGrid()
    {
        // 1. Set simulated this frame to false
        for (int y = 0; y <= gridMaxSize.y; y++)
        {
            for (int x = 0; x <= gridMaxSize.x; x++)
            {
                SandPeg sandPeg = _grid[y][x];
                if (sandPeg != null)
                {
                    sandPeg.simulatedThisFrame = false;
                }
            }
        }

        // 2. Simulate
        for (int y = 0; y <= gridMaxSize.y; y++)
        {
            for (int x = 0; x <= gridMaxSize.x; x++)
            {
                SandPeg sandPeg = _grid[y][x];
                if (sandPeg != null)
                {
                    SimulateSandPeg(sandPeg);
                }
            }
        }
    }

    /// <summary>
    /// Moves the peg at most one cell, trying down first, then the two lower diagonals, and leaves
    /// it in place when all three are blocked.
    /// </summary>
    private void SimulateSandPeg(SandPeg sandPeg)
    {
        sandPeg.simulatedThisFrame = true;

        // 1. Try to go down
        Vector2Int downPos = sandPeg.gridPosition + Vector2Int.down;

        // Below row 0 counts as occupied, so pegs on the bottom row stop there.
        if (!SandPegAtGridPosition(downPos))
        {
            // Snowball went down, we are done.
            SwapGridCells(sandPeg.gridPosition, downPos);
            return;
        }

        // 2. Try to go diagonally down
        Vector2Int leftPos = sandPeg.gridPosition + new Vector2Int(-1, -1);
        Vector2Int rightPos = sandPeg.gridPosition + new Vector2Int(1, -1);

        // Only the diagonal target cell is tested, not the cell beside the peg, so a peg can slip
        // between two side-by-side neighbours.
        bool canGoLeft = !SandPegAtGridPosition(leftPos);
        bool canGoRight = !SandPegAtGridPosition(rightPos);

        if (canGoLeft && canGoRight)
        {
            // Snowball can go left or right, choose randomly
            if (Random.Range(0f, 1f) < 0.5f)
            {
                SwapGridCells(sandPeg.gridPosition, leftPos);
            }
            else
            {
                SwapGridCells(sandPeg.gridPosition, rightPos);
            }
        }
        else if (canGoLeft)
        {
            SwapGridCells(sandPeg.gridPosition, leftPos);
        }
        else if (canGoRight)
        {
            SwapGridCells(sandPeg.gridPosition, rightPos);
        }

        return;

        // Snowball couldnt be simulated further.
    }

    /// <summary>
    /// Treats out-of-grid cells and obstacles as occupied, so callers get a single blocked test and
    /// never index outside _grid.
    /// </summary>
    private bool SandPegAtGridPosition(Vector2Int gridPos)
    {
        if (gridPos.x < 0 || gridPos.x > gridMaxSize.x || gridPos.y < 0 || gridPos.y > gridMaxSize.y)
        {
            return true;
        }

        if (_obsticals.Contains(gridPos))
        {
            return true;
        }

        return _grid[gridPos.y][gridPos.x] != null;
    }

    /// <summary>
    /// Callers only move into empty cells, so sandPeg2 is null there; the swap also rewrites
    /// gridPosition so it keeps matching the cell.
    /// </summary>
    private void SwapGridCells(Vector2Int cell1, Vector2Int cell2)
    {
        SandPeg sandPeg1 = _grid[cell1.y][cell1.x];
        SandPeg sandPeg2 = _grid[cell2.y][cell2.x];

        _grid[cell2.y][cell2.x] = sandPeg1;
        _grid[cell1.y][cell1.x] = sandPeg2;

        if (sandPeg1 != null)
        {
            sandPeg1.gridPosition = new Vector2Int(cell2.x, cell2.y);
        }
        if (sandPeg2 != null)
        {
            sandPeg2.gridPosition = new Vector2Int(cell1.x, cell1.y);
        }
    }

    /// <summary>
    /// Splits a random total peg count across guaranteed and random spawners. For example, with 1
    /// guaranteed spawner, 4 random spawners and a total of 250: pegsPerSpawner = round((250 - 30)
    /// / 5) = 44. The guaranteed spawner gets 44 + 30 + v0 and each random one gets 44 + vi. The
    /// variances sum to 0, so the sum is 250.
    /// </summary>
    private void CreateSandPegSpawners()
    {
        List<SandPegSpawner> spawners = new List<SandPegSpawner>();

        int numRandomSpawners = Random.Range(minExtraSpawners, maxExtraSpawners + 1);
        int totalSpawners = numRandomSpawners + guarenteedSpawnerGridLocations.Count;

        int totalPegCount = Random.Range(totalPegCountAvg - totalPegCountVarience, totalPegCountAvg + totalPegCountVarience + 1);

        // Rounding makes the real sum differ from totalPegCount by up to half a peg per spawner.
        int pegsPerSpawner = Mathf.RoundToInt((totalPegCount - extraSpawnsForPerGuarenteedSpawner * guarenteedSpawnerGridLocations.Count) / (float)totalSpawners);

        List<int> varencePerSpawner = new List<int>();
        int totalVarence = 0;

        // Draws one variance for each spawner except the last. The last entry cancels their sum,
        // so it can reach (totalSpawners - 1) * spawnAmountVarience in size, for example -80 after
        // four draws of +20, and a spawner's total can then be zero or negative.
        for (int i = 0; i < totalSpawners - 1; i++)
        {
            int varence = Random.Range(-spawnAmountVarience, spawnAmountVarience + 1);
            varencePerSpawner.Add(varence);
            totalVarence += varence;
        }

        // Ensures the total amount of pegs spawned will be the target range.
        varencePerSpawner.Add(-totalVarence);

        // There should always be a spawner in the middle, so only focus on spawners on the sides of the board.
        List<int> possibleXPositions = new List<int>();
        // Candidate columns for random spawners, from minSpawerX up to but not including
        // maxSpawerX.
        for (int x = minSpawerX; x < maxSpawerX; x++)
        {
            possibleXPositions.Add(x);
        }

        int currentVarence = 0;

        // Spawners in the center
        foreach (Vector2Int gridStart in guarenteedSpawnerGridLocations)
        {
            int framesPerSpawn = Random.Range(minSpawnerFramesPerSpawn, maxSpawnerFramesPerSpawn + 1);

            int totalSpawns = pegsPerSpawner + extraSpawnsForPerGuarenteedSpawner + varencePerSpawner[currentVarence]; 
            currentVarence++;

            SandPegSpawner newSpawner = new SandPegSpawner(gridStart, framesPerSpawn, totalSpawns);

            spawners.Add(newSpawner);


            // Block out the stuff around the guarenteed spawners
            RemoveRangeFromList(possibleXPositions, gridStart.x, minXDistanceFromGuarenteedSpawners);
        }


        // Rest of the random spawners
        for (int i = 0; i < numRandomSpawners; i++)
        {
            if (possibleXPositions.Count <= 0)
            {
                Debug.LogWarning("Not enough space for all the SandPegSpawners. We will be short " + (numRandomSpawners - i) +" spawners this time. (About " + ((numRandomSpawners - i) * pegsPerSpawner) + " less pegs)");
                break;
            }

            // The integer Random.Range excludes its maximum, so any index in the list can be
            // picked.
            int startXIndex = Random.Range(0, possibleXPositions.Count);

            int startX = possibleXPositions[startXIndex];
            int framesPerSpawn = Random.Range(minSpawnerFramesPerSpawn, maxSpawnerFramesPerSpawn + 1);

            int totalSpawns = pegsPerSpawner + varencePerSpawner[currentVarence]; 
            currentVarence++;

            SandPegSpawner newSpawner = new SandPegSpawner(new Vector2Int(startX, gridMaxSize.y), framesPerSpawn, totalSpawns);

            spawners.Add(newSpawner);

            // Dont want spawners to be next to each other
            RemoveRangeFromList(possibleXPositions, startX, minXDistanceBetweenSpawners);
        }

        _currentSpawners = spawners;
    }

    /// <summary>
    /// Removes values, not indices, from centerIndex - range to centerIndex + range; center 10 with
    /// range 2 removes 8 to 12 where present. Each value is added once, so one Remove per value is
    /// enough.
    /// </summary>
    private void RemoveRangeFromList(List<int> list, int centerIndex, int range)
    {
        for (int offset = centerIndex - range; offset <= centerIndex + range; offset++)
        {
            if (list.Contains(offset))
            {
                list.Remove(offset);
            }
        }
    }

    
    /// <summary>
    /// Converts each occupied cell to a local position with the same spacing formula used by the
    /// gizmos, parenting the instance under this transform. Only in play mode are the collected Peg
    /// components handed to the BattleController found on the GameController-tagged object, if one
    /// exists.
    /// </summary>
    private void SpawnPegPrefabs()
    {
        List<Peg> pegScripts = new List<Peg>();
        for (int y = 0; y <= gridMaxSize.y; y++)
        {
            for (int x = 0; x <= gridMaxSize.x; x++)
            {
                Vector2 pegPos = gridBottomLeft + new Vector2(distanceBetweenPegs * x, distanceBetweenPegs * y);
                SandPeg peg = _grid[y][x];
                if (peg != null)
                {
                    GameObject pegGo = Instantiate(pegPrefab, transform);
                    pegGo.transform.parent = transform;

                    pegGo.transform.localPosition = pegPos;
                    pegScripts.Add(pegGo.GetComponent<Peg>());
                }
            }
        }

        if (Application.IsPlaying(this.gameObject))
        {
            BattleController battleController = GameObject.FindWithTag("GameController")?.GetComponent<BattleController>();

            if (battleController != null)
            {
                battleController.AddPegs(pegScripts);
            }
        }
    }

    /// <summary>
    /// Red spheres mark the four grid corners, green spheres mark the guaranteed spawners, and
    /// light green spheres mark the random-spawner column bounds on the top row. The max marker
    /// sits on maxSpawerX, one column past the last candidate, because that bound is exclusive.
    /// </summary>
    private void OnDrawGizmos()
    {
        if (!enabled)
        {
            return;
        }

        Vector2 bottomLeftLocalPosition = gridBottomLeft;

        Gizmos.color = Color.red;
        Gizmos.DrawSphere((Vector2)this.gameObject.transform.position + bottomLeftLocalPosition, 0.25f);
        Gizmos.DrawSphere((Vector2)this.gameObject.transform.position + bottomLeftLocalPosition 
            + new Vector2(distanceBetweenPegs * gridMaxSize.x, 0), 0.25f);
        Gizmos.DrawSphere((Vector2)this.gameObject.transform.position + bottomLeftLocalPosition
            + new Vector2(0, distanceBetweenPegs * gridMaxSize.y), 0.25f);
        Gizmos.DrawSphere((Vector2)this.gameObject.transform.position + bottomLeftLocalPosition
            + new Vector2(distanceBetweenPegs * gridMaxSize.x, distanceBetweenPegs * gridMaxSize.y), 0.25f);

        Gizmos.color = Color.green;

        foreach (Vector2Int gridStart in guarenteedSpawnerGridLocations)
        {
            Vector2 gridStartPos = (Vector2)gridStart;

            Gizmos.DrawSphere((Vector2)this.gameObject.transform.position + bottomLeftLocalPosition
                + new Vector2(distanceBetweenPegs * gridStartPos.x, distanceBetweenPegs * gridStartPos.y), 0.25f);
        }

        Gizmos.color = new Color(0.2f, 1, 0.2f);

        Gizmos.DrawSphere((Vector2)this.gameObject.transform.position + bottomLeftLocalPosition
            + new Vector2(distanceBetweenPegs * minSpawerX, distanceBetweenPegs * gridMaxSize.y), 0.25f);
        Gizmos.DrawSphere((Vector2)this.gameObject.transform.position + bottomLeftLocalPosition
            + new Vector2(distanceBetweenPegs * maxSpawerX, distanceBetweenPegs * gridMaxSize.y), 0.25f);
    }

    /// <summary>
    /// Runs the full generation from the inspector; in edit mode Application.IsPlaying is false, so
    /// the pegs are not registered with a BattleController.
    /// </summary>
    [Button]
    private void SpawnPegsForEditor()
    {
        SimulateSandPegs();
    }

    [Button]
    private void ClearEditorPegs()
    {
        transform.MMDestroyAllChildren();
    }
}
