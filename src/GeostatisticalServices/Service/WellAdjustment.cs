/*
 * Adjusts a gridded geological surface so that it honours well observations. SurfaceGrid wraps a
 * node array indexed [column, row] and derives the node spacing from its corners. It classifies
 * each cell between four nodes as invalid, triangular, edge or middle by counting NaN corners.
 * WellAdjustmentProcessor compares wells with that trend grid. Its global path interpolates the
 * well residuals onto a new grid and adds the trend back; its local path resamples the trend and
 * moves the cell corners around each well. WellAdjustmentService wires these together, using IDW
 * with power 2 for the global path.
 */
using GeostatisticalServices.Geometry;
using GeostatisticalServices.Interpolation;
using System;
using System.Collections.Generic;
using System.Linq;

namespace GeostatisticalServices.Service
{
	/// <summary>
	/// 地质层面规则化网格
	/// </summary>
	public class SurfaceGrid
	{
		/// <summary>
		/// Cells bordering the grid edge or an invalid neighbour, or having one NaN corner; filled
		/// by InitCells.
		/// </summary>
		internal List<Tuple<int,int>> EdgeCells = new List<Tuple<int,int>>();
		/// <summary>
		/// Every cell not marked invalid, edge cells included.
		/// </summary>
		internal List<Tuple<int, int>> ValidCells = new List<Tuple<int, int>>();

		public SurfaceGrid(Kpoint[,] gridData)
		{
			// The array is kept by reference, so later writes into it show through the indexer and
			// GetLocation.
			this.gridData = gridData;
			CalParamter();
			// One cell per gap between nodes: an 11 by 6 node array gives 10 by 5 cells.
			cells = new GridCell[ColumnCount - 1, RowCount - 1];
			InitCells();
		}

		void InitCells()
		{
			for (int x = 0; x < ColumnCount - 1; x++)
			{
				for (int y = 0; y < RowCount -1; y++)
				{
					// Row index y grows upward: the top corners come from y + 1 and the right
					// corners from x + 1.
					Kpoint LeftTop = gridData[x, y + 1];
					Kpoint RightTop = gridData[x + 1, y + 1];
					Kpoint LeftBottom = gridData[x, y];
					Kpoint RightBottom = gridData[x + 1, y];
					int nanPoint = 0 ;
					if (double.IsNaN(LeftTop.W))
						nanPoint++;
					if (double.IsNaN(RightTop.W))
						nanPoint++;
					if (double.IsNaN(LeftBottom.W))
						nanPoint++;
					if (double.IsNaN(RightBottom.W))
						nanPoint++;

					// Two or more NaN corners leave fewer than three usable nodes, so the cell
					// gets the shared InvalidCell; exactly one NaN corner makes a triangle cell.
					if (nanPoint >= 2)
					{
						cells[x, y] = GridCellHelper.InvalidCell;
					}

					else
					{
						GridCellHelper gh = new GridCellHelper(this,LeftTop, RightTop, LeftBottom, RightBottom);
						gh.Xindex = x;
						gh.Yindex = y;

						// Width takes the Y span and Height the X span of the cell.
						gh.Width = LeftTop.Y - LeftBottom.Y;
						gh.Height = RightTop.X - LeftTop.X;

						// Neighbours are rebuilt from the node array rather than read from cells,
						// because the cells to the right and above are not filled yet in this loop
						// order.
						GridCellHelper leftCell = LeftCell(gh);
						GridCellHelper rightCell = RightCell(gh);
						GridCellHelper topCell = TopCell(gh);
						GridCellHelper bottomCell = BottomCell(gh);

						gh.EdgeLines.Clear();

						if (leftCell== null || !leftCell.IsVaild)
							gh.EdgeLines.Add(EdgeType.Left);

						if (rightCell == null || !rightCell.IsVaild)
							gh.EdgeLines.Add(EdgeType.Right);

						if (topCell == null || !topCell.IsVaild)
							gh.EdgeLines.Add(EdgeType.Top);

						if (bottomCell == null || !bottomCell.IsVaild)
							gh.EdgeLines.Add(EdgeType.Bottom);

						if (nanPoint == 1)
							gh.TriangleCell = true;

						// An edge cell is one with any side on nothing or on an invalid cell, or a
						// triangle cell; only then is IsMiddleCell cleared.
						if (gh.EdgeLines.Count >= 1 || nanPoint == 1)
						{
							EdgeCells.Add(new Tuple<int, int>(x, y));
							gh.IsMiddleCell = false;
						}

						ValidCells.Add(new Tuple<int, int>(x, y));
						gh.InitDiagonalType();

						cells[x, y] = gh.GetCell();
						cells[x, y].EdgeLines = gh.EdgeLines;
					}
				}
			}
		}

