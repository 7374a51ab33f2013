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

        [Fact]
        public void ContoursOfARampAreOpenLinesAcrossIt()
        {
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
        }

        [Fact]
        public void ContoursOfAConeAreClosedLinesAroundThePeak()
        {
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
    }
}
