using GeostatisticalServices.Geometry;
using System;
using System.Collections.Generic;
using System.Linq;

namespace GeostatisticalServices.Interpolation
{
	public abstract class DataSourceInterpolators
	{
		List<Kpoint> kpoints = new List<Kpoint>();
		public List<Kpoint> Kpoints
		{
			get
			{
				return kpoints;
			}
		}
		double[] extent1 = { Double.MaxValue, Double.MaxValue, Double.MaxValue, Double.MinValue, Double.MinValue, Double.MinValue };
		double[] extentZ1 = { Double.MaxValue, Double.MinValue };
		int npoints1;
		double[,] cpoints1;
		QuadTree quadTree1;
		SearchData search;

		public SearchData Search
		{
			get { return search; }
			set { search = value; }
		}
		public double[] extent
		{
			get { return extent1; }
			set { extent1 = value; }
		}
		public double[] extentZ
		{
			get { return extentZ1; }
			set { extentZ1 = value; }
		}
		public QuadTree quadTree
		{
			get { return quadTree1; }
			set { quadTree1 = value; }
		}
		public int npoints
		{
			get { return npoints1; }
		}

		public SearchData GetSearch()
		{
			return search;
		}
		public abstract double[] Interpolate(double x, double y, double z, bool include);
		public abstract double[] CrossValidation();

		private void CreatePoints(List<Kpoint> data)
		{
			npoints1 = data.Count;
			quadTree1 = new QuadTree();
			Stat statX = new Stat(false);
			Stat statY = new Stat(false);
			Stat statZ = new Stat(false);
			Stat statW = new Stat(false);
			kpoints.AddRange(data);
			for (int ip = 0; ip < data.Count; ip++)
			{
				Kpoint point = data[ip];
				quadTree1.Insert(point.X, point.Y, point);
				statX = statX + new Stat(point.Y);
				statY = statY + new Stat(point.X);
				statZ = statZ + new Stat(point.Z);
				statW = statW + new Stat(point.W);
			}
			extentZ1 = new double[] { statW.Min, statW.Max };
			extent1 = new double[] { statY.Min, statX.Min, statZ.Min, statY.Max, statX.Max, statZ.Max };
		}

		public DataSourceInterpolators(List<Kpoint> data)
		{
			CreatePoints(data);
			search = new SearchData(kpoints, this.quadTree1, this.extent1);
		}

	}
}