		Kpoint[,] gridData;

		GridParameter paramter;
		public GridParameter GridParamter
		{
			get
			{
				return paramter;
			}
		}

		void CalParamter()
		{
			paramter = new GridParameter();

			// Spacing assumes evenly spaced nodes and reads only the first row and column: X
			// running from 0 to 100 over 11 columns gives IncX 10.
			paramter.IncX = (gridData[ColumnCount - 1, 0].X - gridData[0, 0].X) / (ColumnCount - 1);
			paramter.IncY = (gridData[0, RowCount-1].Y - gridData[0, 0].Y) / (RowCount - 1);

			paramter.XMax = gridData[ColumnCount - 1, 0].X;
			paramter.XMin = gridData[0, 0].X;
			paramter.YMax = gridData[0, RowCount-1].Y;
			paramter.YMin = gridData[0, 0].Y;
		}

		GridCell[,] cells;

		/// <summary>
		/// The four neighbour lookups share one pattern. Each shifts the index by one and returns
		/// null outside the cell range. Otherwise it builds a helper from the four surrounding
		/// nodes, without setting Xindex or Yindex, and sets IsVaild false when two or more corners
		/// are NaN.
		/// </summary>
		internal GridCellHelper LeftCell(GridCellHelper cell)
		{
			int x = cell.Xindex - 1;
			int y = cell.Yindex;

			if (x >= ColumnCount - 1 || y >= RowCount - 1 || x < 0 || y < 0)
			{
				return null;
			}

			Kpoint LeftTop = gridData[x, y + 1];
			Kpoint RightTop = gridData[x + 1, y + 1];
			Kpoint LeftBottom = gridData[x, y];
			Kpoint RightBottom = gridData[x + 1, y];

			GridCellHelper neiCell = new GridCellHelper(this, LeftTop, RightTop, LeftBottom, RightBottom);

			int nanPoint = 0;
			if (double.IsNaN(LeftTop.W))
				nanPoint++;
			if (double.IsNaN(RightTop.W))
				nanPoint++;
			if (double.IsNaN(LeftBottom.W))
				nanPoint++;
			if (double.IsNaN(RightBottom.W))
				nanPoint++;

			if (nanPoint >= 2)
			{
				neiCell.IsVaild = false;
				return neiCell;
			}

			return neiCell;
		}

		internal GridCellHelper TopCell(GridCellHelper cell)
		{
			int x = cell.Xindex;
			int y = cell.Yindex+1;

			if (x >= ColumnCount - 1 || y >= RowCount - 1 || x < 0 || y < 0)
			{
				return null;
			}

			Kpoint LeftTop = gridData[x, y + 1];
			Kpoint RightTop = gridData[x + 1, y + 1];
			Kpoint LeftBottom = gridData[x, y];
			Kpoint RightBottom = gridData[x + 1, y];

			GridCellHelper neiCell = new GridCellHelper(this, LeftTop, RightTop, LeftBottom, RightBottom);

			int nanPoint = 0;
			if (double.IsNaN(LeftTop.W))
				nanPoint++;
			if (double.IsNaN(RightTop.W))
				nanPoint++;
			if (double.IsNaN(LeftBottom.W))
				nanPoint++;
			if (double.IsNaN(RightBottom.W))
				nanPoint++;

			if (nanPoint >= 2)
			{
				neiCell.IsVaild = false;
				return neiCell ;
			}		

			return neiCell;
		}

