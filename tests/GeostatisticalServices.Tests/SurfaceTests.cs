/*
 * Checks surface grids and the operations built on them. Heights read inside a cell must lie on a
 * planar field. Well residuals are measured from a trend grid, and the local and global
 * adjustments must pull the surface through the wells. A cell moved twice must give the same
 * result, and contours must be traced on a ramp, a cone and a grid with missing corners. Every
 * grid is made of nodes 10 apart, with node (i, j) at (10i, 10j) and its height in W.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GeostatisticalServices.Contour;
using GeostatisticalServices.Geometry;
using GeostatisticalServices.Service;
using Xunit;

namespace GeostatisticalServices.Tests
{
    public class SurfaceTests
    {
        // A grid of nx x ny nodes, 10 apart, whose heights W are f(x, y)
        static SurfaceGrid Grid(int nx, int ny, Func<double, double, double> f)
        {
            Kpoint[,] data = new Kpoint[nx, ny];
            for (int i = 0; i < nx; i++)
                for (int j = 0; j < ny; j++)
                    data[i, j] = new Kpoint(i * 10, j * 10, 0, f(i * 10, j * 10));
            return new SurfaceGrid(data);
        }

        static double Height(SurfaceGrid grid, double x, double y)
        {
            Kpoint point = new Kpoint(x, y, 0, 0);
            return grid.GetLocation(point).PointHeightInCell(point);
        }

        static double Trend(double x, double y)
        {
            return 0.2 * x + 0.1 * y + 100;
        }

        // Wells above and below the trend grid, one far off it and one less than a cell past its right edge
        static readonly double[,] WellOffsets = { { 23, 34, 3 }, { 67, 52, -2 }, { 45, 81, 1.5 }, { 76, 17, -1 } };

        static List<Kpoint> Wells()
        {
            List<Kpoint> wells = new List<Kpoint>();
            for (int i = 0; i < WellOffsets.GetLength(0); i++)
                wells.Add(new Kpoint(WellOffsets[i, 0], WellOffsets[i, 1], 0, Trend(WellOffsets[i, 0], WellOffsets[i, 1]) + WellOffsets[i, 2]));
            wells.Add(new Kpoint(500, 500, 0, 130));
            // The trend grid spans 0 to 100 on both axes, so (500, 500) and (103, 50) both fall
            // outside it.
            wells.Add(new Kpoint(103, 50, 0, 130));
            return wells;
        }

        [Fact]
        public void HeightInCellLiesOnThePlane()
        {
            SurfaceGrid grid = Grid(6, 5, (x, y) => 2 * x + 3 * y + 1);

            // The plane gives 24 + 21 + 1 = 46 at (12, 7) and 74 + 84 + 1 = 159 at (37, 28). A 6
            // by 5 grid spans x 0 to 50 and y 0 to 40, so (500, 500) has no cell.
            Assert.Equal(46, Height(grid, 12, 7), 9);
            Assert.Equal(159, Height(grid, 37, 28), 9);
            Assert.Null(grid.GetLocation(new Kpoint(500, 500, 0, 0)));
        }

        [Fact]
        public void WellResidualsAreTheirHeightsAboveTheGrid()
        {
            List<Kpoint> residuals = new WellAdjustmentProcessor(Grid(11, 11, Trend), Wells()).GetWellsResidualHeight();

            // Only the four wells inside the grid get residuals, and in the same order, each equal
            // to its offset above the trend.
            Assert.Equal(WellOffsets.GetLength(0), residuals.Count);
            for (int i = 0; i < residuals.Count; i++)
                Assert.Equal(WellOffsets[i, 2], residuals[i].W, 9);
        }

        [Fact]
        public void LocalAdjustmentPassesThroughTheWells()
        {
            SurfaceGrid adjusted = new WellAdjustmentService().MakeAdjustmentSurfaceByLocal(Grid(11, 11, Trend), Wells());

            foreach (Kpoint well in Wells().Take(WellOffsets.GetLength(0)))
                Assert.Equal(well.W, Height(adjusted, well.X, well.Y), 6);
        }

        [Fact]
        public void MovingACellTwiceGivesTheSameCell()
        {
            Kpoint well = new Kpoint(23, 34, 0, 110);
            GridCellHelper cell = Grid(11, 11, Trend).GetLocation(well);
            cell.PointHeightInCell(well);

            // The cell is moved twice from the same state, so the first move must not alter what
            // the second one reads. The corner heights must match.
            GridCellHelper first = cell.MoveByInvertDistance(well), second = cell.MoveByInvertDistance(well);
            Assert.Equal(first.LeftTop.Point.W, second.LeftTop.Point.W, 9);
            Assert.Equal(first.RightBottom.Point.W, second.RightBottom.Point.W, 9);
        }

        [Fact]
        public void GlobalAdjustmentPassesNearTheWells()
        {
            SurfaceGrid adjusted = new WellAdjustmentService().MakeAdjustmentSurfaceByGlobal(Grid(11, 11, Trend), Wells());

            foreach (Kpoint well in Wells().Take(WellOffsets.GetLength(0)))
                Assert.InRange(Height(adjusted, well.X, well.Y), well.W - 0.25, well.W + 0.25);
        }

        [Fact]
        public void ContoursOfARampAreOpenLinesAcrossIt()
        {
            // On the ramp W = x, which spans x 0 to 40 and y 0 to 30, the levels 5, 15, 25 and 35
            // each give one vertical line x = level. Each line runs from edge y = 0 to edge y =
            // 30, which makes it open.
            ContourLine contours = new ContourLine(Grid(5, 4, (x, y) => x), new ContourParamters(5, 35, 10));

            Assert.Equal(4, contours.LineCount);
            for (int i = 0; i < contours.LineCount; i++)
            {
                Line line = contours[i];
                Assert.Equal(5 + 10 * i, line.ContourValue);
                Assert.Equal(LineType.Open, line.LineType);
                Assert.All(line.Points, p => Assert.Equal(line.ContourValue, p.X, 9));
                Assert.Equal(0, line.Points.Min(p => p.Y));
                Assert.Equal(30, line.Points.Max(p => p.Y));
            }
            // levels in tenths reach the end value
            Assert.Equal(3, new ContourLine(Grid(5, 4, (x, y) => x / 100), new ContourParamters(0.1, 0.3, 0.1)).LineCount);
        }

        [Fact]
        public void ContoursOfAConeAreClosedLinesAroundThePeak()
        {
            // The cone peaks at 100 at (40, 40), so the levels 75, 85 and 95 are circles of radius
            // 25, 15 and 5. On row y = 40 the height is linear in x, so the leftmost crossing is
            // exact: for radius 25 it lies between 30 at x = 10 and 20 at x = 20, at x = 15.
            ContourLine contours = new ContourLine(Grid(9, 9, (x, y) => 100 - Math.Sqrt((x - 40) * (x - 40) + (y - 40) * (y - 40))), new ContourParamters(75, 95, 10));

            Assert.Equal(3, contours.LineCount);
            for (int i = 0; i < contours.LineCount; i++)
            {
                Line line = contours[i];
                double radius = 100 - line.ContourValue;
                Assert.Equal(LineType.Close, line.LineType);
                Assert.All(line.Points, p => Assert.InRange(Math.Sqrt((p.X - 40) * (p.X - 40) + (p.Y - 40) * (p.Y - 40)), radius - 1.5, radius + 0.5));
                Assert.Equal(40 - radius, line.Points.Min(p => p.X), 6);
                Assert.Equal(40 + radius, line.Points.Max(p => p.Y), 6);
            }
        }

        [Fact]
        public void ContourAcrossCellsWithAMissingCornerIsOpen()
        {
            // the bottom corners are missing: the line around the peak at (10, 10) runs from the top edge to the top edge
            ContourLine contours = new ContourLine(Grid(3, 2, (x, y) => y == 0 && x != 10 ? double.NaN : (x == 10 && y == 10 ? 10 : 0)), new ContourParamters(5, 5, 10));

            // Single requires exactly one open line among those traced.
            Line line = Enumerable.Range(0, contours.LineCount).Select(i => contours[i]).Single(l => l.LineType == LineType.Open);
            Assert.Equal(new[] { 5.0, 10, 15 }, line.Points.Select(p => p.X));
            Assert.Equal(new[] { 10.0, 5, 10 }, line.Points.Select(p => p.Y));
        }
    }
}
