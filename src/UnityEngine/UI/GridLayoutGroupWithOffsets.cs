/*
 * Grid layout for UI children. It works out the grid's minimum and preferred size from cell size,
 * spacing, padding and a column or row constraint. It then places each child in a cell, starting
 * from the chosen corner along the chosen axis. With m_offsetHorizontal set, children alternate
 * between full rows and rows of one fewer cell shifted right by half a cell, giving a staggered
 * pattern. Unity runs the horizontal input and setting passes before the vertical ones; sizes are
 * set in the horizontal pass and all positions in the vertical one.
 */
using System;

namespace UnityEngine.UI
{
    [AddComponentMenu("Layout/Grid Layout Group With Offset")]
    public class GridLayoutGroupWithOffsets : LayoutGroup
    {
        public enum Corner
        {
            UpperLeft = 0,
            UpperRight,
            LowerLeft,
            LowerRight
        }
        public enum Axis
        {
            Horizontal = 0,
            Vertical
        }
        public enum Constraint
        {
            Flexible = 0,
            FixedColumnCount,
            FixedRowCount
        }
        [SerializeField] protected Corner m_StartCorner = Corner.UpperLeft;
        [SerializeField] protected Axis m_StartAxis = Axis.Horizontal;
        [SerializeField] protected Vector2 m_CellSize = new Vector2(100f, 100f);
        [SerializeField] protected Vector2 m_Spacing = Vector2.zero;
        [SerializeField] protected Constraint m_Constraint = Constraint.Flexible;
        [SerializeField] protected int m_ConstraintCount = 2;
        /// <summary>
        /// When true, placement ignores startCorner and startAxis and uses the staggered rows built
        /// in SetCellsAlongAxis.
        /// </summary>
        [SerializeField] protected bool m_offsetHorizontal = false;

        protected GridLayoutGroupWithOffsets()
        {}

        public Corner startCorner { get { return m_StartCorner; } set { SetProperty(ref m_StartCorner, value); } }
        public Axis startAxis { get { return m_StartAxis; } set { SetProperty(ref m_StartAxis, value); } }
        public Vector2 cellSize { get { return m_CellSize; } set { SetProperty(ref m_CellSize, value); } }
        public Vector2 spacing { get { return m_Spacing; } set { SetProperty(ref m_Spacing, value); } }
        public Constraint constraint { get { return m_Constraint; } set { SetProperty(ref m_Constraint, value); } }
        /// <summary>
        /// Values below 1 are raised to 1, so the divisions by this count do not divide by zero.
        /// </summary>
        public int constraintCount { get { return m_ConstraintCount; } set { SetProperty(ref m_ConstraintCount, Mathf.Max(1, value)); } }

        public override void CalculateLayoutInputHorizontal()
        {
            base.CalculateLayoutInputHorizontal();

            int minColumns = 0;
            int preferredColumns = 0;
            if (m_Constraint == Constraint.FixedColumnCount)
            {
                minColumns = preferredColumns = m_ConstraintCount;
            }
            else if (m_Constraint == Constraint.FixedRowCount)
            {
                // Subtracting 0.001 stops an exact division from rounding up on float error: 6
                // children in 3 rows gives 1.999, so 2 columns, while 7 gives 2.332, so 3.
                minColumns = preferredColumns = Mathf.CeilToInt(rectChildren.Count / (float)m_ConstraintCount - 0.001f);
            }
            else
            {
                minColumns = 1;
                // Flexible grids prefer a roughly square shape, so 10 children give ceil(sqrt 10)
                // = 4 columns, with a minimum of one.
                preferredColumns = Mathf.CeilToInt(Mathf.Sqrt(rectChildren.Count));
            }

            // n columns take n cells and n-1 gaps: 3 columns of 100 with spacing 10 and no padding
            // need 320.
            SetLayoutInputForAxis(
                padding.horizontal + (cellSize.x + spacing.x) * minColumns - spacing.x,
                padding.horizontal + (cellSize.x + spacing.x) * preferredColumns - spacing.x,
                -1, 0);
        }