		internal GridCellHelper BottomCell(GridCellHelper cell)
		{
			int x = cell.Xindex;
			int y = cell.Yindex - 1;

			if (x >= ColumnCount - 1 || y >= RowCount - 1 || x < 0 || y < 0)
			{
				return null;
			}

			Kpoint LeftTop = gridData[x, y + 1];
			Kpoint RightTop = gridData[x + 1, y + 1];
			Kpoint LeftBottom = gridData[x, y];
			Kpoint RightBottom = gridData[x + 1, y];

			GridCellHelper neiCell = new GridCellHelper(this, LeftTop, RightTop, LeftBottom, RightBottom);

			int nanPoint = 0;
			if (double.IsNaN(LeftTop.W))
				nanPoint++;
			if (double.IsNaN(RightTop.W))
				nanPoint++;
			if (double.IsNaN(LeftBottom.W))
				nanPoint++;
			if (double.IsNaN(RightBottom.W))
				nanPoint++;

			if (nanPoint >= 2)
			{
				neiCell.IsVaild = false;
				return neiCell;
			}	
			return neiCell;
		}

		internal GridCellHelper RightCell(GridCellHelper cell)
		{
			int x = cell.Xindex + 1;
			int y = cell.Yindex;

			if (x >= ColumnCount - 1 || y >= RowCount - 1 || x < 0 || y < 0)
			{
				return null;
			}

			Kpoint LeftTop = gridData[x, y + 1];
			Kpoint RightTop = gridData[x + 1, y + 1];
			Kpoint LeftBottom = gridData[x, y];
			Kpoint RightBottom = gridData[x + 1, y];

			GridCellHelper neiCell = new GridCellHelper(this, LeftTop, RightTop, LeftBottom, RightBottom);

			int nanPoint = 0;
			if (double.IsNaN(LeftTop.W))
				nanPoint++;
			if (double.IsNaN(RightTop.W))
				nanPoint++;
			if (double.IsNaN(LeftBottom.W))
				nanPoint++;
			if (double.IsNaN(RightBottom.W))
				nanPoint++;

			if (nanPoint >= 2)
			{
				neiCell.IsVaild = false;
				return neiCell;
			}	

			return neiCell;
		}

		/// <summary>
		/// Returns null outside the cell range; an invalid cell comes back as
		/// GridCellHelper.InvalidCell.
		/// </summary>
		public GridCell GetCell(int xIndex, int yIndex)
		{
			if (xIndex >= ColumnCount - 1 || yIndex >= RowCount - 1 || xIndex < 0 || yIndex < 0)
			{
				return null;
			}

			return cells[xIndex, yIndex];
		}

