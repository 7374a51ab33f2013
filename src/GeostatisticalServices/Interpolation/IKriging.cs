/*
 * Extends the interpolator contract with access to its data source and a replaceable kriging
 * model.
 */
namespace GeostatisticalServices.Interpolation
{
    public interface IKriging : IInterpolator
    {
        DataSourceInterpolators GetDataSource();

        void SetKrigingModel(IKrigingModel model);
    }
}