        public override void CalculateLayoutInputVertical()
        {
            int minRows = 0;
            if (m_Constraint == Constraint.FixedColumnCount)
            {
                minRows = Mathf.CeilToInt(rectChildren.Count / (float)m_ConstraintCount - 0.001f);
            }
            else if (m_Constraint == Constraint.FixedRowCount)
            {
                minRows = m_ConstraintCount;
            }
            else
            {
                float width = rectTransform.rect.size.x;
                // Counts how many columns fit the width already settled; spacing is added back
                // because the last cell has no gap after it. Width 350, cell 100 and spacing 10
                // give 360.001/110 = 3.27, so 3 columns.
                int cellCountX = Mathf.Max(1, Mathf.FloorToInt((width - padding.horizontal + spacing.x + 0.001f) / (cellSize.x + spacing.x)));
                minRows = Mathf.CeilToInt(rectChildren.Count / (float)cellCountX);
            }

            float minSpace = padding.vertical + (cellSize.y + spacing.y) * minRows - spacing.y;
            SetLayoutInputForAxis(minSpace, minSpace, -1, 1);
        }

        public override void SetLayoutHorizontal()
        {
            SetCellsAlongAxis(0);
        }

        public override void SetLayoutVertical()
        {
            SetCellsAlongAxis(1);
        }

