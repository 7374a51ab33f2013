/*
 * Reads samples from a text file with one comma-separated x, y, value line each, fits a simple
 * kriging with a spherical variogram and prints five cross-validation figures. It then estimates a
 * 21 by 21 node grid over the samples' extent and traces contour lines on it, printing one summary
 * per line. The kriging object carries the state the later steps depend on: MaxDistance and
 * MaxVariance seed the model, extent bounds the grid, and extentZ bounds the contour levels.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using GeostatisticalServices.Contour;
using GeostatisticalServices.Geometry;
using GeostatisticalServices.Interpolation;
using GeostatisticalServices.Service;

namespace GeostatisticalServices.Example
{
    /// <summary>
    /// Kriges samples read from a file (one "x,y,value" a line), grids them and traces their contour lines.
    /// </summary>
    public class Program
    {
        public static void Main(string[] args)
        {
            string path = args.Length > 0 ? args[0] : Path.Combine(AppContext.BaseDirectory, "points.csv");
            List<Kpoint> samples = new List<Kpoint>();
            foreach (string text in File.ReadAllLines(path))
            {
                if (text.Trim().Length == 0) continue;
                string[] fields = text.Split(',');
                // Blank lines are skipped. A line with fewer than three fields throws
                // IndexOutOfRangeException, any extra fields are ignored, and the third coordinate
                // is always 0.
                samples.Add(new Kpoint(Parse(fields[0]), Parse(fields[1]), 0, Parse(fields[2])));
            }

            SimpleKriging kriging = new SimpleKriging(samples);
            // The model must be set before CrossValidation and Interpolate are called. Its range
            // spans the samples' largest distance and its sill their largest variance, with no
            // nugget.
            kriging.KrigingModel = new KrigingModel(Model.Spherical) { Range = kriging.MaxDistance, C1 = kriging.MaxVariance };
            double[] cv = kriging.CrossValidation();
            Console.WriteLine("Cross-validation: RMSE {0:0.###}, mean error {1:0.###}, RMS kriging error {2:0.###}, mean standardized error {3:0.###}, RMS standardized error {4:0.###}",
                cv[0], cv[1], cv[2], cv[3], cv[4]);

            // 20 x 20 cells over the samples' extent
            double[] extent = kriging.extent;
            Kpoint[,] grid = new Kpoint[21, 21];
            for (int i = 0; i <= 20; i++)
            {
                for (int j = 0; j <= 20; j++)
                {
                    // With i running from 0 to 20, x goes from extent[0] to exactly extent[3].
                    // Twenty cells along an axis therefore need 21 nodes, which is why the array
                    // is 21 by 21.
                    double x = extent[0] + i * (extent[3] - extent[0]) / 20;
                    double y = extent[1] + j * (extent[4] - extent[1]) / 20;
                    // Only element 0 of the returned array, the estimate, is kept as the node
                    // height W.
                    grid[i, j] = new Kpoint(x, y, 0, kriging.Interpolate(x, y, 0, true)[0]);
                }
            }

            double low = kriging.extentZ[0], high = kriging.extentZ[1];
            // The step is the largest power of ten not above the value spread. For example, low
            // 12.3 and high 87 give a spread of 74.7, a log10 of 1.87, a floor of 1 and a step of
            // 10.
            double step = Math.Pow(10, Math.Floor(Math.Log10(high - low)));
            // Levels start at the first multiple of the step at or above low, so in the example
            // above ceiling(1.23) times 10 gives 20, and they run up to high.
            ContourLine contours = new ContourLine(new SurfaceGrid(grid), new ContourParamters(Math.Ceiling(low / step) * step, high, step));
            for (int k = 0; k < contours.LineCount; k++)
            {
                Line line = contours[k];
                Console.WriteLine("Contour {0}: {1}, {2} points", line.ContourValue, line.LineType, line.Points.Count);
            }
        }

        static double Parse(string text)
        {
            return double.Parse(text, CultureInfo.InvariantCulture);
        }
    }
}
