/*
 * Resizes the cells of a GridLayoutGroup when it is enabled so the given number of columns or rows
 * fills the parent's rect, keeping the cell aspect ratio.
 */
using UnityEngine;
using UnityEngine.UI;

namespace DesertWars
{
    public partial class UIGridScaler : MonoBehaviour
    {
        [SerializeField] private GridLayoutGroup _grid;
        [SerializeField] private bool _useCustomConstraints;
        [SerializeField] private int _customColsConstraint;
        [SerializeField] private int _customRowsConstraint;
        private float aspectCell;

        private void OnEnable()
        {
            if (_grid == null)
            {
                _grid = GetComponent<GridLayoutGroup>();
            }

            if (_grid == null)
            {
                return;
            }

            // The aspect ratio is taken from the current cell size before it changes, so repeated
            // enables keep the same ratio.
            aspectCell = _grid.cellSize.x / _grid.cellSize.y;

            _grid.cellSize = !_useCustomConstraints ? GetNewCellSize(_grid.constraint, _grid.constraintCount) : GetCustomCellSize();
        }

        private Vector2 GetCustomCellSize()
        {
            Vector2 sizeCols = GetNewCellSize(GridLayoutGroup.Constraint.FixedColumnCount, _customColsConstraint);
            Vector2 sizeRows = GetNewCellSize(GridLayoutGroup.Constraint.FixedRowCount, _customRowsConstraint);

            // Takes the smaller value on each axis, so the cells fit both the column count and the
            // row count.
            return Vector2.Min(sizeCols, sizeRows);
        }

        private Vector2 GetNewCellSize(GridLayoutGroup.Constraint constraintType, int constraintCount)
        {
            Vector2 newSize = Vector2.zero;
            // Sizes come from the parent's rect, not from the grid's own rect.
            var rectTransform = transform.parent as RectTransform;

            if (constraintType == GridLayoutGroup.Constraint.FixedColumnCount)
            {
                // With a parent 500 wide, 3 columns, spacing 10 and padding 15 on each side: (500
                // - 20 - 30) / 3 = 150 wide, and with an aspect of 1.5 the cells are 100 high.
                newSize.x = (rectTransform.rect.width -
                                   (constraintCount - 1) * _grid.spacing.x -
                                   _grid.padding.left - _grid.padding.right) / constraintCount;

                newSize.y = newSize.x / aspectCell;
            }
            else if (constraintType == GridLayoutGroup.Constraint.FixedRowCount)
            {
                newSize.y = (rectTransform.rect.height -
                                   (constraintCount - 1) * _grid.spacing.y -
                                   _grid.padding.top - _grid.padding.bottom) / constraintCount;

                newSize.x = newSize.y * aspectCell;
            }
            else
            {
                // Flexible grids keep their current cell size.
                newSize.y = _grid.cellSize.y;
                newSize.x = _grid.cellSize.x;
            }

            return newSize;
        }
    }
}
