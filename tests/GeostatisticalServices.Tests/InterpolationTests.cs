using System;
using System.Collections.Generic;
using System.Linq;
using GeostatisticalServices.Geometry;
using GeostatisticalServices.Interpolation;
using Xunit;

namespace GeostatisticalServices.Tests
{
    public class InterpolationTests
    {
        // A smooth field, sampled every 10 on [0, 100] x [0, 100]
        static double Field(double x, double y)
        {
            return 0.5 * x + 0.3 * y + 10;
        }

        static List<Kpoint> Samples()
        {
            List<Kpoint> points = new List<Kpoint>();
            for (int i = 0; i <= 10; i++)
                for (int j = 0; j <= 10; j++)
                    points.Add(new Kpoint(i * 10, j * 10, 0, Field(i * 10, j * 10)));
            return points;
        }

        [Fact]
        public void IdwHonoursSamplesAndFollowsTheField()
        {
            IDW idw = new IDW(Samples()) { Weigth = 2 };

            Assert.Equal(Field(30, 40), idw.Interpolate(30, 40, 0, true)[0], 9);
            Assert.InRange(idw.Interpolate(43, 57, 0, true)[0], Field(43, 57) - 0.5, Field(43, 57) + 0.5);
            double[] cv = idw.CrossValidation();
            Assert.Equal(2, cv.Length);
            Assert.InRange(cv[0], 0.01, 3);
            Assert.InRange(Math.Abs(cv[1]), 0, cv[0]);
        }

        [Fact]
        public void SectorSearchTakesTheNearestPointsOfEverySector()
        {
            SearchData search = new IDW(Samples()).GetSearch();
            search.Type = 4;
            search.SetParameters(1, 2);

            List<Kpoint> selected;
            search.ListPointAvailables(out selected, 40, 50, 0, false);

            // two nearest of each quarter around (40, 50), the point due north included
            double[,] expected = { { 50, 50 }, { 50, 60 }, { 40, 40 }, { 50, 40 }, { 30, 50 }, { 30, 40 }, { 40, 60 }, { 30, 60 } };
            Assert.Equal(8, selected.Count);
            for (int i = 0; i < 8; i++)
                Assert.Contains(selected, p => p.X == expected[i, 0] && p.Y == expected[i, 1]);
        }

        [Fact]
        public void AnisotropicSearchKeepsToTheEllipseLongAxis()
        {
            SearchData search = new IDW(Samples()).GetSearch();
            search.SetAniso(Math.PI / 2, 5, 40);

            List<Kpoint> selected;
            search.ListPointAvailables(out selected, 53, 50, 0, false);

            Assert.Equal(5, selected.Count);
            Assert.All(selected, p => Assert.Equal(50, p.Y));
        }
    }
}
