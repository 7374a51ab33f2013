/*
 * Computes the semivariance at a distance as the nugget C0 plus C1 times a shape factor of h =
 * distance / Range. The factor comes from the chosen Model, and the distance 0 is always given 0.
 * Range, C1 and C0 are plain settable properties with no checks, so they must be set before
 * GetValue is called.
 */
using System;

namespace GeostatisticalServices.Interpolation
{
    /// <summary>
    /// Theoretical variogram model: nugget C0 plus partial sill C1 reached at Range.
    /// </summary>
    public class KrigingModel : IKrigingModel
    {
        private Model model;

        public KrigingModel(Model model)
        {
            this.model = model;
        }

        public Double Range { get; set; }

        public Double C1 { get; set; }

        public Double C0 { get; set; }

        public Model ModelType
        {
            get { return model; }
        }

        public String Name
        {
            get { return model.ToString(); }
        }

        /// <summary>
        /// Semivariance at the distance
        /// </summary>
        public Double GetValue(Double distance)
        {
            // Zero distance returns 0 even with a nugget, so the curve jumps from 0 to about C0
            // just past the origin.
            if (distance == 0) return 0;
            double h = distance / Range;
            double f;
            switch (model)
            {
                case Model.Spherical:
                    // Spherical example: Range 60 and distance 30 give h = 0.5 and f = 0.75 -
                    // 0.0625 = 0.6875. With C0 = 1 and C1 = 6 the result is 1 + 6 * 0.6875 =
                    // 5.125. From h = 1 on the factor is exactly 1.
                    f = h < 1 ? 1.5 * h - 0.5 * h * h * h : 1;
                    break;
                case Model.Exponential:
                    // The exponential and gaussian factors only approach 1. At h = 1 they equal 1
                    // - e^-3, about 0.95, and at h = 3 the exponential gives 1 - e^-9, about
                    // 0.99988.
                    f = 1 - Math.Exp(-3 * h);
                    break;
                case Model.Gaussian:
                    f = 1 - Math.Exp(-3 * h * h);
                    break;
                case Model.Circular:
                    f = h < 1 ? 1 - (2 / Math.PI) * Math.Acos(h) + (2 / Math.PI) * h * Math.Sqrt(1 - h * h) : 1;
                    break;
                default:
                    // Any model not listed above rises linearly up to h = 1 and stays flat after
                    // it.
                    f = h < 1 ? h : 1;
                    break;
            }
            return C0 + C1 * f;
        }
    }
}