        private void SetCellsAlongAxis(int axis)
        {
            // Normally a Layout Controller should only set horizontal values when invoked for the horizontal axis
            // and only vertical values when invoked for the vertical axis.
            // However, in this case we set both the horizontal and vertical position when invoked for the vertical axis.
            // Since we only set the horizontal position and not the size, it shouldn't affect children's layout,
            // and thus shouldn't break the rule that all horizontal layout must be calculated before all vertical layout.

            if (axis == 0)
            {
                // Only set the sizes when invoked for horizontal axis, not the positions.
                for (int i = 0; i < rectChildren.Count; i++)
                {
                    RectTransform rect = rectChildren[i];
                    
                    // Registering with the tracker marks these properties as driven by this
                    // layout, so they are not edited by hand in the inspector.
                    m_Tracker.Add(this, rect,
                        DrivenTransformProperties.Anchors |
                        DrivenTransformProperties.AnchoredPosition |
                        DrivenTransformProperties.SizeDelta);

                    // Anchoring every child to the parent's top-left corner lets positions be
                    // measured from there.
                    rect.anchorMin = Vector2.up;
                    rect.anchorMax = Vector2.up;
                    rect.sizeDelta = cellSize;
                }

                return;
            }

            float width = rectTransform.rect.size.x;
            float height = rectTransform.rect.size.y;
            int cellCountX = 1;
            int cellCountY = 1;
            if (m_Constraint == Constraint.FixedColumnCount)
            {
                cellCountX = m_ConstraintCount;
                cellCountY = Mathf.CeilToInt(rectChildren.Count / (float)cellCountX - 0.001f);
            }
            else if (m_Constraint == Constraint.FixedRowCount)
            {
                cellCountY = m_ConstraintCount;
                cellCountX = Mathf.CeilToInt(rectChildren.Count / (float)cellCountY - 0.001f);
            }
            else
            {
                // A step that is zero or negative would break the division, so the count is
                // treated as unlimited.
                if (cellSize.x + spacing.x <= 0)
                    cellCountX = int.MaxValue;
                else
                    cellCountX = Mathf.Max(1, Mathf.FloorToInt((width - padding.horizontal + spacing.x + 0.001f) / (cellSize.x + spacing.x)));

                if (cellSize.y + spacing.y <= 0)
                    cellCountY = int.MaxValue;
                else
                    cellCountY = Mathf.Max(1, Mathf.FloorToInt((height - padding.vertical + spacing.y + 0.001f) / (cellSize.y + spacing.y)));
            }

            // Corner values pack two flags: value % 2 is 1 for right corners and value / 2 is 1
            // for lower corners, so LowerRight (3) gives 1 and 1.
            int cornerX = (int)startCorner % 2;
            int cornerY = (int)startCorner / 2;

            int cellsPerMainAxis, actualCellCountX, actualCellCountY;
            if (startAxis == Axis.Horizontal)
            {
                cellsPerMainAxis = cellCountX;
                // Clamping to the child count lets the block be aligned by the space actually
                // filled: 3 children in a grid 5 cells wide count as 3 columns.
                actualCellCountX = Mathf.Clamp(cellCountX, 1, rectChildren.Count);
                actualCellCountY = Mathf.Clamp(cellCountY, 1, Mathf.CeilToInt(rectChildren.Count / (float)cellsPerMainAxis));
            }
            else
            {
                cellsPerMainAxis = cellCountY;
                actualCellCountY = Mathf.Clamp(cellCountY, 1, rectChildren.Count);
                actualCellCountX = Mathf.Clamp(cellCountX, 1, Mathf.CeilToInt(rectChildren.Count / (float)cellsPerMainAxis));
            }

            Vector2 requiredSpace = new Vector2(
                actualCellCountX * cellSize.x + (actualCellCountX - 1) * spacing.x,
                actualCellCountY * cellSize.y + (actualCellCountY - 1) * spacing.y
            );
            // GetStartOffset, from LayoutGroup, places the filled block inside the padded area
            // according to the child alignment.
            Vector2 startOffset = new Vector2(
                GetStartOffset(0, requiredSpace.x),
                GetStartOffset(1, requiredSpace.y)
            );

            for (int i = 0; i < rectChildren.Count; i++)
            {
                int positionX;
                int positionY;
                if (startAxis == Axis.Horizontal)
                {
                    // With a horizontal start axis, children fill a row before moving down; with a
                    // vertical one, they fill a column before moving right.
                    positionX = i % cellsPerMainAxis;
                    positionY = i / cellsPerMainAxis;
                }
                else
                {
                    positionX = i / cellsPerMainAxis;
                    positionY = i % cellsPerMainAxis;
                }

                // Right or lower start corners mirror the index so filling begins from that side.
                if (cornerX == 1)
                    positionX = actualCellCountX - 1 - positionX;
                if (cornerY == 1)
                    positionY = actualCellCountY - 1 - positionY;

                if (m_offsetHorizontal == true)
                {
                    // Special version to support misaligned children on the top and bottom rows
                    int cellsPerRow = (cellsPerMainAxis + (cellsPerMainAxis - 1));
                    // Each repeating block holds a full row of n cells and a shifted row of n-1,
                    // so 2n-1 children. With n = 4, children 0 to 3 fill the first row and 4 to 6
                    // the shifted one, and child 7 starts the next block at rowNumber 2.
                    int columnNumber = (i % cellsPerRow);
                    int rowNumber = (i / cellsPerRow) * 2;
                    // Full-row children sit at whole cell steps. Shifted-row children start half a
                    // cell further right, step again from column 0, and sit one row lower.
                    if (columnNumber < cellsPerMainAxis)
                        SetChildAlongAxis(rectChildren[i], 0, startOffset.x + (cellSize[0] + spacing[0]) * (columnNumber), cellSize[0]);
                    else
                        SetChildAlongAxis(rectChildren[i], 0, startOffset.x + (cellSize[0]/2) + (cellSize[0] + spacing[0]) * ((columnNumber - cellsPerMainAxis)), cellSize[0]);
                    
                    // Second pass, handle misaligned row.
                    if (columnNumber < cellsPerMainAxis)
                        SetChildAlongAxis(rectChildren[i], 1, startOffset.y + (cellSize[1] + spacing[1]) * (rowNumber), cellSize[1]);
                    else
                        SetChildAlongAxis(rectChildren[i], 1, startOffset.y + (cellSize[1] + spacing[1]) * (rowNumber) + cellSize[1] + spacing[1], cellSize[1]);
                }
                else
                {
                    // The regular grid steps by cell size plus spacing from the start offset, so
                    // positionX 2 with cell 100 and spacing 10 lands at offset + 220.
                    SetChildAlongAxis(rectChildren[i], 0, startOffset.x + (cellSize[0] + spacing[0]) * positionX, cellSize[0]);
                    SetChildAlongAxis(rectChildren[i], 1, startOffset.y + (cellSize[1] + spacing[1]) * positionY, cellSize[1]);
                }
            }
        }
    }
}
