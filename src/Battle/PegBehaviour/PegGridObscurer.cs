/*
 * Covers one cell of the obscured grid: a non-dummy ball hitting it is passed to the cell's
 * assigned peg, if any, and then the cell is revealed. Revealing disables the collider, swaps in
 * the background sprite and hands the cell back to the owning grid, which picks its colour from
 * neighbouring pegs and passes it back through SetRevealedCellColour. Init must run before any
 * reveal, because the grid and the coordinates come only from it.
 */
using Battle.Pachinko.Obstacles;
using UnityEngine;

namespace Battle.PegBehaviour
{
    public class PegGridObscurer : MonoBehaviour
    {
        public Sprite backgroundSprite;
        public Peg assignedPeg;

        private Collider2D _collider;
        private SpriteRenderer _renderer;
        private RandomObscuredPegGrid _pegGrid;
        private int _x;
        private int _y;
        private bool _isRevealed;

        private RandomObscuredPegGrid.CellPegType _revealedPegType;

        public RandomObscuredPegGrid.CellPegType revealedPegType => _revealedPegType;
        public bool         isRevealed      => _isRevealed;

        private void Awake()
        {
            _collider  = GetComponent<Collider2D>();
            _renderer  = GetComponent<SpriteRenderer>();
        }

        public void Init(RandomObscuredPegGrid grid, int x, int y)
        {
            _pegGrid = grid;
            _x       = x;
            _y       = y;
        }

        private void OnCollisionEnter2D(Collision2D collision)
        {
            var ball = collision.collider.GetComponent<PachinkoBall>();
            // Dummy balls are ignored entirely, so they neither hit the peg nor reveal the cell.
            if (ball == null || ball.IsDummy) return;

            if (assignedPeg) assignedPeg.DoPegCollision(collision.collider.GetComponent<PachinkoBall>(), Peg.CollisionType.COLLIDER);
            RevealCell();
        }

        public void RevealCell()
        {
            // Set before the grid is notified so that its cascade of reveals treats this cell as
            // done and does not reveal it again.
            _isRevealed        = true;
            _collider.enabled  = false;
            _renderer.sprite   = backgroundSprite;
            _renderer.sortingLayerID = SortingLayer.NameToID("PegBoardBg");
            _renderer.sortingOrder = 5;

            _pegGrid.HandlePoppedGridCell(this, _x, _y);
        }

        public void SetRevealedCellColour(RandomObscuredPegGrid.CellPegType pegType, Color color)
        {
            // Unrevealed cells keep their sprite; the stored type is what RecheckAllCellsOfPegType
            // matches on later.
            if (!_isRevealed) return;
            _revealedPegType = pegType;
            _renderer.color  = color;
        }

        public void PegTypeChanged(Peg.PegType pegType)
        {
            if (pegType == Peg.PegType.RESET)
            {
                _pegGrid.RecheckAllCellsOfPegType(RandomObscuredPegGrid.CellPegType.Refresh);
            }
            else if (pegType == Peg.PegType.CRIT)
            {
                _pegGrid.RecheckAllCellsOfPegType(RandomObscuredPegGrid.CellPegType.Crit);
            }

            _pegGrid.HandlePoppedGridCell(this, _x, _y);
        }
    }
}
