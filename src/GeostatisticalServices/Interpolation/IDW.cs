/*
 * Inverse-distance-weighted estimator over the base class's points. Interpolate averages the W
 * values of the neighbours returned by Search, weighting each by one over distance raised to
 * Weigth. CrossValidation re-estimates every sample with include false and summarises the errors.
 */
using GeostatisticalServices.Geometry;
using System;
using System.Collections.Generic;

namespace GeostatisticalServices.Interpolation
{
	public class IDW : DataSourceInterpolators, IInterpolator
	{
		/// <summary>
		/// Power applied to distance; at 0 every neighbour weighs 1 and the result is their plain
		/// mean.
		/// </summary>
		private double weigth;
		public double Weigth
		{
			get { return weigth; }
			set { weigth = value; }
		}

		public IDW(List<Kpoint> data)
			: base(data)
		{

		}
		public override double[] Interpolate(double x, double y, double z, bool include)
		{
			List<Kpoint> kpoints;
			Search.ListPointAvailables(out kpoints, x, y, z, include);

			if (kpoints.Count == 1)
			{
				return new double[]{ kpoints[0].W, Double.NaN};
			}
			else if (kpoints.Count == 0)
			{
				return new double[] { Double.NaN, Double.NaN };

			}

			// Example with Weigth 2: neighbours at distance 1 (W 10) and 2 (W 20) get weights 1
			// and 0.25, so V is 15, den 1.25 and the estimate 12.
			double den = 0.0, V = 0.0;
			Kpoint coord = new Kpoint(x, y, z, 0);
			foreach (var point in kpoints)
			{
				if (coord == point)
					return new double[]{ point.W, 0 };
				var dd = Math.Pow(Utils.GetDistance(x, y, z, point), weigth);
				V = V + (1 / dd) * point.W;
				den = den + (1 / dd);
			}
			return new double[] { V / den, 0 };
		}
		public override double[] CrossValidation()
		{
			double[] results = new double[2];
			double ei = 0.0;
			int cont = 0;
			double sdtError = 0;
			for (int i = 0; i < npoints; i++)
			{
				Kpoint coord = Kpoints[i];
				double[] va = Interpolate(coord.X,coord.Y,coord.Z, false);
				if (!va[0].Equals(Double.NaN))
				{
					coord.Zinte = va[0];
					coord.SdtError = (coord.Zinte - coord.W) ;
					sdtError = sdtError + coord.SdtError;
					ei = ei + (coord.SdtError) * (coord.SdtError);
					cont++;
				}

			}
			if (cont > 0)
			{
				// Result is the root mean square error then the mean error; errors 1 and -3 give
				// sqrt(5), about 2.24, and -1.
				results[0] = (Math.Sqrt(ei / cont));
				results[1] = sdtError/cont;
			}
			else
			{
				return null;
			}
			return results;
		}
	}
}