		public GridCellHelper GetLocation(Kpoint point)
		{
			// The index is the floor of offset over spacing, so a point left of or below the grid
			// gets a negative index and null.
			int xIndex = (int)Math.Floor((point.X - paramter.XMin) / paramter.IncX);
			int yIndex = (int)Math.Floor((point.Y - paramter.YMin) / paramter.IncY);

			// A point exactly on the right or top boundary lands one past the last cell and is
			// moved back into it. With XMin 0, IncX 10 and 11 columns, X 100 gives index 10 with
			// ratio 10, not above 10, so it uses cell 9. X 105 gives ratio 10.5 and null.
			if (xIndex == ColumnCount - 1)
			{				
				if ((point.X - paramter.XMin) / paramter.IncX > ColumnCount - 1)
					return null;

				xIndex -= 1;
			}

			if (yIndex == RowCount - 1)
			{
				if ((point.Y - paramter.YMin) / paramter.IncY > RowCount-1)
					return null;

				yIndex -= 1;
			}

			if (xIndex >= ColumnCount - 1 || yIndex >= RowCount - 1 || xIndex < 0 || yIndex < 0)
			{
				return null;
			}

			Kpoint LeftTop = gridData[xIndex, yIndex + 1];
			Kpoint RightTop = gridData[xIndex + 1, yIndex + 1];
			Kpoint LeftBottom = gridData[xIndex, yIndex];
			Kpoint RightBottom = gridData[xIndex + 1, yIndex];

			// Flags and diagonal type come from the cell computed at construction, while the
			// corners are read from the node array as it is now.
			return new GridCellHelper(this, LeftTop, RightTop, LeftBottom, RightBottom)
			{
				Xindex = xIndex,
				Yindex = yIndex,
				Width = LeftTop.Y - LeftBottom.Y,
				Height = RightTop.X - LeftTop.X,
				IsMiddleCell = cells[xIndex,yIndex].IsMiddle,
				IsVaild = cells[xIndex, yIndex].IsVaild,
				dType = cells[xIndex,yIndex].DiagonalType
			};
		}

		public Kpoint this[int xIndex, int yIndex]
		{
			get
			{
				return gridData[xIndex, yIndex];
			}
		}

		public int RowCount
		{
			get {
				return gridData.GetLength(1);
			}
		}

		public int ColumnCount
		{
			get 
			{
				return gridData.GetLength(0);
			}
		}

	}

	/// <summary>
	/// 产状调整配置类
	/// </summary>
	public class WellAdjustConfig
	{
		/// <summary>
		/// 使用影响半径
		/// </summary>
		public bool UseInfluenct = false;
		/// <summary>
		/// 使用保持井点
		/// </summary>
		public bool SelecttKeepWells = false;

		/// <summary>
		/// 调整算法
		/// </summary>
		public AlgorithmType AlgorithmType = AlgorithmType.MoveAvage;
		/// <summary>
		/// 井孔影响半径
		/// </summary>
		public double InfluenctRadius = 800;
		private KeepWellsConfig KeepWellsConfig = new KeepWellsConfig();
	}

	/// <summary>
	/// 保持井点配置类
	/// </summary>
	public class KeepWellsConfig
	{
		/// <summary>
		/// 是否开始保持井点
		/// </summary>
		private bool IsUse;
		/// <summary>
		/// 水平分辨率(米)
		/// </summary>
		private double MD = 10;

		/// <summary>
		/// 井孔方位阈值(米)
		/// </summary>
		private double Thresh = 25;

		/// <summary>
		/// 方位容差(度)
		/// </summary>
		private double Toleran = 5;

	}

	public class WellAdjustmentProcessor
	{
		private SurfaceGrid trendGrid;
		/// <summary>
		/// Set by InnerMakeResidualGrid and read by MergeGrid, so it must be built first.
		/// </summary>
		private SurfaceGrid residualGrid;
		private List<Kpoint> wellscoordinate;

		public WellAdjustmentProcessor(SurfaceGrid grid, List<Kpoint> wellscoordinate)
		{
			this.trendGrid = grid;
			this.wellscoordinate = wellscoordinate;
		}

		/// <summary>
		/// Height of the trend grid at the point's X and Y, or NaN when the point lies outside it.
		/// </summary>
		double PointHeightInCell(Kpoint point)
		{
			GridCellHelper cell = trendGrid.GetLocation(point);
			if (cell == null)
				return double.NaN;
			return cell.PointHeightInCell(point);
		}

		/// <summary>
		/// Well value minus trend height: a well W of 120 over a surface height of 115 gives 5.
		/// </summary>
		protected double innerGetWellResidualHeight(Kpoint point)
		{
			return point.W - PointHeightInCell(point);
		}

