using System;

namespace GeostatisticalServices.Interpolation
{
    /// <summary>
    /// Interpolate takes z as well as x and y, and it returns an array, as CrossValidation does.
    /// The interface does not fix the length of either array.
    /// </summary>
    public interface IInterpolator
    {
        /// <summary>
        /// Get SearchData
        /// </summary>
        SearchData GetSearch();

        /// <summary>
        /// Perform an intepolation
        /// </summary>
        /// <param name="include">Include the value of Data Interpolator in the interpolation process.</param>
        Double[] Interpolate(Double x, Double y, Double z, Boolean include);


        /// <summary>
        /// Perform a validation of the model used in the interpolation
        /// The result is made of the average error comited in estimating variables 
        /// under the datasource base when removed one to one
        /// </summary>
        Double[] CrossValidation();
    }
}
