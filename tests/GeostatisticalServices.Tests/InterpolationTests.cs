/*
 * Checks the interpolators on samples of a plane taken every 10 over [0, 100] x [0, 100]. IDW and
 * both krigings must return the sample value at a sample point and stay near the plane between
 * samples. Their cross-validation arrays must hold 2 and 5 figures. Further tests cover sector and
 * anisotropic point selection, simple kriging with every sample beyond the range, NaN from a
 * duplicated sample, the experimental and model variograms, and the shape of every Model type.
 */
using System;
using System.Collections;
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
            // At (30, 40) the field is 15 + 12 + 10 = 37, and at (43, 57), which lies between
            // samples, it is 21.5 + 17.1 + 10 = 48.6.
            return 0.5 * x + 0.3 * y + 10;
        }

        /// <summary>
        /// Builds 121 points ordered by x first, so the node (10i, 10j) sits at index 11i + j.
        /// </summary>
        static List<Kpoint> Samples()
        {
            List<Kpoint> points = new List<Kpoint>();
            for (int i = 0; i <= 10; i++)
                for (int j = 0; j <= 10; j++)
                    points.Add(new Kpoint(i * 10, j * 10, 0, Field(i * 10, j * 10)));
            return points;
        }

        static IKriging Kriging(string kind, List<Kpoint> points)
        {
            // Any kind other than "simple" gives universal kriging. Both get a spherical model
            // with range 60, sill 6 and no nugget.
            IKriging kriging = kind == "simple" ? new SimpleKriging(points) : (IKriging)new UniversalKriging(points);
            kriging.SetKrigingModel(new KrigingModel(Model.Spherical) { Range = 60, C1 = 6, C0 = 0 });
            return kriging;
        }

        [Fact]
        public void IdwHonoursSamplesAndFollowsTheField()
        {
            // (30, 40) is a sample, so the estimate must match it to 9 digits, while (43, 57) need
            // only come within 0.5 of 48.6.
            IDW idw = new IDW(Samples()) { Weigth = 2 };

            Assert.Equal(Field(30, 40), idw.Interpolate(30, 40, 0, true)[0], 9);
            Assert.InRange(idw.Interpolate(43, 57, 0, true)[0], Field(43, 57) - 0.5, Field(43, 57) + 0.5);
            double[] cv = idw.CrossValidation();
            Assert.Equal(2, cv.Length);
            Assert.InRange(cv[0], 0.01, 3);
            // A mean of errors never exceeds their root mean square in magnitude, which is the
            // bound checked here between the two figures.
            Assert.InRange(Math.Abs(cv[1]), 0, cv[0]);
        }

        [Fact]
        public void SectorSearchTakesTheNearestPointsOfEverySector()
        {
            SearchData search = new IDW(Samples()).GetSearch();
            search.Type = 4;
            search.SetParameters(1, 2);

            List<Kpoint> selected;
            // With the last argument false, the sample at the center (40, 50) is absent from the
            // eight expected points, two from each quarter.
            search.ListPointAvailables(out selected, 40, 50, 0, false);

            // two nearest of each quarter around (40, 50), the point due north included
            double[,] expected = { { 50, 50 }, { 50, 60 }, { 40, 40 }, { 50, 40 }, { 30, 50 }, { 30, 40 }, { 40, 60 }, { 30, 60 } };
            Assert.Equal(8, selected.Count);
            for (int i = 0; i < 8; i++)
                Assert.Contains(selected, p => p.X == expected[i, 0] && p.Y == expected[i, 1]);

            // no more points than the sectors' minimum: all of them, the center's too
            SearchData few = new IDW(Samples().Take(4).ToList()).GetSearch();
            few.Type = 4;
            few.SetParameters(1, 1);
            // Here the last argument is true and the center (0, 0) is the first of the four points
            // on x = 0, so it is counted among them.
            few.ListPointAvailables(out selected, 0, 0, 0, true);
            Assert.Equal(4, selected.Count);
        }

        [Fact]
        public void AnisotropicSearchKeepsToTheEllipseLongAxis()
        {
            SearchData search = new IDW(Samples()).GetSearch();
            search.SetAniso(Math.PI / 2, 5, 40);

            List<Kpoint> selected;
            // Around (53, 50) the five kept samples must all lie on the row y = 50, at distances
            // 3, 7, 13, 17 and 23. No sample from the rows 10 above or below may be taken.
            search.ListPointAvailables(out selected, 53, 50, 0, false);

            Assert.Equal(5, selected.Count);
            Assert.All(selected, p => Assert.Equal(50, p.Y));
            // the search box's corners are offset from the center's height, not from 0
            Assert.Equal(15, Utils.AzimuthDist(new Kpoint(0, 0, 5, 0), new double[] { 0, 0 }, 10).Z, 9);
        }

        [Theory]
        [InlineData("simple")]
        [InlineData("universal")]
        public void KrigingHonoursSamplesAndFollowsTheField(string kind)
        {
            IKriging kriging = Kriging(kind, Samples());

            Assert.Equal(Field(30, 40), kriging.Interpolate(30, 40, 0, true)[0], 6);
            // Kriging must follow the plane more closely than IDW, within 0.1 of 48.6.
            Assert.InRange(kriging.Interpolate(43, 57, 0, true)[0], Field(43, 57) - 0.1, Field(43, 57) + 0.1);
            double[] cv = kriging.CrossValidation();
            Assert.Equal(5, cv.Length);
            Assert.InRange(cv[0], 0, 3);
            Assert.InRange(cv[2], 0.1, 3);
            // the third figure is the root mean square of the kriging errors
            double[] errors = Samples().Select(p => kriging.Interpolate(p.X, p.Y, 0, false)[1]).ToArray();
            Assert.Equal(Math.Sqrt(errors.Average(e => e * e)), cv[2], 9);
        }

        [Fact]
        public void SimpleKrigingBeyondTheRangeGivesTheMeanAndTheSill()
        {
            SimpleKriging kriging = new SimpleKriging(Samples());
            // A range of 5 is below the spacing. (45, 55) is at least 5√2, about 7.07, from every
            // sample, so it is beyond the range of all of them. The estimate must therefore be C
            // and the error √(C0 + C1) = √6.
            kriging.SetKrigingModel(new KrigingModel(Model.Spherical) { Range = 5, C1 = 5, C0 = 1 });

            double[] result = kriging.Interpolate(45, 55, 0, true);
            Assert.Equal(kriging.C, result[0], 9);
            Assert.Equal(Math.Sqrt(6), result[1], 9);
        }

        [Theory]
        [InlineData("simple")]
        [InlineData("universal")]
        public void KrigingOnASingularSystemGivesNaN(string kind)
        {
            List<Kpoint> points = Samples().Take(20).ToList();
            // The first 20 samples are x = 0 for y 0 to 100 and x = 10 for y 0 to 80. Repeating
            // points[5], (0, 50), adds two identical rows to the kriging system, which must yield
            // NaN rather than an exception.
            points.Add(points[5]);
            IKriging kriging = Kriging(kind, points);
            kriging.GetSearch().SetParameters(0, 100);
            kriging.GetSearch().SetAniso(0, 200, 200);

            Assert.True(double.IsNaN(kriging.Interpolate(15, 15, 0, false)[0]));
        }

        [Fact]
        public void VariogramRisesWithDistanceAndDrawsTheModel()
        {
            SimpleKriging kriging = (SimpleKriging)Kriging("simple", Samples());
            ArrayList distances, semivariances;

            kriging.CalculateLags(10, 6, out distances, out semivariances);
            Assert.Equal(distances.Count, semivariances.Count);
            // For a plane, half the squared difference between two samples grows with their
            // separation, so every lag must exceed the one before.
            for (int i = 1; i < semivariances.Count; i++)
                Assert.True((double)semivariances[i] > (double)semivariances[i - 1]);

            kriging.CalculateModelGraphic(out distances, out semivariances);
            Assert.Equal(30, distances.Count);
            // The drawn curve has 30 points, each equal to the model's own GetValue at its
            // distance.
            Assert.Equal(kriging.KrigingModel.GetValue((double)distances[10]), (double)semivariances[10]);
        }

        [Fact]
        public void EachModelStartsAtZeroAndRisesToTheSill()
        {
            foreach (Model type in Enum.GetValues(typeof(Model)))
            {
                // Every Model member is checked with nugget 1 and sill 6, so the total reaches 7.
                KrigingModel model = new KrigingModel(type) { Range = 60, C1 = 6, C0 = 1 };
                Assert.Equal(0, model.GetValue(0));
                Assert.True(model.GetValue(10) > 1);
                Assert.True(model.GetValue(30) > model.GetValue(10));
                Assert.True(model.GetValue(60) > model.GetValue(30));
                // the exponential and gaussian models reach 95 % of the sill at Range, the others all of it
                Assert.InRange(model.GetValue(60), 1 + 0.95 * 6, 7);
                // At 180, three ranges out, every shape must be within 0.01 of the sill 7. For the
                // exponential shape, 1 + 6 * 0.99988 is about 6.9993.
                Assert.Equal(7, model.GetValue(180), 2);
            }
        }
    }
}
