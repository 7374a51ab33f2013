/*
 * Builds contour lines over a gridded surface. For each level from StarValue up to EndValue in
 * steps of Step, it finds where the level crosses cell edges and cell diagonals by linear
 * interpolation, then chains those crossings cell by cell into polylines. All of this work happens
 * in the constructor, and the results are read back through the indexer and LineCount. Within a
 * level, open lines are traced first, starting from the border of the valid region, and then loops
 * are traced from crossings that are still unused. A per-level edge-used table, shared by the
 * Process methods and both tracers, stops a trace at an edge an earlier trace already crossed and
 * blocks new starts there; it is cleared before the next level.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GeostatisticalServices.Service;
using GeostatisticalServices.Geometry;

namespace GeostatisticalServices.Contour
{
    /// <summary>
    /// Cell (x, y) is the quad whose corners are Grid[x, y] (bottom-left), Grid[x + 1, y]
    /// (bottom-right), Grid[x, y + 1] (top-left) and Grid[x + 1, y + 1] (top-right), as HitValue
    /// reads them. Cell indices run from 0 to ColumnCount - 2 and RowCount - 2, which is why those
    /// values mark the right and top border in the Process methods. One diagonal splits each cell
    /// into two triangles, and a line crossing a triangle leaves through one of its other two
    /// sides.
    /// </summary>
    public class ContourLine
    {
        /// <summary>
        /// Supplies node coordinates and weights through Grid[x, y], cells through GetCell, and the
        /// ValidCells and EdgeCells lists that seed the tracers.
        /// </summary>
        private SurfaceGrid Grid;
        /// <summary>
        /// Lines of all levels, filled once during construction and only read afterwards.
        /// </summary>
        private List<Line> lines = new List<Line>();
        /// <summary>
        /// Supplies the level range, StarValue to EndValue, and the Step between levels.
        /// </summary>
        private ContourParamters _Param;
        /// <summary>
        /// Per-level edge flags indexed [x, y, slot]. Slot 0 is the horizontal edge along the
        /// bottom of cell (x, y), which is also the top of cell (x, y - 1). Slot 1 is the vertical
        /// edge along the left of cell (x, y), which is also the right of cell (x - 1, y). Because
        /// two neighbouring cells share one flag, a trace entering a cell can see that the edge was
        /// already crossed from the other side.
        /// </summary>
        private bool[, ,] EdgeUsed;

        /// <summary>
        /// Tracing runs to completion here, so the line list no longer changes once the constructor
        /// returns. The grid must already hold its node values and its valid and edge cell lists,
        /// because tracing reads them immediately.
        /// </summary>
        public ContourLine(SurfaceGrid grid, ContourParamters param)
        {
            Grid = grid;
            _Param = param;
            InitContour();
        }

        /// <summary>
        /// The flag table must exist before tracing, since every Process method and both tracers
        /// read or write it. Sizing it by node counts keeps the Right and Top lookups at x + 1 and
        /// y + 1 in range for the last cell column and row.
        /// </summary>
        private void InitContour()
        {
            EdgeUsed = new bool[Grid.ColumnCount, Grid.RowCount, 3];
            ClearUsedFlag();
            TraceContourLines();
        }
        /// <summary>
        /// Resets slots 0 and 1, the two slots IsEdgeUse and SetEdgeUse touch. Flags only mean
        /// something within one level; without this reset, edges crossed by the previous level's
        /// lines would block the next level's traces.
        /// </summary>
        private void ClearUsedFlag()
        {
            for (int i = 0; i < Grid.ColumnCount; i++)
                for (int j = 0; j < Grid.RowCount; j++)
                {
                    EdgeUsed[i, j, 0] = false;
                    EdgeUsed[i, j, 1] = false;
                }
        }
        /// <summary>
        /// Maps a cell-relative edge onto the shared flag. Left and Bottom read cell (x, y)'s own
        /// slots, Right reads slot 1 of (x + 1, y), and Top reads slot 0 of (x, y + 1). For
        /// example, Right of cell (3, 4) and Left of cell (4, 4) both read EdgeUsed[4, 4, 1].
        /// </summary>
        private bool IsEdgeUse(EdgeType etype, int Xindex, int Yindex)
        {
            int i = 0;
            int j = 0;
            switch (etype)
            {
                case EdgeType.Left:
                    i = Xindex;
                    j = Yindex;
                    return EdgeUsed[i, j, 1];
                case EdgeType.Top:
                    i = Xindex;
                    j = Yindex + 1;
                    return EdgeUsed[i, j, 0];
                case EdgeType.Bottom:
                    i = Xindex;
                    j = Yindex;
                    return EdgeUsed[i, j, 0];
                case EdgeType.Right:
                    i = Xindex + 1;
                    j = Yindex;
                    return EdgeUsed[i, j, 1];
            }
            // Diagonal, or any type outside the four sides, is never recorded, so a diagonal
            // crossing never counts as used.
            return false;

        }
        /// <summary>
        /// Writes the same slot IsEdgeUse reads for that edge, so an edge marked from one cell is
        /// seen as used from its neighbour. A Diagonal type falls through the switch and marks
        /// nothing.
        /// </summary>
        private void SetEdgeUse(EdgeType etype, int Xindex, int Yindex)
        {
            int i = 0;
            int j = 0;
            switch (etype)
            {
                case EdgeType.Left:
                    i = Xindex;
                    j = Yindex;
                    EdgeUsed[i, j, 1] = true;
                    break;
                case EdgeType.Top:
                    i = Xindex;
                    j = Yindex + 1;
                    EdgeUsed[i, j, 0] = true;
                    break;
                case EdgeType.Bottom:
                    i = Xindex;
                    j = Yindex;
                    EdgeUsed[i, j, 0] = true;
                    break;
                case EdgeType.Right:
                    i = Xindex + 1;
                    j = Yindex;
                    EdgeUsed[i, j, 1] = true;
                    break;
            }

        }
        /// <summary>
        /// Levels are walked in ascending order and each level's lines are appended to the shared
        /// list, so the indexer yields lower levels first.
        /// </summary>
        private void TraceContourLines()
        {
            // The bound is widened by a millionth of Step to absorb rounding in the repeated
            // addition. With StarValue 0, EndValue 1 and Step 0.1, the tenth sum can land a hair
            // above or below 1, and the tolerance still lets that final level run.
            for (double value = _Param.StarValue; value <= _Param.EndValue + _Param.Step * 1e-06; value += _Param.Step)
            {
                List<Line> valueLines = TraceContourLine(value);
                if (valueLines.Count > 0) lines.AddRange(valueLines);
                // Edges crossed at this level must not block the next level, whose crossings lie
                // elsewhere on the same edges.
                ClearUsedFlag();
            }
        }

        /// <summary>
        /// Continues a line that entered cell (Xindex, Yindex) through its left edge. The method
        /// marks the entry edge used, follows the line across the triangle holding that edge and,
        /// if needed, across the diagonal into the other triangle, and appends each crossing found.
        /// When the line leaves through a shared edge, nextcell receives the neighbouring cell and
        /// type the edge by which that neighbour is entered. When the line stops instead, nextcell
        /// keeps the caller's value, which the tracers pass as null to end the walk.
        /// </summary>
        private void ProcessLeftEdge(GridCell cell, Line line, double value, ref GridCell nextcell, ref EdgeType type, int Xindex, int Yindex)
        {
            bool IsHit = false;
            // Marking happens before the validity check, so even an invalid cell consumes the
            // entry edge and no later trace of this level can start on it.
            SetEdgeUse(EdgeType.Left, Xindex, Yindex);
            if (!cell.IsVaild) return;
            Kpoint p;
            // With this diagonal running from the top-left node to the bottom-right node, the left
            // edge belongs to the lower-left triangle. That triangle's other sides are the bottom
            // edge and the diagonal, so bottom is tried first.
            if (cell.DiagonalType == DiagonalType.LeftTop2RightBottom)
            {
                p = HitValue(cell, EdgeType.Bottom, value, ref IsHit, Xindex, Yindex);
                if (IsHit)
                {
                    // An exit edge already marked used ends the trace without adding its point.
                    // This is how a loop stops when it returns to the edge it started from, so the
                    // first point is not repeated at the end.
                    if (IsEdgeUse(EdgeType.Bottom, Xindex, Yindex)) return;
                    line.Points.Add(p);
                    // Yindex 0 is the bottom cell row, with no cell below. The bottom edge is
                    // marked used, and nextcell is left untouched so the caller's walk ends here.
                    if (Yindex != 0)
                    {
                        GridCell cellnext = Grid.GetCell(Xindex, Yindex - 1);
                        nextcell = cellnext;
                        type = EdgeType.Top;
                    }
                    else SetEdgeUse(EdgeType.Bottom, Xindex, Yindex);
                }
                else
                {
                    // No bottom crossing means the level leaves the lower-left triangle through
                    // the diagonal. That point is added, and the search moves to the upper-right
                    // triangle, whose other sides are top and right.
                    p = HitValue(cell, EdgeType.Diagonal, value, ref IsHit, Xindex, Yindex);
                    if (IsHit) line.Points.Add(p);
                    p = HitValue(cell, EdgeType.Top, value, ref IsHit, Xindex, Yindex);
                    if (IsHit)
                    {
                        if (IsEdgeUse(EdgeType.Top, Xindex, Yindex)) return;
                        line.Points.Add(p);
                        // RowCount - 2 is the top cell row, so its top edge is the grid border and
                        // the trace ends there.
                        if (Yindex != Grid.RowCount - 2)
                        {
                            GridCell cellnext = Grid.GetCell(Xindex, Yindex + 1);
                            nextcell = cellnext;
                            type = EdgeType.Bottom;
                        }
                        else SetEdgeUse(EdgeType.Top, Xindex, Yindex);
                    }
                    else
                    {
                        p = HitValue(cell, EdgeType.Right, value, ref IsHit, Xindex, Yindex);
                        // The used check comes before the hit check. If right is not crossed
                        // either, the method returns and the line ends at the last point added.
                        if (IsEdgeUse(EdgeType.Right, Xindex, Yindex)) return;
                        if (IsHit) line.Points.Add(p);
                        else return;
                        // ColumnCount - 2 is the rightmost cell column; there the right border is
                        // marked used instead of moving on.
                        if (Xindex != Grid.ColumnCount - 2)
                        {
                            GridCell cellnext = Grid.GetCell(Xindex + 1, Yindex);
                            nextcell = cellnext;
                            type = EdgeType.Left;
                        }
                        else SetEdgeUse(EdgeType.Right, Xindex, Yindex);
                    }
                }
            }
            else
            {
                // With the other diagonal, from bottom-left to top-right, the left edge lies in
                // the upper-left triangle together with the top edge. So top is tried first, and
                // bottom or right only after crossing the diagonal.
                p = HitValue(cell, EdgeType.Top, value, ref IsHit, Xindex, Yindex);
                if (IsHit)
                {
                    if (IsEdgeUse(EdgeType.Top, Xindex, Yindex)) return;
                    line.Points.Add(p);
                    if (Yindex != Grid.RowCount - 2)
                    {
                        GridCell cellnext = Grid.GetCell(Xindex, Yindex + 1);
                        nextcell = cellnext;
                        type = EdgeType.Bottom;
                    }
                    else SetEdgeUse(EdgeType.Top, Xindex, Yindex);
                }
                else
                {
                    p = HitValue(cell, EdgeType.Diagonal, value, ref IsHit, Xindex, Yindex);
                    if (IsHit) line.Points.Add(p);
                    p = HitValue(cell, EdgeType.Bottom, value, ref IsHit, Xindex, Yindex);
                    if (IsHit)
                    {
                        if (IsEdgeUse(EdgeType.Bottom, Xindex, Yindex)) return;
                        line.Points.Add(p);
                        if (Yindex != 0)
                        {
                            GridCell cellnext = Grid.GetCell(Xindex, Yindex - 1);
                            nextcell = cellnext;
                            type = EdgeType.Top;
                        }
                        else SetEdgeUse(EdgeType.Bottom, Xindex, Yindex);
                    }
                    else
                    {
                        p = HitValue(cell, EdgeType.Right, value, ref IsHit, Xindex, Yindex);
                        if (IsEdgeUse(EdgeType.Right, Xindex, Yindex)) return;
                        if (IsHit) line.Points.Add(p);
                        else return;
                        if (Xindex != Grid.ColumnCount - 2)
                        {
                            GridCell cellnext = Grid.GetCell(Xindex + 1, Yindex);
                            nextcell = cellnext;
                            type = EdgeType.Left;
                        }
                        else SetEdgeUse(EdgeType.Right, Xindex, Yindex);
                    }
                }
            }
        }
        /// <summary>
        /// Same scheme as ProcessLeftEdge, for a line entering through the bottom edge. With the
        /// top-left to bottom-right diagonal, the bottom edge shares the lower-left triangle with
        /// the left edge. So left is tried first, then the diagonal, then top and right of the
        /// upper-right triangle.
        /// </summary>
        private void ProcessBottomEdge(GridCell cell, Line line, double value, ref GridCell nextcell, ref EdgeType type, int Xindex, int Yindex)
        {
            bool IsHit = false;
            // The bottom slot of this cell is the top slot of the cell below, so this also closes
            // that edge for the cell below.
            SetEdgeUse(EdgeType.Bottom, Xindex, Yindex);
            if (!cell.IsVaild) return;
            Kpoint p;

            if (cell.DiagonalType == DiagonalType.LeftTop2RightBottom)
            {
                p = HitValue(cell, EdgeType.Left, value, ref IsHit, Xindex, Yindex);
                if (IsHit)
                {
                    if (IsEdgeUse(EdgeType.Left, Xindex, Yindex)) return;
                    line.Points.Add(p);
                    // Xindex 0 is the leftmost cell column, so a left crossing there lies on the
                    // grid border and ends the trace.
                    if (Xindex != 0)
                    {
                        GridCell cellnext = Grid.GetCell(Xindex - 1, Yindex);
                        nextcell = cellnext;
                        type = EdgeType.Right;
                    }
                    else SetEdgeUse(EdgeType.Left, Xindex, Yindex);
                }
                else
                {
                    p = HitValue(cell, EdgeType.Diagonal, value, ref IsHit, Xindex, Yindex);
                    if (IsHit) line.Points.Add(p);
                    p = HitValue(cell, EdgeType.Top, value, ref IsHit, Xindex, Yindex);
                    if (IsHit)
                    {
                        if (IsEdgeUse(EdgeType.Top, Xindex, Yindex)) return;
                        line.Points.Add(p);
                        if (Yindex != Grid.RowCount - 2)
                        {
                            GridCell cellnext = Grid.GetCell(Xindex, Yindex + 1);
                            nextcell = cellnext;
                            type = EdgeType.Bottom;
                        }
                        else SetEdgeUse(EdgeType.Top, Xindex, Yindex);
                    }
                    else
                    {
                        p = HitValue(cell, EdgeType.Right, value, ref IsHit, Xindex, Yindex);
                        // As in the other fallbacks, a used right edge stops the trace whether or
                        // not the level crosses it.
                        if (IsEdgeUse(EdgeType.Right, Xindex, Yindex)) return;
                        if (IsHit) line.Points.Add(p);
                        else return;
                        if (Xindex != Grid.ColumnCount - 2)
                        {
                            GridCell cellnext = Grid.GetCell(Xindex + 1, Yindex);
                            nextcell = cellnext;
                            type = EdgeType.Left;
                        }
                        else SetEdgeUse(EdgeType.Right, Xindex, Yindex);
                    }
                }
            }
            else
            {
                // With the bottom-left to top-right diagonal, the bottom edge lies in the
                // lower-right triangle with the right edge, so right is tried first. After the
                // diagonal, the upper-left triangle offers top and then left.
                p = HitValue(cell, EdgeType.Right, value, ref IsHit, Xindex, Yindex);
                if (IsHit)
                {
                    if (IsEdgeUse(EdgeType.Right, Xindex, Yindex)) return;
                    line.Points.Add(p);
                    if (Xindex != Grid.ColumnCount - 2)
                    {
                        GridCell cellnext = Grid.GetCell(Xindex + 1, Yindex);
                        nextcell = cellnext;
                        type = EdgeType.Left;
                    }
                    else SetEdgeUse(EdgeType.Right, Xindex, Yindex);
                }
                else
                {
                    p = HitValue(cell, EdgeType.Diagonal, value, ref IsHit, Xindex, Yindex);
                    if (IsHit) line.Points.Add(p);
                    p = HitValue(cell, EdgeType.Top, value, ref IsHit, Xindex, Yindex);
                    if (IsHit)
                    {
                        if (IsEdgeUse(EdgeType.Top, Xindex, Yindex)) return;
                        line.Points.Add(p);
                        if (Yindex != Grid.RowCount - 2)
                        {
                            GridCell cellnext = Grid.GetCell(Xindex, Yindex + 1);
                            nextcell = cellnext;
                            type = EdgeType.Bottom;
                        }
                        else SetEdgeUse(EdgeType.Top, Xindex, Yindex);
                    }
                    else
                    {
                        p = HitValue(cell, EdgeType.Left, value, ref IsHit, Xindex, Yindex);
                        // Last candidate side. A miss here returns with nextcell unchanged, ending
                        // the line at the diagonal point if one was added.
                        if (IsEdgeUse(EdgeType.Left, Xindex, Yindex)) return;
                        if (IsHit) line.Points.Add(p);
                        else return;
                        if (Xindex != 0)
                        {
                            GridCell cellnext = Grid.GetCell(Xindex - 1, Yindex);
                            nextcell = cellnext;
                            type = EdgeType.Right;
                        }
                        else SetEdgeUse(EdgeType.Left, Xindex, Yindex);
                    }
                }
            }
        }
        /// <summary>
        /// Counterpart for a line entering through the right edge. Under the top-left to
        /// bottom-right diagonal, the right edge is in the upper-right triangle with the top edge,
        /// so top comes first. Past the diagonal, the lower-left triangle offers left and then
        /// bottom.
        /// </summary>
        private void ProcessRightEdge(GridCell cell, Line line, double value, ref GridCell nextcell, ref EdgeType type, int Xindex, int Yindex)
        {
            bool IsHit = false;
            SetEdgeUse(EdgeType.Right, Xindex, Yindex);
            if (!cell.IsVaild) return;
            Kpoint p;
            if (cell.DiagonalType == DiagonalType.LeftTop2RightBottom)
            {
                p = HitValue(cell, EdgeType.Top, value, ref IsHit, Xindex, Yindex);
                if (IsHit)
                {
                    if (IsEdgeUse(EdgeType.Top, Xindex, Yindex)) return;
                    line.Points.Add(p);
                    if (Yindex != Grid.RowCount - 2)
                    {
                        GridCell cellnext = Grid.GetCell(Xindex, Yindex + 1);
                        nextcell = cellnext;
                        type = EdgeType.Bottom;
                    }
                    else SetEdgeUse(EdgeType.Top, Xindex, Yindex);
                }
                else
                {
                    p = HitValue(cell, EdgeType.Diagonal, value, ref IsHit, Xindex, Yindex);
                    if (IsHit) line.Points.Add(p);
                    p = HitValue(cell, EdgeType.Left, value, ref IsHit, Xindex, Yindex);
                    if (IsHit)
                    {
                        if (IsEdgeUse(EdgeType.Left, Xindex, Yindex)) return;
                        line.Points.Add(p);
                        if (Xindex != 0)
                        {
                            GridCell cellnext = Grid.GetCell(Xindex - 1, Yindex);
                            nextcell = cellnext;
                            type = EdgeType.Right;
                        }
                        else SetEdgeUse(EdgeType.Left, Xindex, Yindex);
                    }
                    else
                    {
                        p = HitValue(cell, EdgeType.Bottom, value, ref IsHit, Xindex, Yindex);
                        if (IsEdgeUse(EdgeType.Bottom, Xindex, Yindex)) return;
                        if (IsHit) line.Points.Add(p);
                        else return;
                        // At the bottom row the border edge is marked used, so the tracers cannot
                        // start another line of this level on that crossing.
                        if (Yindex != 0)
                        {
                            GridCell cellnext = Grid.GetCell(Xindex, Yindex - 1);
                            nextcell = cellnext;
                            type = EdgeType.Top;
                        }
                        else SetEdgeUse(EdgeType.Bottom, Xindex, Yindex);
                    }
                }
            }
            else
            {
                // Under the other diagonal, the right edge shares the lower-right triangle with
                // the bottom edge. After the diagonal, the upper-left triangle offers left and
                // then top.
                p = HitValue(cell, EdgeType.Bottom, value, ref IsHit, Xindex, Yindex);
                if (IsHit)
                {
                    if (IsEdgeUse(EdgeType.Bottom, Xindex, Yindex)) return;
                    line.Points.Add(p);
                    if (Yindex != 0)
                    {
                        GridCell cellnext = Grid.GetCell(Xindex, Yindex - 1);
                        nextcell = cellnext;
                        type = EdgeType.Top;
                    }
                    else SetEdgeUse(EdgeType.Bottom, Xindex, Yindex);
                }
                else
                {
                    p = HitValue(cell, EdgeType.Diagonal, value, ref IsHit, Xindex, Yindex);
                    if (IsHit) line.Points.Add(p);
                    p = HitValue(cell, EdgeType.Left, value, ref IsHit, Xindex, Yindex);
                    if (IsHit)
                    {
                        if (IsEdgeUse(EdgeType.Left, Xindex, Yindex)) return;
                        line.Points.Add(p);
                        if (Xindex != 0)
                        {
                            GridCell cellnext = Grid.GetCell(Xindex - 1, Yindex);
                            nextcell = cellnext;
                            type = EdgeType.Right;
                        }
                        else SetEdgeUse(EdgeType.Left, Xindex, Yindex);
                    }
                    else
                    {
                        p = HitValue(cell, EdgeType.Top, value, ref IsHit, Xindex, Yindex);
                        if (IsEdgeUse(EdgeType.Top, Xindex, Yindex)) return;
                        if (IsHit) line.Points.Add(p);
                        else return;
                        if (Yindex != Grid.RowCount - 2)
                        {
                            GridCell cellnext = Grid.GetCell(Xindex, Yindex + 1);
                            nextcell = cellnext;
                            type = EdgeType.Bottom;
                        }
                        else SetEdgeUse(EdgeType.Top, Xindex, Yindex);
                    }
                }
            }
        }
        /// <summary>
        /// Counterpart for a line entering through the top edge. Under the top-left to bottom-right
        /// diagonal, the top edge belongs to the upper-right triangle with the right edge. Past the
        /// diagonal come left and then bottom of the lower-left triangle.
        /// </summary>
        private void ProcessTopEdge(GridCell cell, Line line, double value, ref GridCell nextcell, ref EdgeType type, int Xindex, int Yindex)
        {
            bool IsHit = false;
            SetEdgeUse(EdgeType.Top, Xindex, Yindex);
            if (!cell.IsVaild) return;
            Kpoint p;

            if (cell.DiagonalType == DiagonalType.LeftTop2RightBottom)
            {
                p = HitValue(cell, EdgeType.Right, value, ref IsHit, Xindex, Yindex);
                if (IsHit)
                {
                    if (IsEdgeUse(EdgeType.Right, Xindex, Yindex)) return;
                    line.Points.Add(p);
                    if (Xindex != Grid.ColumnCount - 2)
                    {
                        GridCell cellnext = Grid.GetCell(Xindex + 1, Yindex);
                        nextcell = cellnext;
                        type = EdgeType.Left;
                    }
                    else SetEdgeUse(EdgeType.Right, Xindex, Yindex);
                }
                else
                {
                    p = HitValue(cell, EdgeType.Diagonal, value, ref IsHit, Xindex, Yindex);
                    if (IsHit) line.Points.Add(p);
                    p = HitValue(cell, EdgeType.Left, value, ref IsHit, Xindex, Yindex);
                    if (IsHit)
                    {
                        if (IsEdgeUse(EdgeType.Left, Xindex, Yindex)) return;
                        line.Points.Add(p);
                        if (Xindex != 0)
                        {
                            GridCell cellnext = Grid.GetCell(Xindex - 1, Yindex);
                            nextcell = cellnext;
                            type = EdgeType.Right;
                        }
                        else SetEdgeUse(EdgeType.Left, Xindex, Yindex);
                    }
                    else
                    {
                        p = HitValue(cell, EdgeType.Bottom, value, ref IsHit, Xindex, Yindex);
                        if (IsEdgeUse(EdgeType.Bottom, Xindex, Yindex)) return;
                        if (IsHit) line.Points.Add(p);
                        else return;
                        // A bottom exit hands over cell (Xindex, Yindex - 1), which the walk
                        // enters through its top edge.
                        if (Yindex != 0)
                        {
                            GridCell cellnext = Grid.GetCell(Xindex, Yindex - 1);
                            nextcell = cellnext;
                            type = EdgeType.Top;
                        }
                        else SetEdgeUse(EdgeType.Bottom, Xindex, Yindex);
                    }
                }
            }
            else
            {
                // Under the other diagonal, the top edge shares the upper-left triangle with the
                // left edge. Past the diagonal come bottom and then right of the lower-right
                // triangle.
                p = HitValue(cell, EdgeType.Left, value, ref IsHit, Xindex, Yindex);
                if (IsHit)
                {
                    if (IsEdgeUse(EdgeType.Left, Xindex, Yindex)) return;
                    line.Points.Add(p);
                    if (Xindex != 0)
                    {
                        GridCell cellnext = Grid.GetCell(Xindex - 1, Yindex);
                        nextcell = cellnext;
                        type = EdgeType.Right;
                    }
                    else SetEdgeUse(EdgeType.Left, Xindex, Yindex);
                }
                else
                {
                    p = HitValue(cell, EdgeType.Diagonal, value, ref IsHit, Xindex, Yindex);
                    if (IsHit) line.Points.Add(p);
                    p = HitValue(cell, EdgeType.Bottom, value, ref IsHit, Xindex, Yindex);
                    if (IsHit)
                    {
                        if (IsEdgeUse(EdgeType.Bottom, Xindex, Yindex)) return;
                        line.Points.Add(p);
                        if (Yindex != 0)
                        {
                            GridCell cellnext = Grid.GetCell(Xindex, Yindex - 1);
                            nextcell = cellnext;
                            type = EdgeType.Top;
                        }
                        else SetEdgeUse(EdgeType.Bottom, Xindex, Yindex);
                    }
                    else
                    {
                        p = HitValue(cell, EdgeType.Right, value, ref IsHit, Xindex, Yindex);
                        if (IsEdgeUse(EdgeType.Right, Xindex, Yindex)) return;
                        if (IsHit) line.Points.Add(p);
                        else return;
                        if (Xindex != Grid.ColumnCount - 2)
                        {
                            GridCell cellnext = Grid.GetCell(Xindex + 1, Yindex);
                            nextcell = cellnext;
                            type = EdgeType.Left;
                        }
                        else SetEdgeUse(EdgeType.Right, Xindex, Yindex);
                    }
                }
            }
        }

        /// <summary>
        /// Collects one level's lines that start on a still-unused crossing inside a valid cell,
        /// and follows each until it stops. Because open tracing has already marked every edge its
        /// lines crossed, the crossings left here are those no border start reached. A loop ends on
        /// reaching its own start edge. Lines are typed LineType.Close and carry the requested
        /// level, even where their points hold HitValue's nudged value.
        /// </summary>
        private List<Line> TraceCloseContourLine(double value)
        {
            List<Line> lines = new List<Line>();
            // Grid.ValidCells supplies the (column, row) pairs to try. Each pair gets a fresh
            // Line, which is kept only if one of its edges starts a trace.
            foreach (Tuple<int, int> indx in Grid.ValidCells)
            {
                bool IsHit = false;
                int i = indx.Item1, j = indx.Item2;
                GridCell cell = Grid.GetCell(i, j);
                GridCell nextcell = null;
                EdgeType nextedge = EdgeType.Left;
                Line line = new Line(new List<Kpoint>(), value, LineType.Close);
                Kpoint p = HitValue(cell, EdgeType.Left, value, ref IsHit, i, j);
                // At most one line starts in each cell per pass, on the first crossed and unused
                // edge in the order left, bottom, top, right.
                if (IsHit && !IsEdgeUse(EdgeType.Left, i, j))
                {
                    line.Points.Add(p);
                    ProcessLeftEdge(cell, line, value, ref nextcell, ref nextedge, i, j);
                    // The line joins the result as soon as its first point is in, whatever the
                    // walk later adds to it.
                    lines.Add(line);
                }
                else
                {
                    p = HitValue(cell, EdgeType.Bottom, value, ref IsHit, i, j);
                    if (IsHit && !IsEdgeUse(EdgeType.Bottom, i, j))
                    {
                        line.Points.Add(p);
                        ProcessBottomEdge(cell, line, value, ref nextcell, ref nextedge, i, j);
                        lines.Add(line);
                    }
                    else
                    {
                        p = HitValue(cell, EdgeType.Top, value, ref IsHit, i, j);
                        if (IsHit && !IsEdgeUse(EdgeType.Top, i, j))
                        {
                            line.Points.Add(p);
                            ProcessTopEdge(cell, line, value, ref nextcell, ref nextedge, i, j);
                            lines.Add(line);
                        }
                        else
                        {
                            p = HitValue(cell, EdgeType.Right, value, ref IsHit, i, j);
                            if (IsHit && !IsEdgeUse(EdgeType.Right, i, j))
                            {
                                line.Points.Add(p);
                                ProcessRightEdge(cell, line, value, ref nextcell, ref nextedge, i, j);
                                lines.Add(line);
                            }
                        }
                    }
                }
                // xIndex and yIndex track the cell being entered. They are advanced from the entry
                // edge reported by the previous step, because the Process methods hand back the
                // neighbour cell but not its indices.
                int xIndex = i, yIndex = j;
                // The walk ends when a Process method leaves followingCell null, which happens on
                // a used edge, a missing exit crossing or the grid border. It also ends when the
                // next cell is invalid.
                while (nextcell != null && nextcell.IsVaild)
                {
                    GridCell followingCell = null;
                    switch (nextedge)
                    {
                        // Entering through a left edge means the line moved one column right;
                        // Right means one column left, Top one row down, and Bottom one row up.
                        case EdgeType.Left:
                            xIndex += 1;
                            ProcessLeftEdge(nextcell, line, value, ref followingCell, ref nextedge, xIndex, yIndex);
                            break;
                        case EdgeType.Right:
                            xIndex -= 1;
                            ProcessRightEdge(nextcell, line, value, ref followingCell, ref nextedge, xIndex, yIndex);
                            break;
                        case EdgeType.Top:
                            yIndex -= 1;
                            ProcessTopEdge(nextcell, line, value, ref followingCell, ref nextedge, xIndex, yIndex);
                            break;
                        case EdgeType.Bottom:
                            yIndex += 1;
                            ProcessBottomEdge(nextcell, line, value, ref followingCell, ref nextedge, xIndex, yIndex);
                            break;
                    }
                    // A fresh null followingCell each step means a step that finds no exit stops
                    // the loop instead of revisiting the previous cell.
                    nextcell = followingCell;
                }
            }
            return lines;
        }

        /// <summary>
        /// Starts lines from the cells in Grid.EdgeCells and follows them as the closed tracer
        /// does, typing them LineType.Open. A cell with TriangleCell set starts from its diagonal
        /// crossing paired with an edge crossing. Any other cell starts only on a crossed, unused
        /// edge whose neighbour across it is absent or invalid, so the line begins where the valid
        /// data ends.
        /// </summary>
        private List<Line> TraceOpenContourLine(double value)
        {
            List<Line> lines = new List<Line>();
            foreach (Tuple<int, int> indx in Grid.EdgeCells)
            {
                bool IsHit = false;
                int i = indx.Item1, j = indx.Item2;
                GridCell cell = Grid.GetCell(i, j);
                GridCell nextcell = null;
                EdgeType nextedge = EdgeType.Left;
                // Neighbour lookups can give null past the grid border; the start tests below
                // treat null the same as an invalid neighbour.
                GridCell cell_Left = Grid.GetCell(i - 1, j),
                    cell_Right = Grid.GetCell(i + 1, j),
                    cell_Top = Grid.GetCell(i, j + 1),
                    cell_Botom = Grid.GetCell(i, j - 1);
                Line line = new Line(new List<Kpoint>(), value, LineType.Open);
                if (cell.TriangleCell)
                {
                    // The diagonal crossing becomes the first point and an edge crossing the
                    // second. The walk then continues into the neighbour across that edge through
                    // the matching entry edge.
                    Kpoint p2 = HitValue(cell, EdgeType.Diagonal, value, ref IsHit, i, j);
                    if (IsHit)
                    {
                        Kpoint p = HitValue(cell, EdgeType.Left, value, ref IsHit, i, j);
                        if (IsHit && !IsEdgeUse(EdgeType.Left, i, j))
                        {
                            line.Points.Add(p2);
                            line.Points.Add(p);
                            nextcell = Grid.GetCell(i - 1, j);
                            nextedge = EdgeType.Right;
                            lines.Add(line);
                        }
                        p = HitValue(cell, EdgeType.Right, value, ref IsHit, i, j);
                        if (IsHit && !IsEdgeUse(EdgeType.Right, i, j))
                        {
                            line.Points.Add(p2);
                            line.Points.Add(p);
                            nextcell = Grid.GetCell(i + 1, j);
                            nextedge = EdgeType.Left;
                            lines.Add(line);
                        }
                        p = HitValue(cell, EdgeType.Top, value, ref IsHit, i, j);
                        if (IsHit && !IsEdgeUse(EdgeType.Top, i, j))
                        {
                            line.Points.Add(p2);
                            line.Points.Add(p);
                            nextcell = Grid.GetCell(i, j + 1);
                            nextedge = EdgeType.Bottom;
                            lines.Add(line);
                        }
                        p = HitValue(cell, EdgeType.Bottom, value, ref IsHit, i, j);
                        if (IsHit && !IsEdgeUse(EdgeType.Bottom, i, j))
                        {
                            line.Points.Add(p2);
                            line.Points.Add(p);
                            nextcell = Grid.GetCell(i, j - 1);
                            nextedge = EdgeType.Top;
                            lines.Add(line);
                        }
                    }
                }
                else
                {
                    Kpoint p = HitValue(cell, EdgeType.Left, value, ref IsHit, i, j);
                    // Only an edge facing a missing or invalid neighbour can start an open line.
                    // Sides are tested in the order left, bottom, top, right, and the first that
                    // qualifies wins.
                    if (((cell_Left == null) || !cell_Left.IsVaild) && IsHit && !IsEdgeUse(EdgeType.Left, i, j))
                    {
                        line.Points.Add(p);
                        ProcessLeftEdge(cell, line, value, ref nextcell, ref nextedge, i, j);
                        lines.Add(line);
                    }
                    else
                    {
                        p = HitValue(cell, EdgeType.Bottom, value, ref IsHit, i, j);
                        if (((cell_Botom == null) || !cell_Botom.IsVaild) & IsHit && !IsEdgeUse(EdgeType.Bottom, i, j))
                        {
                            line.Points.Add(p);
                            ProcessBottomEdge(cell, line, value, ref nextcell, ref nextedge, i, j);
                            lines.Add(line);
                        }
                        else
                        {
                            p = HitValue(cell, EdgeType.Top, value, ref IsHit, i, j);
                            if (((cell_Top == null) || !cell_Top.IsVaild) && IsHit && !IsEdgeUse(EdgeType.Top, i, j))
                            {
                                line.Points.Add(p);
                                ProcessTopEdge(cell, line, value, ref nextcell, ref nextedge, i, j);
                                lines.Add(line);
                            }
                            else
                            {
                                p = HitValue(cell, EdgeType.Right, value, ref IsHit, i, j);
                                if (((cell_Right == null) || !cell_Right.IsVaild) && IsHit && !IsEdgeUse(EdgeType.Right, i, j))
                                {
                                    line.Points.Add(p);
                                    ProcessRightEdge(cell, line, value, ref nextcell, ref nextedge, i, j);
                                    lines.Add(line);
                                }
                            }

                        }
                    }
                }
                // Same follow loop as in the closed tracer. It is skipped when no start was found,
                // because nextcell is then still null.
                int xIndex = i, yIndex = j;
                while (nextcell != null && nextcell.IsVaild)
                {
                    GridCell followingCell = null;
                    switch (nextedge)
                    {
                        case EdgeType.Left:
                            xIndex += 1;
                            ProcessLeftEdge(nextcell, line, value, ref followingCell, ref nextedge, xIndex, yIndex);
                            break;
                        case EdgeType.Right:
                            xIndex -= 1;
                            ProcessRightEdge(nextcell, line, value, ref followingCell, ref nextedge, xIndex, yIndex);
                            break;
                        case EdgeType.Top:
                            yIndex -= 1;
                            ProcessTopEdge(nextcell, line, value, ref followingCell, ref nextedge, xIndex, yIndex);
                            break;
                        case EdgeType.Bottom:
                            yIndex += 1;
                            ProcessBottomEdge(nextcell, line, value, ref followingCell, ref nextedge, xIndex, yIndex);
                            break;
                    }
                    nextcell = followingCell;
                }

            }
            return lines;

        }
        /// <summary>
        /// Finds a first crossing for a TriangleCell start: the diagonal is tried first, then each
        /// edge type in cell.EdgeLines in list order, stopping at the first hit. p1 receives the
        /// crossing. If nothing is hit, p1 holds the default Kpoint that the last HitValue call
        /// returned.
        /// </summary>
        private bool GetOpenContourLineTraceEdges(ref Kpoint p1, GridCell cell, double value, int i, int j)
        {
            bool find = false;
            // A cell with no listed edge lines yields no start and leaves p1 as the caller set it.
            if (cell.EdgeLines.Count <= 0) return find;
            p1 = HitValue(cell, EdgeType.Diagonal, value, ref find, i, j);
            if (find) return find;
            foreach (EdgeType type in cell.EdgeLines)
            {
                p1 = HitValue(cell, type, value, ref find, i, j);
                if (find) return find;
            }
            return find;
        }

        /// <summary>
        /// Open-line tracer that TraceContourLine uses. It differs from TraceOpenContourLine only
        /// for TriangleCell cells, whose start point comes from GetOpenContourLineTraceEdges and so
        /// can lie on a listed edge rather than on the diagonal.
        /// </summary>
        private List<Line> TraceOpenContourLine_V1(double value)
        {
            List<Line> lines = new List<Line>();
            foreach (Tuple<int, int> indx in Grid.EdgeCells)
            {
                bool IsHit = false;
                int i = indx.Item1, j = indx.Item2;
                GridCell cell = Grid.GetCell(i, j);
                GridCell nextcell = null;
                EdgeType nextedge = EdgeType.Left;
                GridCell cell_Left = Grid.GetCell(i - 1, j),
                    cell_Right = Grid.GetCell(i + 1, j),
                    cell_Top = Grid.GetCell(i, j + 1),
                    cell_Botom = Grid.GetCell(i, j - 1);
                Line line = new Line(new List<Kpoint>(), value, LineType.Open);
                if (cell.TriangleCell)
                {
                    Kpoint p;
                    // p2 is seeded with the cell's node, but GetOpenContourLineTraceEdges
                    // overwrites it whenever the cell has edge lines.
                    Kpoint p2 = p = Grid[i, j];
                    IsHit = GetOpenContourLineTraceEdges(ref p2, cell, value, i, j);
                    if (IsHit)
                    {
                        p = HitValue(cell, EdgeType.Left, value, ref IsHit, i, j);
                        // An edge whose crossing compares equal to p2 under Kpoint's != operator
                        // is not taken as the second point. Where Kpoint compares by value, this
                        // keeps a start point taken from this very edge from being paired with
                        // itself.
                        if (IsHit && p != p2 && !IsEdgeUse(EdgeType.Left, i, j))
                        {
                            line.Points.Add(p2);
                            line.Points.Add(p);
                            nextcell = Grid.GetCell(i - 1, j);
                            nextedge = EdgeType.Right;
                            lines.Add(line);
                        }
                        p = HitValue(cell, EdgeType.Right, value, ref IsHit, i, j);
                        if (IsHit && p != p2 && !IsEdgeUse(EdgeType.Right, i, j))
                        {
                            line.Points.Add(p2);
                            line.Points.Add(p);
                            nextcell = Grid.GetCell(i + 1, j);
                            nextedge = EdgeType.Left;
                            lines.Add(line);
                        }
                        p = HitValue(cell, EdgeType.Top, value, ref IsHit, i, j);
                        if (IsHit && p != p2 && !IsEdgeUse(EdgeType.Top, i, j))
                        {
                            line.Points.Add(p2);
                            line.Points.Add(p);
                            nextcell = Grid.GetCell(i, j + 1);
                            nextedge = EdgeType.Bottom;
                            lines.Add(line);
                        }
                        p = HitValue(cell, EdgeType.Bottom, value, ref IsHit, i, j);
                        if (IsHit && p != p2 && !IsEdgeUse(EdgeType.Bottom, i, j))
                        {
                            line.Points.Add(p2);
                            line.Points.Add(p);
                            nextcell = Grid.GetCell(i, j - 1);
                            nextedge = EdgeType.Top;
                            lines.Add(line);
                        }
                    }
                }
                else
                {
                    // Non-triangle cells start exactly as in TraceOpenContourLine, on an unused
                    // crossed edge that faces a missing or invalid neighbour.
                    Kpoint p = HitValue(cell, EdgeType.Left, value, ref IsHit, i, j);
                    if (((cell_Left == null) || !cell_Left.IsVaild) && IsHit && !IsEdgeUse(EdgeType.Left, i, j))
                    {
                        line.Points.Add(p);
                        ProcessLeftEdge(cell, line, value, ref nextcell, ref nextedge, i, j);
                        lines.Add(line);
                    }
                    else
                    {
                        p = HitValue(cell, EdgeType.Bottom, value, ref IsHit, i, j);
                        if (((cell_Botom == null) || !cell_Botom.IsVaild) & IsHit && !IsEdgeUse(EdgeType.Bottom, i, j))
                        {
                            line.Points.Add(p);
                            ProcessBottomEdge(cell, line, value, ref nextcell, ref nextedge, i, j);
                            lines.Add(line);
                        }
                        else
                        {
                            p = HitValue(cell, EdgeType.Top, value, ref IsHit, i, j);
                            if (((cell_Top == null) || !cell_Top.IsVaild) && IsHit && !IsEdgeUse(EdgeType.Top, i, j))
                            {
                                line.Points.Add(p);
                                ProcessTopEdge(cell, line, value, ref nextcell, ref nextedge, i, j);
                                lines.Add(line);
                            }
                            else
                            {
                                p = HitValue(cell, EdgeType.Right, value, ref IsHit, i, j);
                                if (((cell_Right == null) || !cell_Right.IsVaild) && IsHit && !IsEdgeUse(EdgeType.Right, i, j))
                                {
                                    line.Points.Add(p);
                                    ProcessRightEdge(cell, line, value, ref nextcell, ref nextedge, i, j);
                                    lines.Add(line);
                                }
                            }

                        }
                    }
                }
                // Walk from the start cell using the neighbour and entry edge the start step
                // reported.
                int xIndex = i, yIndex = j;
                while (nextcell != null && nextcell.IsVaild)
                {
                    GridCell followingCell = null;
                    switch (nextedge)
                    {
                        case EdgeType.Left:
                            xIndex += 1;
                            ProcessLeftEdge(nextcell, line, value, ref followingCell, ref nextedge, xIndex, yIndex);
                            break;
                        case EdgeType.Right:
                            xIndex -= 1;
                            ProcessRightEdge(nextcell, line, value, ref followingCell, ref nextedge, xIndex, yIndex);
                            break;
                        case EdgeType.Top:
                            yIndex -= 1;
                            ProcessTopEdge(nextcell, line, value, ref followingCell, ref nextedge, xIndex, yIndex);
                            break;
                        case EdgeType.Bottom:
                            yIndex += 1;
                            ProcessBottomEdge(nextcell, line, value, ref followingCell, ref nextedge, xIndex, yIndex);
                            break;
                    }
                    nextcell = followingCell;
                }

            }
            return lines;

        }

        /// <summary>
        /// Open lines must be traced first. They mark the edges they cross, so the closed tracer
        /// that follows cannot start on any of those crossings and pick up part of an open line
        /// again as a loop.
        /// </summary>
        private List<Line> TraceContourLine(double value)
        {
            List<Line> lines = new List<Line>();
            List<Line> lineOpen = TraceOpenContourLine_V1(value);
            lines.AddRange(lineOpen);

            List<Line> lineClose = TraceCloseContourLine(value);
            lines.AddRange(lineClose);

            return lines;
        }
        /// <summary>
        /// Returns the point where the level crosses the given side of cell (xIndex, yIndex), found
        /// by linear interpolation between that side's two nodes, and sets IsHit to say whether the
        /// side is crossed at all. The method reads nodes up to xIndex + 1 and yIndex + 1, so the
        /// indices must name a real cell. The cell argument only chooses the diagonal's direction.
        /// </summary>
        private Kpoint HitValue(GridCell cell, EdgeType etype, double value, ref bool IsHit, int xIndex, int yIndex)
        {
            Kpoint k = new Kpoint();
            // A level exactly equal to a corner weight is lowered by 1e-06 so the line does not
            // pass through the node itself. With corners 3, 5, 7, 9 and level 5, the sides 3–5 and
            // 5–7 would both score a zero product and hit at the same node. At 4.999999, only 3–5
            // is crossed.
            if (value == Grid[xIndex, yIndex].W | value == Grid[xIndex, yIndex + 1].W | value == Grid[xIndex + 1, yIndex].W | value == Grid[xIndex + 1, yIndex + 1].W)
                value -= 1e-06;
            switch (etype)
            {
                case EdgeType.Left:
                    {
                        Kpoint p1 = Grid[xIndex, yIndex + 1];
                        Kpoint p2 = Grid[xIndex, yIndex];
                        double m1 = p1.W - value, m2 = p2.W - value;
                        // A crossing needs the two nodes on opposite sides of the level, or one
                        // exactly on it, which makes the product at most zero. A NaN weight gives
                        // no crossing. Weights 2 and 8 at level 5 give -3 * 3 = -9, a hit; 6 and 8
                        // give 1 * 3 = 3, a miss.
                        if (m1 * m2 <= 0 && !double.IsNaN(m1) && !double.IsNaN(m2))
                        {
                            IsHit = true;
                            double m3 = Math.Abs(m1) + Math.Abs(m2);
                            k.X = p1.X;
                            // The point sits the fraction |m2| / (|m1| + |m2|) of the way from p2
                            // toward p1. With the bottom node p2 at Y 10 weighing 0, the top node
                            // p1 at Y 20 weighing 10, and level 2.5: m1 = 7.5, m2 = -2.5, m3 = 10,
                            // giving Y = 10 + 10 * 0.25 = 12.5.
                            k.Y = p2.Y + (p1.Y - p2.Y) * Math.Abs(m2) / m3;
                            k.W = value;
                        }
                        else IsHit = false;
                        break;
                    }
                case EdgeType.Top:
                    {
                        // Top runs from the top-left node p2 to the top-right node p1, with the
                        // same fraction measured from p2.
                        Kpoint p1 = Grid[xIndex + 1, yIndex + 1];
                        Kpoint p2 = Grid[xIndex, yIndex + 1];
                        double m1 = p1.W - value, m2 = p2.W - value;
                        if (m1 * m2 <= 0 && !double.IsNaN(m1) && !double.IsNaN(m2))
                        {
                            IsHit = true;
                            double m3 = Math.Abs(m1) + Math.Abs(m2);
                            k.Y = p1.Y;
                            k.X = p2.X + (p1.X - p2.X) * Math.Abs(m2) / m3;
                            k.W = value;
                        }
                        else IsHit = false;
                        break;
                    }
                case EdgeType.Bottom:
                    {
                        Kpoint p1 = Grid[xIndex, yIndex];
                        Kpoint p2 = Grid[xIndex + 1, yIndex];
                        double m1 = p1.W - value, m2 = p2.W - value;
                        if (m1 * m2 <= 0 && !double.IsNaN(m1) && !double.IsNaN(m2))
                        {
                            IsHit = true;
                            double m3 = Math.Abs(m1) + Math.Abs(m2);
                            k.Y = p1.Y;
                            // Written as p2 minus, this still moves from the bottom-right node p2
                            // toward p1 by |m2| / m3. Nodes at X 0 and 10 weighing 0 and 10 at
                            // level 4 give m2 = 6, m3 = 10 and X = 10 - 10 * 0.6 = 4.
                            k.X = p2.X - (p2.X - p1.X) * Math.Abs(m2) / m3;
                            k.W = value;
                        }
                        else IsHit = false;
                        break;
                    }
                case EdgeType.Right:
                    {
                        Kpoint p1 = Grid[xIndex + 1, yIndex];
                        Kpoint p2 = Grid[xIndex + 1, yIndex + 1];
                        double m1 = p1.W - value, m2 = p2.W - value;
                        if (m1 * m2 <= 0 && !double.IsNaN(m1) && !double.IsNaN(m2))
                        {
                            IsHit = true;
                            double m3 = Math.Abs(m1) + Math.Abs(m2);
                            k.X = p1.X;
                            // Right runs from the top-right node p2 down toward the bottom-right
                            // node p1, using the same fraction from p2.
                            k.Y = p2.Y - (p2.Y - p1.Y) * Math.Abs(m2) / m3;
                            k.W = value;
                        }
                        else IsHit = false;
                        break;
                    }
                case EdgeType.Diagonal:
                    {
                        // This diagonal joins the top-left node p1 to the bottom-right node p2; X
                        // and Y are both interpolated from p2.
                        if (cell.DiagonalType == DiagonalType.LeftTop2RightBottom)
                        {
                            Kpoint p1 = Grid[xIndex, yIndex + 1];
                            Kpoint p2 = Grid[xIndex + 1, yIndex];
                            double m1 = p1.W - value, m2 = p2.W - value;
                            if (m1 * m2 <= 0 && !double.IsNaN(m1) && !double.IsNaN(m2))
                            {
                                IsHit = true;
                                double m3 = Math.Abs(m1) + Math.Abs(m2);
                                k.X = p2.X - (p2.X - p1.X) * Math.Abs(m2) / m3;
                                k.Y = p2.Y + (p1.Y - p2.Y) * Math.Abs(m2) / m3;
                                k.W = value;
                            }
                            else IsHit = false;
                        }
                        else
                        {
                            // The other diagonal joins the bottom-left node p2 to the top-right
                            // node p1, again measured from p2.
                            Kpoint p1 = Grid[xIndex + 1, yIndex + 1];
                            Kpoint p2 = Grid[xIndex, yIndex];
                            double m1 = p1.W - value, m2 = p2.W - value;
                            if (m1 * m2 <= 0 && !double.IsNaN(m1) && !double.IsNaN(m2))
                            {
                                IsHit = true;
                                double m3 = Math.Abs(m1) + Math.Abs(m2);
                                k.X = p2.X + (p1.X - p2.X) * Math.Abs(m2) / m3;
                                k.Y = p2.Y + (p1.Y - p2.Y) * Math.Abs(m2) / m3;
                                k.W = value;
                            }
                            else IsHit = false;
                        }
                        break;
                    }
            }
            // With no crossing, the returned point is a default-constructed Kpoint, so callers
            // must check IsHit before using it.
            return k;
        }

        /// <summary>
        /// Lines of every level in ascending level order, with each level's open lines before its
        /// closed ones. An out-of-range index throws as List&lt;T&gt; does.
        /// </summary>
        public Line this[int index]
        {
            get { return lines[index]; }
        }
        /// <summary>
        /// Total number of lines over all levels; valid indexer positions run from 0 to LineCount -
        /// 1.
        /// </summary>
        public int LineCount
        { get { return lines.Count; } }

    }
}
