/*
 * Shared base for interpolators over a set of sample points. The constructor copies the points
 * into Kpoints, indexes each one by X and Y in a quad tree, and records their coordinate and value
 * ranges. It then builds the SearchData neighbour finder from those three. Subclasses query Search
 * inside Interpolate and CrossValidation.
 */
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
		/// <summary>
		/// Laid out as minX, minY, minZ, maxX, maxY, maxZ; the Max/Min starting values are replaced
		/// by CreatePoints.
		/// </summary>
		double[] _extent = { Double.MaxValue, Double.MaxValue, Double.MaxValue, Double.MinValue, Double.MinValue, Double.MinValue };
		/// <summary>
		/// Holds the minimum and maximum of W, the sample value, not of Z.
		/// </summary>
		double[] _extentZ = { Double.MaxValue, Double.MinValue };
		int _npoints;
		QuadTree _quadTree;
		SearchData search;

		public SearchData Search
		{
			get { return search; }
			set { search = value; }
		}
		public double[] extent
		{
			get { return _extent; }
			set { _extent = value; }
		}
		public double[] extentZ
		{
			get { return _extentZ; }
			set { _extentZ = value; }
		}
		public QuadTree quadTree
		{
			get { return _quadTree; }
			set { _quadTree = value; }
		}
		public int npoints
		{
			get { return _npoints; }
		}

		public SearchData GetSearch()
		{
			return search;
		}
		public abstract double[] Interpolate(double x, double y, double z, bool include);
		public abstract double[] CrossValidation();

		/// <summary>
		/// Each Stat sum accumulates one coordinate so that its Min and Max give the ranges stored
		/// at the end.
		/// </summary>
		private void CreatePoints(List<Kpoint> data)
		{
			_npoints = data.Count;
			_quadTree = new QuadTree();
			Stat statX = new Stat(false);
			Stat statY = new Stat(false);
			Stat statZ = new Stat(false);
			Stat statW = new Stat(false);
			kpoints.AddRange(data);
			for (int ip = 0; ip < data.Count; ip++)
			{
				Kpoint point = data[ip];
				_quadTree.Insert(point.X, point.Y, point);
				statX = statX + new Stat(point.X);
				statY = statY + new Stat(point.Y);
				statZ = statZ + new Stat(point.Z);
				statW = statW + new Stat(point.W);
			}
			_extentZ = new double[] { statW.Min, statW.Max };
			_extent = new double[] { statX.Min, statY.Min, statZ.Min, statX.Max, statY.Max, statZ.Max };
		}

		public DataSourceInterpolators(List<Kpoint> data)
		{
			CreatePoints(data);
			// Runs after CreatePoints because it needs the filled point list, quad tree and
			// extent.
			search = new SearchData(kpoints, this._quadTree, this._extent);
		}

	}
}