		/// <summary>
		/// Samples the interpolator at XMin + x*IncX and YMin + y*IncY with Z 0 and include true,
		/// keeping only the first element. A NaN estimate becomes a missing node in the new
		/// SurfaceGrid.
		/// </summary>
		void InnerMakeResidualGrid(IInterpolator inter, GridParameter gridparamter)
		{
			int xCellCount = gridparamter.ColumnCount;
			int yCellCount = gridparamter.RowCount;

			Kpoint[,] gridData = new Kpoint[xCellCount, yCellCount];

			for (int x = 0; x < xCellCount; x++)
			{
				for (int y = 0; y < yCellCount; y++)
				{
					double posx = gridparamter.XMin + x * gridparamter.IncX;
					double posy = gridparamter.YMin + y * gridparamter.IncY;

					double interpolatedvalue = inter.Interpolate(posx, posy, 0, true)[0];

					gridData[x, y].X = posx;
					gridData[x, y].Y = posy;
					gridData[x, y].Z = 0;
					gridData[x, y].W = interpolatedvalue;
				}
			}

			residualGrid = new SurfaceGrid(gridData);
		}

		public List<Kpoint> GetWellsResidualHeight()
		{
			List<Kpoint> heights = new List<Kpoint>();
			// Wells whose residual is NaN, such as those outside the trend grid, are dropped, so
			// the list can be shorter than the input.
			foreach (var well in wellscoordinate)
			{
				Kpoint point = default(Kpoint);
				double height = innerGetWellResidualHeight(well);
				if (!double.IsNaN(height))
				{
					point.X = well.X;
					point.Y = well.Y;
					point.Z = well.Z;
					point.W = height;
					heights.Add(point);
				}
			}
			return heights;
		}

		public SurfaceGrid MakeResidualGrid(IInterpolator inter, GridParameter gridparamter)
		{
			InnerMakeResidualGrid(inter, gridparamter);
			return residualGrid;
		}

		/// <summary>
		/// Adds the trend height back to each residual node: a residual of 5 on a trend of 115
		/// gives 120. Nodes outside the trend grid become NaN.
		/// </summary>
		SurfaceGrid MergeGrid()
		{
			int xCellCount = residualGrid.ColumnCount;
			int yCellCount = residualGrid.RowCount;
			Kpoint[,] gridData = new Kpoint[xCellCount, yCellCount];

			for (int x = 0; x < xCellCount ; x++)
			{
				for (int y = 0; y < yCellCount; y++)
				{
					gridData[x, y].X = residualGrid[x, y].X;
					gridData[x, y].Y = residualGrid[x, y].Y;
					gridData[x, y].Z = 0;

					double interpolatedvalue = PointHeightInCell(residualGrid[x, y]);
					gridData[x, y].W = residualGrid[x, y].W + interpolatedvalue;
				}
			}

			return new SurfaceGrid(gridData);
		}

		public SurfaceGrid MakeGridByGlobal(IInterpolator inter, GridParameter gridparamter)
		{
			InnerMakeResidualGrid(inter, gridparamter);
			return MergeGrid();
		}

		public SurfaceGrid MakeGridByLocal(GridParameter gridparamter)
		{
			return InnerMakeLocalGrid(gridparamter);
		}

