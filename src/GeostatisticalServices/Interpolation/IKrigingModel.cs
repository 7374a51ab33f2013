/*
 * Describes a kriging model by its Range, C0 and C1 values and its model type, and maps a distance
 * to a value through GetValue.
 */
using System;

namespace GeostatisticalServices.Interpolation
{
    public interface IKrigingModel
    {
        Double Range { get; set; }

        Double C1 { get; set; }

        Double C0 { get; set; }

        Model ModelType { get; }

        String Name { get; }

        Double GetValue(Double distance);
    }

    public enum Model
    {
        Circular,
        Exponential,
        Gaussian,
        Spherical,
        Linear
    }
}
