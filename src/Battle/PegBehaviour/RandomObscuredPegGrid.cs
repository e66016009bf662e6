/*
 * Fills the area of this object's sprite with a grid of cover objects, scatters pegs and bombs
 * randomly under them, and registers them with the BattleController. A revealed cell is coloured
 * by the highest-priority peg still hidden among its eight neighbours. A cell with no such
 * neighbour reveals every empty unrevealed neighbour, which repeats the process, so reveals spread
 * across connected empty regions. _pegGrid, _gridWidth and _gridHeight are used by all of this and
 * exist only once CreatePegs has run, which a dummy instance never does.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Battle.PegBehaviour
{
    public class RandomObscuredPegGrid : NonDummyPegboardBehaviour
    {
        [Header("Peg Spawning Details")]
        public Peg[] pegPrefabs;
        public int[] pegTypeCounts;
        public PegGridObscurer              pegGridObscurerPrefab;
        /// <summary>
        /// Indexed [x, y] from the bottom-left cell; stays null on dummy instances.
        /// </summary>
        private PegGridObscurer[,]          _pegGrid;

        [Header("Configuration")]
        public int numCollisionRetries = 3;
        private SpriteRenderer      _spriteRenderer;
        private Vector2             _bottomLeft;
        private int                 _gridWidth;
        private int                 _gridHeight;
        private float               _cellSize = 1;

        public Color adjacentRefreshColor       = Color.green;
        public Color adjacentRiggedColor        = Color.red;
        public Color adjacentCritColor          = Color.yellow;
        public Color adjacentBombColor          = Color.black;
        public Color adjacentPegColor           = Color.white;
        public Color nothingAdjacentColor       = Color.white;

        #region UNITY

        private void Start()
        {
            _spriteRenderer = GetComponent<SpriteRenderer>();
            // The sprite only defines the area to fill and is hidden once read.
            _spriteRenderer.enabled = false;

            // Cells are square, with the width of the cover prefab's box collider, and that width
            // sets both grid dimensions.
            _cellSize       = pegGridObscurerPrefab.GetComponentInChildren<BoxCollider2D>().size.x;

            if (!isDummy) CreatePegs();
        }

        #endregion

        #region GRID POPULATION

        private void CreatePegs()
        {
            // Bounds of 6 × 4 with cell size 1 give a 6 × 4 grid of 24 covers; sizes between whole
            // cells round to the nearest count.
            _gridWidth  = Mathf.RoundToInt(_spriteRenderer.bounds.size.x / _cellSize);
            _gridHeight = Mathf.RoundToInt (_spriteRenderer.bounds.size.y / _cellSize);

            _pegGrid    = new PegGridObscurer[_gridWidth, _gridHeight];
            // Subtracting half the bounds from the centre gives the bottom-left corner; the z part
            // is dropped on assignment to a Vector2.
            _bottomLeft = transform.position - _spriteRenderer.bounds.size * 0.5f;

            for (int x = 0; x < _gridWidth; x++)
            {
                for (int y = 0; y < _gridHeight; y++)
                {
                    // Covers sit at cell centres: cell (2, 1) with size 1 is at bottom-left +
                    // (2.5, 1.5).
                    var pegGridObscurer = Instantiate(pegGridObscurerPrefab, _bottomLeft + new Vector2(_cellSize / 2 + x * _cellSize, _cellSize / 2 + y * _cellSize), Quaternion.identity);
                    pegGridObscurer.transform.parent = transform;
                    pegGridObscurer.Init(this, x, y);
                    _pegGrid[x, y] = pegGridObscurer;
                }
            }

            List<Peg>   allPegs     = new List<Peg>();
            List<Bomb>  allBombs    = new List<Bomb>();

            for(int prefabIndex = 0; prefabIndex < pegPrefabs.Length; prefabIndex++)
            {
                // pegTypeCounts is read by the same index as pegPrefabs, so it needs at least as
                // many entries.
                for(int copyCount = 0; copyCount < pegTypeCounts[prefabIndex]; copyCount++)
                {
                    // Each copy gets numCollisionRetries random cells in which to find a free one.
                    // If every try lands on an occupied cell the copy is dropped, so on a crowded
                    // grid fewer pegs appear than requested, and with 0 retries none appear.
                    for(int retries = 0; retries < numCollisionRetries; retries++)
                    {
                        // The upper bounds are exclusive, so the indices stay inside the grid.
                        int randomX = UnityEngine.Random.Range(0, _gridWidth);
                        int randomY = UnityEngine.Random.Range(0, _gridHeight);
                        if(_pegGrid[randomX, randomY].assignedPeg == null)
                        {
                            Vector2 pegPos = _bottomLeft + new Vector2((randomX + 0.5f) * _cellSize, (randomY + 0.5f) * _cellSize);
                            var peg = Instantiate(pegPrefabs[prefabIndex], pegPos, Quaternion.identity);
                            peg.transform.parent = _pegGrid[randomX, randomY].transform;
                            // Bombs are kept apart because they go to the peg manager rather than
                            // to BattleController.AddPegs.
                            if (peg is Bomb)
                            {
                                allBombs.Add((Bomb)peg);
                            }
                            else
                            {
                                allPegs.Add(peg);
                            }
                            // Marks the cell as taken, which later tries and the neighbour scan
                            // rely on.
                            _pegGrid[randomX, randomY].assignedPeg = peg;
                            break;
                        }
                    }
                }
            }

            // Registration happens only while the game is playing and only if a BattleController
            // exists in the scene.
            if (Application.IsPlaying(gameObject))
            {
                BattleController bc = GameObject.FindObjectOfType<BattleController>();
                if (bc != null)
                {
                    bc.AddPegs(allPegs);
                    bc.pegManager.AddBombs(allBombs);
                }
            }
        }
        #endregion

        #region CELL REVEAL
        /// <summary>
        /// The numeric values are priorities: the neighbour scan keeps the largest, so Refresh
        /// outranks Crit, Rigged, Bomb and Peg.
        /// </summary>
        public enum CellPegType
        {
            None    = 0,
            Peg     = 1,
            Bomb    = 2,
            Rigged  = 3,
            Crit    = 4,
            Refresh = 5,
        }

        ///<summary>Handle color updates for all the neighbouring cells, updating with the highest priority found.</summary>
        public void HandlePoppedGridCell(PegGridObscurer cell, int x, int y, bool updateNeighbours = true)
        {
            // Only unrevealed neighbours count, so a peg whose cover is already open no longer
            // affects colours.
            CellPegType highestPriNeighbour = CellPegType.None;
            for (int i = -1; i < 2; i++)
            {
                int xTarget = x + i;
                if(xTarget >= 0 && xTarget < _gridWidth)
                {
                    for(int j = -1; j < 2; j++)
                    {
                        int yTarget = y + j;
                        if(yTarget >= 0 && yTarget < _gridHeight)
                        {
                            if(i == 0 && j == 0)
                            {
                                continue;
                            }
                            PegGridObscurer neighbour = _pegGrid[xTarget, yTarget];
                            if (neighbour.isRevealed)
                            {
                                // Revealed neighbours are recoloured one level deep; passing false
                                // stops them from recolouring their own neighbours in turn.
                                if (updateNeighbours)
                                {
                                    HandlePoppedGridCell(neighbour, xTarget, yTarget, false);
                                }
                            }
                            else
                            {
                                Peg pegToCheck = _pegGrid[xTarget, yTarget].assignedPeg;
                                // Peg types outside these four leave the priority unchanged. A
                                // regular peg and a rigged bomb nearby give max(1, 3) = Rigged.
                                if (pegToCheck != null && (pegToCheck.pegType == Peg.PegType.RESET || pegToCheck.pegType == Peg.PegType.CRIT || pegToCheck.pegType == Peg.PegType.BOMB || pegToCheck.pegType == Peg.PegType.REGULAR))
                                {
                                    switch (pegToCheck.pegType)
                                    {
                                        case Peg.PegType.RESET:
                                            highestPriNeighbour = (CellPegType)Mathf.Max((int)CellPegType.Refresh, (int)highestPriNeighbour);
                                            break;
                                        case Peg.PegType.CRIT:
                                            highestPriNeighbour = (CellPegType)Mathf.Max((int)CellPegType.Crit, (int)highestPriNeighbour);
                                            break;
                                        case Peg.PegType.REGULAR:
                                            highestPriNeighbour = (CellPegType)Mathf.Max((int)CellPegType.Peg, (int)highestPriNeighbour);
                                            break;
                                        case Peg.PegType.BOMB:
                                            Bomb asBomb = (Bomb)pegToCheck;
                                            CellPegType bombType = asBomb.isRigged ? CellPegType.Rigged : CellPegType.Bomb;
                                            highestPriNeighbour = (CellPegType)Mathf.Max((int)bombType, (int)highestPriNeighbour);
                                            break;
                                        default:
                                            break;
                                    }
                                }
                            }
                        }
                    }
                }
            }

            // With no priority neighbour, the empty covers around are revealed. Each RevealCell
            // calls back into this method for its own cell, so the reveal spreads recursively
            // until cells bordering pegs stop it. Covers holding a peg are never opened here.
            if (highestPriNeighbour == CellPegType.None)
            {
                for (int i = -1; i < 2; i++)
                {
                    int xTarget = x + i;
                    if (xTarget >= 0 && xTarget < _gridWidth)
                    {
                        for (int j = -1; j < 2; j++)
                        {
                            int yTarget = y + j;
                            if (yTarget >= 0 && yTarget < _gridHeight)
                            {
                                if (xTarget == x && yTarget == y)
                                {
                                    continue;
                                }
                                PegGridObscurer neighbour = _pegGrid[xTarget, yTarget];
                                if (!neighbour.isRevealed && neighbour.assignedPeg == null)
                                {
                                    neighbour.RevealCell();
                                }
                            }
                        }
                    }
                }

            }

            // Recolouring comes last, after any cascade, and the cover ignores it if it is not yet
            // revealed.
            RecolourGridCell(cell, highestPriNeighbour);
        }

        ///<summary>Re-evaluates whether to paint the revealed background cell based on adjacent pegs.</summary>
        private void RecolourGridCell(PegGridObscurer cell, CellPegType highestPriNeighbour)
        {
            cell.SetRevealedCellColour(highestPriNeighbour, GetColorForGridCell(highestPriNeighbour));
        }

        ///<summary>Returns the correct color for a cellType</summary>
        private Color GetColorForGridCell(CellPegType cellType)
        {
            switch (cellType)
            {
                case CellPegType.Refresh:
                    return adjacentRefreshColor;
                case CellPegType.Rigged:
                    return adjacentRiggedColor;
                case CellPegType.Crit:
                    return adjacentCritColor;
                case CellPegType.Bomb:
                    return adjacentBombColor;
                case CellPegType.Peg:
                    return adjacentPegColor;
                case CellPegType.None:
                    return nothingAdjacentColor;
                // Values outside the enum fall back to white.
                default:
                    return Color.white;
            }
        }

        ///<summary>Method to tell all cells in our grid to recheck themselves. Useful when a peg can change its own type</summary>
        public void RecheckAllCellsOfPegType(CellPegType cellPegType)
        {
            for(int x = 0; x < _gridWidth; x++)
            {
                for(int y = 0; y < _gridHeight; y++)
                {
                    // Only revealed cells whose stored type equals the given one are recomputed,
                    // each without updating its neighbours.
                    if (_pegGrid[x, y].isRevealed && _pegGrid[x, y].revealedPegType == cellPegType)
                    {
                        HandlePoppedGridCell(_pegGrid[x, y], x, y, false);
                    }
                }
            }
        }
        #endregion

    }
}