		SurfaceGrid InnerMakeLocalGrid(GridParameter gridparamter)
		{
			int xCellCount = gridparamter.ColumnCount;
			int yCellCount = gridparamter.RowCount;

			Kpoint[,] gridData = new Kpoint[xCellCount, yCellCount];

			for (int x = 0; x < xCellCount; x++)
			{
				for (int y = 0; y < yCellCount; y++)
				{
					double posx = gridparamter.XMin + x * gridparamter.IncX;
					double posy = gridparamter.YMin + y * gridparamter.IncY;


					gridData[x, y].X = posx;
					gridData[x, y].Y = posy;
					gridData[x, y].Z = 0;

					double interpolatedvalue = PointHeightInCell(gridData[x, y]);
					gridData[x, y].W = interpolatedvalue;
				}
			}

			SurfaceGrid gridByLocal = new SurfaceGrid(gridData);

			// The sort key is each well's own W value, not its residual against the trend.
			List<Kpoint> wells = wellscoordinate.ToList();
			// 按着差值的绝对值升序排序，优先调整绝对值值较大的点
			// 井点误差排序
			wells.Sort(
				(a, b) => Math.Abs(a.W).CompareTo(Math.Abs(b.W))
				);

			int count = wells.Count;
			for (int i = 0; i < count; i++)
			{
				Kpoint wellpoint = wells[i];
				// Lookups run against gridByLocal, which shares gridData, so corners already
				// changed for an earlier well feed later wells in the same cell. The cached cell
				// flags stay as computed at construction.
				GridCellHelper cell = gridByLocal.GetLocation(wellpoint);
				if (cell == null)
					continue;
				cell.InitDiagonalType();

				// 局部移动
				GridCellHelper newCell = cell.MoveByInvertDistance(wellpoint);

				// Each corner is written back into the shared node array as its current value plus
				// the matching corner value from MoveByInvertDistance.
				gridData[cell.Xindex, cell.Yindex].W = newCell.LeftBottom.Point.W + cell.LeftBottom.Point.W;
				gridData[cell.Xindex, cell.Yindex + 1].W = newCell.LeftTop.Point.W + cell.LeftTop.Point.W;
				gridData[cell.Xindex + 1, cell.Yindex + 1].W = newCell.RightTop.Point.W + cell.RightTop.Point.W;
				gridData[cell.Xindex + 1, cell.Yindex].W = newCell.RightBottom.Point.W + cell.RightBottom.Point.W;
			}

			return gridByLocal;
		}

		/// <summary>
		/// Expects every well to lie inside the grid, since the located cell is used without a null
		/// check.
		/// </summary>
		List<Kpoint> GetWellsLocalGridHeight(SurfaceGrid grid)
		{
			List<Kpoint> heights = new List<Kpoint>();
			foreach (var well in wellscoordinate)
			{
				Kpoint point = default(Kpoint);
				GridCellHelper cell = grid.GetLocation(well);
				double height = well.W - cell.PointHeightInCell(well);
				point.X = well.X;
				point.Y = well.Y;
				point.Z = well.Z;
				point.W = height;
				heights.Add(point);
			}
			return heights;
		}
	}

	public class WellAdjustmentService
	{
		public WellAdjustmentService()
		{

		}

		/// <summary>
		/// Local path: the input grid's own nodes are resampled and the cell corners around each
		/// well are moved.
		/// </summary>
		public SurfaceGrid MakeAdjustmentSurfaceByLocal(SurfaceGrid grid, List<Kpoint> wells, KeepWellsConfig kconfig)
		{
			return new WellAdjustmentProcessor(grid, wells).MakeGridByLocal(grid.GridParamter);
		}

		public SurfaceGrid MakeAdjustmentSurfaceByLocal(SurfaceGrid grid, List<Kpoint> wells)
		{
			return MakeAdjustmentSurfaceByLocal(grid, wells, new KeepWellsConfig());
		}


		/// <summary>
		/// Global path: well residuals against the input grid are spread by IDW with power 2 over
		/// the same nodes, and the trend is added back.
		/// </summary>
		public SurfaceGrid MakeAdjustmentSurfaceByGlobal(SurfaceGrid grid, List<Kpoint> wells, WellAdjustConfig wconfig)
		{
			WellAdjustmentProcessor processor = new WellAdjustmentProcessor(grid, wells);
			IDW idw = new IDW(processor.GetWellsResidualHeight()) { Weigth = 2 };
			return processor.MakeGridByGlobal(idw, grid.GridParamter);
		}

		public SurfaceGrid MakeAdjustmentSurfaceByGlobal(SurfaceGrid grid, List<Kpoint> wells)
		{
			return  MakeAdjustmentSurfaceByGlobal(grid, wells, new WellAdjustConfig());
		}
	}


}
