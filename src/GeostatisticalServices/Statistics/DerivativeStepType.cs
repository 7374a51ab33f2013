/*
 * Selects whether a derivative step size is relative or absolute.
 */
namespace GeostatisticalServices.Statistics
{
    public enum DerivativeStepType
    {
        Relative,
        Absolute
    }
}
