/*
 * Models one rectangular grid cell from four corner points, using each point's W as its height. It
 * links the corners and sides into a ring and ranks the corners by |W|. InitDiagonalType needs
 * Xindex, Yindex, Width, Height and IsMiddleCell set first; it picks the diagonal that splits the
 * cell and fills triangleone and triangletwo. PointHeightInCell finds which triangle holds an XY
 * point and reads the height off that triangle's plane. MoveByInvertDistance uses the triangles
 * and inverse-distance weights to build a new helper whose corner W values are the increments that
 * would carry the containing triangle's plane through the point's height. GetCell reduces the
 * cell's flags to one of the shared GridCell instances.
 */
using System;
using System.Collections.Generic;
using GeostatisticalServices.Geometry;
namespace GeostatisticalServices.Service
{
    public class GridCellHelper
    {
        /// <summary>
        /// Shared instances handed out by GetCell. Their first three arguments follow IsVaild,
        /// IsMiddleCell and TriangleCell, and the last follows the chosen diagonal, so every helper
        /// in the same state returns the same object.
        /// </summary>
        internal static GridCell InvalidCell = new GridCell(false, false, false, DiagonalType.LeftTop2RightBottom);
        internal static GridCell EdgeLeftCell = new GridCell(true, false, false, DiagonalType.LeftTop2RightBottom);
        internal static GridCell EdgeLeftTriCell = new GridCell(true, false, true, DiagonalType.LeftTop2RightBottom);
        internal static GridCell EdgeRightCell = new GridCell(true, false, false, DiagonalType.RightTop2LeftBottom);
        internal static GridCell EdgeRightTriCell = new GridCell(true, false, true, DiagonalType.RightTop2LeftBottom);
        internal static GridCell MiddleLeftCell = new GridCell(true, true, false, DiagonalType.LeftTop2RightBottom);
        internal static GridCell MiddleRightCell = new GridCell(true, true, false, DiagonalType.RightTop2LeftBottom);

        private RectangleVertex _LeftTop;
        private RectangleVertex _RightTop;
        private RectangleVertex _LeftBottom;
        private RectangleVertex _RightBottom;
        private RectangleEdge _Left;
        private RectangleEdge _Top;
        private RectangleEdge _Bottom;
        private RectangleEdge _Right;
        /// <summary>
        /// Corners ranked by |W| in the constructor: Max is the largest, Second the next, Third the
        /// one after and Min the smallest.
        /// </summary>
        private RectangleVertex _AbsoluteMaxVertex;
        private RectangleVertex _AbsoluteSecondVertex;
        private RectangleVertex _AbsoluteThirdVertex;
        private RectangleVertex _AbsoluteMinVertex;

        #region 构造
        public GridCellHelper(SurfaceGrid grid, Kpoint lefttop, Kpoint righttop, Kpoint leftbottom, Kpoint rightbottom)
        {
            surfaceGrid = grid;
            // ForwardDiagonal is true only for the two corners on the left-top to right-bottom
            // diagonal.
            _LeftTop = new RectangleVertex(lefttop, true);
            _RightTop = new RectangleVertex(righttop, false);
            _LeftBottom = new RectangleVertex(leftbottom, false);
            _RightBottom = new RectangleVertex(rightbottom, true);

            // The constructor sets TriangleCell only when all four heights are NaN; a single
            // finite corner leaves it false.
            if(double.IsNaN(lefttop.W)&&double.IsNaN(righttop.W)&&double.IsNaN(leftbottom.W)&&double.IsNaN(rightbottom.W))
            {
                TriangleCell = true;
            }
            #region EdgeVertex
            #region EdgeValue
            // Following Left from any corner walks LT → RT → RB → LB → LT, Right walks the
            // opposite way, and Diagonal gives the opposite corner.
            _LeftTop.Left = _RightTop;
            _LeftTop.Right = _LeftBottom;
            _LeftTop.Diagonal = _RightBottom;
            _RightTop.Left = _RightBottom;
            _RightTop.Right = _LeftTop;
            _RightTop.Diagonal = _LeftBottom;
            _LeftBottom.Left = _LeftTop;
            _LeftBottom.Right = _RightBottom;
            _LeftBottom.Diagonal = _RightTop;
            _RightBottom.Left = _LeftBottom;
            _RightBottom.Right = _RightTop;
            _RightBottom.Diagonal = _LeftTop;
            #endregion

            #region EdgeItem
            // Each side runs from its first to its second vertex in the order LT → LB → RB → RT →
            // LT, which is the reverse of the corner Left walk.
            _Left = new RectangleEdge(_LeftTop, _LeftBottom);
            _Right = new RectangleEdge(_RightBottom, _RightTop);
            _Top = new RectangleEdge(_RightTop, _LeftTop);
            _Bottom = new RectangleEdge(_LeftBottom, _RightBottom);
            #endregion

            #region EdgeItemValue
            // Side links mirror the corner links, with Diagonal as the opposite side. Each
            // corner's LeftEdge and RightEdge are the two sides meeting at it; for example,
            // LeftTop gets Top and Left.
            _Left.Left = _Top;
            _Left.Right = _Bottom;
            _Left.Diagonal = _Right;
            _Top.Left = _Right;
            _Top.Right = _Left;
            _Top.Diagonal = _Bottom;
            _Bottom.Left = _Left;
            _Bottom.Right = _Right;
            _Bottom.Diagonal = _Top;
            _Right.Left = _Bottom;
            _Right.Right = _Top;
            _Right.Diagonal = _Left;
            _LeftTop.LeftEdge = _Top;
            _LeftTop.RightEdge = _Left;
            _RightTop.LeftEdge = _Right;
            _RightTop.RightEdge = _Top;
            _LeftBottom.LeftEdge = _Left;
            _LeftBottom.RightEdge = _Bottom;
            _RightBottom.LeftEdge = _Bottom;
            _RightBottom.RightEdge = _Right;
            #endregion
            #endregion
            #region MaxMinValue
            List<RectangleVertex> rect = new List<RectangleVertex>();
            rect.Add(_LeftBottom);
            rect.Add(_LeftTop);
            rect.Add(_RightTop);
            rect.Add(_RightBottom);
            // Sorting ascends by |W|, so index 1 is the third largest and index 2 the second
            // largest. Ties have no guaranteed order because List.Sort is unstable, and a NaN
            // height compares equal to every value.
            rect.Sort(Comparison);
            _AbsoluteMinVertex = rect[0];
            _AbsoluteThirdVertex = rect[1];
            _AbsoluteSecondVertex = rect[2];
            _AbsoluteMaxVertex = rect[3];
            #endregion
        }
        #endregion
        public RectangleVertex LeftTop { get { return _LeftTop; } }
        public RectangleVertex RightTop { get { return _RightTop; } }
        public RectangleVertex LeftBottom { get { return _LeftBottom; } }
        public RectangleVertex RightBottom { get { return _RightBottom; } }
        public RectangleEdge Left { get { return _Left; } }
        public RectangleEdge Top { get { return _Top; } }
        public RectangleEdge Bottom { get { return _Bottom; } }
        public RectangleEdge Right { get { return _Right; } }
        public RectangleVertex AbsoluteMaxVertex { get { return _AbsoluteMaxVertex; } }
        public RectangleVertex AbsoluteMinVertex { get { return _AbsoluteMinVertex; } }
        public RectangleVertex AbsoluteSecondVertex { get { return _AbsoluteSecondVertex; } }
        public RectangleVertex AbsoluteThirdVertex { get { return _AbsoluteThirdVertex; } }
        /// <summary>
        /// Reports dType as set by InitDiagonalType; until then it holds the enum's default value.
        /// </summary>
        public DiagonalType DiagonalType
        {
            get { return dType; }
        }

        /// <summary>
        /// Two triangles that share the chosen diagonal. InitDiagonalType fills them and
        /// PointHeightInCell rebuilds them, but MoveByInvertDistance reads them as they stand, so
        /// one of the first two must run before it.
        /// </summary>
        internal Kpoint[] triangleone = new Kpoint[3];
        internal Kpoint[] triangletwo = new Kpoint[3];
        internal DiagonalType dType;
        internal bool IsMiddleCell = true;
        internal bool IsVaild = true;
        internal List<EdgeType> EdgeLines = new List<EdgeType>();
        /// <summary>
        /// Grid indices of the cell. InitDiagonalType reads grid nodes at offsets −1 and +2 from
        /// them, so they must be set before it runs.
        /// </summary>
        internal int Xindex;
        internal int Yindex;
        /// <summary>
        /// Cell extents, which InitDiagonalType compares to tell wide or square cells (Height &lt;=
        /// Width) from tall ones.
        /// </summary>
        internal double Width;
        internal double Height;
        internal bool TriangleCell = false;
        private SurfaceGrid surfaceGrid;

        /// <summary>
        /// Non-middle cells keep both the diagonal and TriangleCell, while middle cells keep only
        /// the diagonal. Any diagonal value other than the two named falls back to MiddleRightCell.
        /// </summary>
        public GridCell GetCell()
        {

            if (!IsVaild) return InvalidCell;
            if (!IsMiddleCell)
            {
                if (dType == DiagonalType.LeftTop2RightBottom)
                {
                    return TriangleCell ? EdgeLeftTriCell : EdgeLeftCell;
                }
                else
                {
                    return TriangleCell ? EdgeRightTriCell : EdgeRightCell;
                }
            }

            switch (dType)
            {
                case DiagonalType.LeftTop2RightBottom:
                    return MiddleLeftCell;
                case DiagonalType.RightTop2LeftBottom:
                    return MiddleRightCell;
                default:
                    return MiddleRightCell;
            }
        }
        #region Private Function
        /// <summary>
        /// Orders vertices by the magnitude of W only, so heights 3 and −3 rank equal.
        /// </summary>
        private int Comparison(RectangleVertex x, RectangleVertex y)
        {
            if (Math.Abs(x.Point.W) > Math.Abs(y.Point.W))
            {
                return 1;
            }
            else if(Math.Abs(x.Point.W)<Math.Abs(y.Point.W))
            {
                return -1;
            }
            return 0;
        }
        /// <summary>
        /// True when this side's mean-height magnitude exceeds the opposite side's; equal values
        /// give false.
        /// </summary>
        private bool CompareDiagonalEdgeAVGValue(RectangleEdge a)
        {
            if (a.AbsoluteAVG > a.Diagonal.AbsoluteAVG)
            {
                return true;
            }
            else
            {
                return false;
            }
        }
        #endregion
        #region Diagonal Cell Type(ltrb or rtlb)
        /// <summary>
        /// Each of these four scores is |2·W(corner) − W(opposite corner) − W(grid node)|, with the
        /// node taken at column and row offsets −1 or +2 from the cell's indices. Heights 7, 4 and
        /// 10 give |14 − 4 − 10| = 0, so a linear trend scores zero and any bend raises the score.
        /// </summary>
        private double LeftTopValue()
        {
            double p3w = surfaceGrid[Xindex - 1, Yindex + 2].W;
            return Math.Abs(_LeftTop.Point.W * 2 - _RightBottom.Point.W - p3w);
        }
        private double RightTopValue()
        {
            double p3w = surfaceGrid[Xindex + 2, Yindex + 2].W;
            return Math.Abs(_RightTop.Point.W * 2 - _LeftBottom.Point.W - p3w);
        }
        private double LeftBottomValue()
        {
            double p3w = surfaceGrid[Xindex - 1, Yindex - 1].W;
            return Math.Abs(_LeftBottom.Point.W * 2 - _RightTop.Point.W - p3w);
        }
        private double RightBottomValue()
        {
            double p3w = surfaceGrid[Xindex + 2, Yindex - 1].W;
            return Math.Abs(_RightBottom.Point.W * 2 - _LeftTop.Point.W - p3w);
        }

        /// <summary>
        /// Chooses the split diagonal and then rebuilds both triangles from it. dType moves to
        /// LeftTop2RightBottom only when the right-top or left-bottom height is NaN; otherwise it
        /// either switches to RightTop2LeftBottom or keeps its incoming value.
        /// </summary>
        internal void InitDiagonalType()
        {
            double ltrbValue = double.NaN;
            double rtlbValue = double.NaN;
            // These bounds keep every neighbour read in range: Xindex > 0 makes Xindex − 1 ≥ 0,
            // and Xindex < ColumnCount − 2 makes Xindex + 2 ≤ ColumnCount − 1, and likewise for
            // rows. Border cells leave both scores NaN.
            if (Xindex > 0 && Yindex > 0 && Xindex < surfaceGrid.ColumnCount - 2 && Yindex < surfaceGrid.RowCount - 2)
            {
                ltrbValue = LeftTopValue() + RightBottomValue();
                rtlbValue = RightTopValue() + LeftBottomValue();
            }
            // For interior middle cells with finite scores, a wide or square cell switches when
            // the LT–RB score is at least the RT–LB score, and a tall cell switches when it is at
            // most.
            if (IsMiddleCell && !double.IsNaN(ltrbValue) && !double.IsNaN(rtlbValue))
            {
                if (Height <= Width)
                {
                    if (ltrbValue >= rtlbValue)
                    {
                        dType = DiagonalType.RightTop2LeftBottom;//长条形
                    }
                }
                else
                {
                    if (ltrbValue <= rtlbValue)
                    {
                        dType = DiagonalType.RightTop2LeftBottom;//长方形
                    }
                }
            }
            else
            {
                // The fallback scores are the height differences across each diagonal; a NaN
                // corner makes its diagonal's difference NaN.
                ltrbValue = Math.Abs(LeftTop.Point.W - RightBottom.Point.W);
                rtlbValue = Math.Abs(RightTop.Point.W - LeftBottom.Point.W);

                // Splitting along the other diagonal keeps the NaN corner off the shared edge. For
                // example, a NaN left-top height gives RT–LB and leaves the triangle RT, LB, RB
                // fully finite.
                if (double.IsNaN(ltrbValue))
                {
                    dType = DiagonalType.RightTop2LeftBottom;
                }
                else if (double.IsNaN(rtlbValue))
                {
                    dType = DiagonalType.LeftTop2RightBottom;
                }
                else
                {
                    // Whichever corner holds the largest |W|, a larger LT–RB difference switches
                    // to RT–LB, while an equal or smaller one keeps dType.
                    if (_AbsoluteMaxVertex == LeftTop || _AbsoluteMaxVertex == RightBottom)
                    {
                        if (ltrbValue > rtlbValue)
                        {
                            dType = DiagonalType.RightTop2LeftBottom;
                        }
                    }
                    else
                    {
                        if (ltrbValue > rtlbValue)
                        {
                            dType = DiagonalType.RightTop2LeftBottom;
                        }
                    }
                }
            }
            // A tie is settled by shape after either branch. With LT 5, RB 3, RT 6 and LB 4, both
            // differences are 2, and a cell with Height <= Width takes RT–LB. NaN scores never
            // compare equal, so they skip this step.
            if (ltrbValue == rtlbValue)
            {
                if (Height <= Width)
                {
                    dType = DiagonalType.RightTop2LeftBottom;//长条形
                }
            }
            // Each triangle contains both ends of the shared diagonal: LT and RB in the first
            // layout, RT and LB in the second.
            if (dType == DiagonalType.LeftTop2RightBottom)
            {
                triangleone[0] = LeftTop.Point;
                triangleone[1] = RightTop.Point;
                triangleone[2] = RightBottom.Point;
                triangletwo[0] = LeftTop.Point;
                triangletwo[1] = LeftBottom.Point;
                triangletwo[2] = RightBottom.Point;
            }
            else
            {
                triangleone[0] = LeftTop.Point;
                triangleone[1] = RightTop.Point;
                triangleone[2] = LeftBottom.Point;
                triangletwo[0] = RightTop.Point;
                triangletwo[1] = LeftBottom.Point;
                triangletwo[2] = RightBottom.Point;
            }
        }
        #endregion

        #region Move Cell
        /// <summary>
        /// 按行列式求解线性方程组
        /// </summary>
        /// <param name="p"></param>
        /// <param name="t"></param>
        /// <param name="w"></param>
        /// <returns></returns>
        private double[] GetMovedCell(Kpoint p, Kpoint[] t, double[] w)
        {
            // Works on a cloned array and shifts the triangle so the point sits at the origin,
            // which reduces the point's row in both determinants to (0, 0, 1, ·).
            t = (Kpoint[])t.Clone();
            t[0].X -= p.X; t[0].Y -= p.Y;
            t[1].X -= p.X; t[1].Y -= p.Y;
            t[2].X -= p.X; t[2].Y -= p.Y;
            // By linearity in the last column, numerator − a·denominator is the determinant with
            // each triangle height raised by a·w[i]. It is zero when the raised triangle and the
            // point are coplanar, so a = numerator / denominator is the scale that puts the
            // triangle's plane through the point's height.
            double numerator = Statistics.Matrix.FromDoubleArray(new double[,]{
                {t[0].X,t[0].Y,1,t[0].W},
                {t[1].X,t[1].Y,1,t[1].W},
                {t[2].X,t[2].Y,1,t[2].W},
                {0,0,1,p.W},
            }).Det();
            double denominator = Statistics.Matrix.FromDoubleArray(new double[,]{
                {t[0].X,t[0].Y,1,-w[0]},
                {t[1].X,t[1].Y,1,-w[1]},
                {t[2].X,t[2].Y,1,-w[2]},
                {0,0,1,0},
            }).Det();
            double a = 0;
            // Near-zero or NaN determinants give a = 0, which turns every increment built from a
            // finite weight into zero.
            if (double.IsNaN(numerator) || Math.Abs(numerator) < 0.01)
            {
                a = 0;
            }
            else if (double.IsNaN(denominator) || Math.Abs(denominator) < 0.001)
            {
                a = 0;
            }
            else
            {
                a = numerator / denominator;
            }
            // The fourth increment goes to the corner outside the triangle. With weights of 0.25
            // each, the leftover 1 − 0.75 = 0.25 matches that corner's own weight.
            return new double[] { a * w[0], a * w[1], a * w[2], a * (1 - w[0] - w[1] - w[2]) };
        }

        /// <summary>
        /// Returns a new helper over the same grid whose corner W values are the increments from
        /// GetMovedCell, with Z set to 0. Its indices, sizes, flags and triangles start at their
        /// initial values, so callers must set them and call InitDiagonalType before using it
        /// further.
        /// </summary>
        public GridCellHelper MoveByInvertDistance(Kpoint point)
        {
            double tol = 0.01;
            double p1l = Utils.GetDistance(point, LeftTop.Point);
            double p2l = Utils.GetDistance(point, RightTop.Point);
            double p3l = Utils.GetDistance(point, LeftBottom.Point);
            double p4l = Utils.GetDistance(point, RightBottom.Point);
            double weight1 = double.NaN;
            double weight2 = double.NaN;
            double weight3 = double.NaN;
            double weight4 = double.NaN;
            double inverse1 = double.NaN;
            double inverse2 = double.NaN;
            double inverse3 = double.NaN;
            double inverse4 = double.NaN;
            double sumTemp = 0;
            #region 求权重 
            // Inverse-distance weights, where a corner within 0.01 of the point adds nothing to
            // the sum. With all four corners at distance 1, each inverse is 1, the sum is 4 and
            // each weight is 0.25.
            if (Math.Abs(p1l) > tol)
            {
                inverse1 = 1 / p1l;
                sumTemp += inverse1;
            }
            if (Math.Abs(p2l) > tol)
            {
                inverse2 = 1 / p2l;
                sumTemp += inverse2;
            }
            if (Math.Abs(p3l) > tol)
            {
                inverse3 = 1 / p3l;
                sumTemp += inverse3;
            }
            if (Math.Abs(p4l) > tol)
            {
                inverse4 = 1 / p4l;
                sumTemp += inverse4;
            }
            if ((inverse1 != double.NaN) && (sumTemp > tol))
            {
                weight1 = inverse1 / sumTemp;
            }
            if ((inverse2 != double.NaN) && (sumTemp > tol))
            {
                weight2 = inverse2 / sumTemp;
            }
            if ((inverse3 != double.NaN) && (sumTemp > tol))
            {
                weight3 = inverse3 / sumTemp;
            }
            if ((inverse4 != double.NaN) && (sumTemp > tol))
            {
                weight4 = inverse4 / sumTemp;
            }
            #endregion
            // Points outside the first triangle go to the second without a further test. Each
            // branch passes the weights in the triangle array's corner order, maps increments 0–2
            // back to those corners, and gives increment 3 to the remaining corner.
            if (PointinTriangle(triangleone, point))
            {
                if (dType == DiagonalType.LeftTop2RightBottom)
                {
                    double[] newHeights = GetMovedCell(point, triangleone, new double[] { weight1, weight2, weight4 });
                    Kpoint leftTop = new Kpoint(LeftTop.Point.X, LeftTop.Point.Y, 0, newHeights[0]);
                    Kpoint rightTop = new Kpoint(RightTop.Point.X, RightTop.Point.Y, 0, newHeights[1]);
                    Kpoint rightBottom = new Kpoint(RightBottom.Point.X, RightBottom.Point.Y, 0, newHeights[2]);
                    Kpoint leftBottom = new Kpoint(LeftBottom.Point.X, LeftBottom.Point.Y, 0, newHeights[3]);
                    return new GridCellHelper(surfaceGrid, leftTop, rightTop, leftBottom, rightBottom);
                }
                else
                {
                    double[] newHeights = GetMovedCell(point, triangleone, new double[] { weight1, weight2, weight3 });
                    Kpoint leftTop = new Kpoint(LeftTop.Point.X, LeftTop.Point.Y, 0, newHeights[0]);
                    Kpoint rightTop = new Kpoint(RightTop.Point.X, RightTop.Point.Y, 0, newHeights[1]);
                    Kpoint leftBottom = new Kpoint(LeftBottom.Point.X, LeftBottom.Point.Y, 0, newHeights[2]);
                    Kpoint rightBottom = new Kpoint(RightBottom.Point.X, RightBottom.Point.Y, 0, newHeights[3]);
                    return new GridCellHelper(surfaceGrid, leftTop, rightTop, leftBottom, rightBottom);
                }
            }
            else
            {
                if (dType == DiagonalType.LeftTop2RightBottom)
                {
                    double[] newHeights = GetMovedCell(point, triangletwo, new double[] { weight1, weight3, weight4 });
                    Kpoint leftTop = new Kpoint(LeftTop.Point.X, LeftTop.Point.Y, 0, newHeights[0]);
                    Kpoint leftBottom = new Kpoint(LeftBottom.Point.X, LeftBottom.Point.Y, 0, newHeights[1]);
                    Kpoint rightBottom = new Kpoint(RightBottom.Point.X, RightBottom.Point.Y, 0, newHeights[2]);
                    Kpoint rightTop = new Kpoint(RightTop.Point.X, RightTop.Point.Y, 0, newHeights[3]);
                    return new GridCellHelper(surfaceGrid, leftTop, rightTop, leftBottom, rightBottom);
                }
                else
                {
                    double[] newHeights = GetMovedCell(point, triangletwo, new double[] { weight2, weight3, weight4 });
                    Kpoint rightTop = new Kpoint(RightTop.Point.X, RightTop.Point.Y, 0, newHeights[0]);
                    Kpoint leftBottom = new Kpoint(LeftBottom.Point.X, LeftBottom.Point.Y, 0, newHeights[1]);
                    Kpoint rightBottom = new Kpoint(RightBottom.Point.X, RightBottom.Point.Y, 0, newHeights[2]);
                    Kpoint leftTop = new Kpoint(LeftTop.Point.X, LeftTop.Point.Y, 0, newHeights[3]);
                    return new GridCellHelper(surfaceGrid, leftTop, rightTop, leftBottom, rightBottom);
                }
            }

        }
        /// <summary>
        /// Rebuilds both triangles from the current dType, overwriting the shared arrays. It then
        /// interpolates in the first triangle when that triangle holds the point in XY, and in the
        /// second otherwise, even for points outside the cell.
        /// </summary>
        public double PointHeightInCell(Kpoint point)
        {
            if (dType == DiagonalType.LeftTop2RightBottom)
            {
                triangleone[0] = LeftTop.Point;
                triangleone[1] = RightTop.Point;
                triangleone[2] = RightBottom.Point;
                triangletwo[0] = LeftTop.Point;
                triangletwo[1] = LeftBottom.Point;
                triangletwo[2] = RightBottom.Point;
            }
            else
            {
                triangleone[0] = LeftTop.Point;
                triangleone[1] = RightTop.Point;
                triangleone[2] = LeftBottom.Point;
                triangletwo[0] = RightTop.Point;
                triangletwo[1] = LeftBottom.Point;
                triangletwo[2] = RightBottom.Point;
            }
            if (PointinTriangle(triangleone, point))
            {
                return HInTriangleV1(triangleone, point);
            }
            else
            {
                return HInTriangleV1(triangletwo, point);
            }
        }
        /// <summary>
        /// 三角形平面方程Ax+By+Cz+D=0,暴力求解参数
        /// </summary>
        /// <param name="triangle"></param>
        /// <param name="point"></param>
        /// <returns></returns>
        private double HInTriangle(Kpoint[] triangle, Kpoint point)
        {
            double a;
            Kpoint t1 = triangle[0];
            Kpoint t2 = triangle[1];
            Kpoint t3 = triangle[2];
            Kpoint p = point;
            // After shifting the vertices so the point is the origin, the wanted height is the
            // plane's value at (0, 0).
            t1.X -= p.X; t1.Y -= p.Y; t2.X -= p.X; t2.Y -= p.Y; t3.X -= p.X; t3.Y -= p.Y;
            // a is the determinant of the rows (x, y, 1), which is twice the signed area.
            // Collinear vertices make it 0, and the double division then yields an infinity or
            // NaN.
            a = t1.X * t2.Y - t1.X * t3.Y - t2.X * t1.Y + t2.X * t3.Y + t3.X * t1.Y - t3.X * t2.Y;
            // Negated, the bracket equals W1(x2y3 − x3y2) + W2(x3y1 − x1y3) + W3(x1y2 − x2y1), so
            // dividing by a weights each height by its barycentric coordinate at the origin.
            return -(-t1.X * t2.Y * t3.W + t1.X * t3.Y * t2.W + t2.X * t1.Y * t3.W - t2.X * t3.Y * t1.W - t3.X * t1.Y * t2.W + t3.X * t2.Y * t1.W) / a;
        }
        /// <summary>
        /// Solves n.X(x − x0) + n.Y(y − y0) + n.W(z − z0) = 0 for z, treating W as the vertical
        /// axis. Only the ratios n.X/n.W and n.Y/n.W matter; a normal proportional to (−2, 0, 1),
        /// for example, raises z by 2 per unit of x.
        /// </summary>
        private double PlaneSolveZ(Kpoint p0, Kpoint n, double x, double y)
        {
            if (double.IsNaN(n.W))
                return double.NaN;
            return -(n.X * (x - p0.X) + n.Y * (y - p0.Y)) / n.W + p0.W;
        }
        /// <summary>
        /// An edge vector is usable when its Z is not NaN and it has length in XY. A step under
        /// 1e-6 in both X and Y counts as a point.
        /// </summary>
        private bool canCrossVector(Kpoint vec)
        {
            bool ret = true;
            if (double.IsNaN(vec.Z))
                ret = false;
            if (Math.Abs(vec.X) < 0.000001 && Math.Abs(vec.Y) < 0.000001)
                ret = false;
            return ret;
        }
        /// <summary>
        /// Crosses the two vectors in (X, Y, W) and ignores their Z, so (1, 0, 0) × (0, 1, 0) gives
        /// (0, 0, 1), a flat plane. The vertical component is written to Z and copied to W, the
        /// field PlaneSolveZ reads, before Normalize(0.000001) is applied.
        /// </summary>
        private Kpoint UnitCross(Kpoint point, Kpoint vecPoint)
        {
            Kpoint returnPoint = point;
            returnPoint.X = point.Y * vecPoint.W - point.W * vecPoint.Y;
            returnPoint.Y = point.W * vecPoint.X - point.X * vecPoint.W;
            returnPoint.Z = point.X * vecPoint.Y - point.Y * vecPoint.X;
            returnPoint.W = returnPoint.Z;
            returnPoint.Normalize(0.000001);
            return returnPoint;
        }
        /// <summary>
        /// Any NaN corner height gives NaN. Otherwise the height comes from the plane through the
        /// triangle whenever both edges from vertex 0 are usable.
        /// </summary>
        private double HInTriangleV1(Kpoint[] triangle, Kpoint point)
        {
            if (double.IsNaN(triangle[0].W) || double.IsNaN(triangle[1].W) || double.IsNaN(triangle[2].W))
            {
                return double.NaN;
            }
            Kpoint a = new Kpoint(triangle[1].X - triangle[0].X, triangle[1].Y - triangle[0].Y, triangle[1].Z - triangle[0].Z, triangle[1].W - triangle[0].W);
            Kpoint b = new Kpoint(triangle[2].X - triangle[0].X, triangle[2].Y - triangle[0].Y, triangle[2].Z - triangle[0].Z, triangle[2].W - triangle[0].W);
            bool canCrossA = canCrossVector(a);
            bool canCrossB = canCrossVector(b);
            if (canCrossA & canCrossB)
            {
                Kpoint n = UnitCross(a, b);
                Kpoint p0 = triangle[0];
                return PlaneSolveZ(p0, n, point.X, point.Y);
            }
            else if (canCrossA)
            {
                // With only edge t0–t1 usable, the result is half the W of its summed endpoints.
                // The later branches do the same with t0–t2, or with t1–t2 when neither edge from
                // vertex 0 works.
                return (triangle[1] + triangle[0]).W / 2;
            }
            else if (canCrossB)
            {
                return (triangle[2] + triangle[0]).W / 2;
            }
            else
            {
                return (triangle[2] + triangle[1]).W / 2;
            }
        }
        /// <summary>
        /// 判断点是否在三角形中
        /// </summary>
        /// <param name="t"></param>
        /// <param name="p"></param>
        /// <returns></returns>
        private bool PointinTriangle(Kpoint[] t, Kpoint p)
        {
            // Barycentric test in XY only, ignoring heights: u runs along t2 − t0 and v along t1 −
            // t0. The point is inside, edges included, when u ≥ 0, v ≥ 0 and u + v ≤ 1.
            Vector3 v0 = new Vector3(t[0].X, t[0].Y, 0);
            Vector3 v1 = new Vector3(t[1].X, t[1].Y, 0);
            Vector3 v2 = new Vector3(t[2].X, t[2].Y, 0);
            Vector3 tp = new Vector3(p.X, p.Y, 0);
            Vector3 e0 = v2 - v0;
            Vector3 e1 = v1 - v0;
            Vector3 e2 = tp - v0;
            double dot00 = e0.Dot(e0);
            double dot01 = e0.Dot(e1);
            double dot02 = e0.Dot(e2);
            double dot11 = e1.Dot(e1);
            double dot12 = e1.Dot(e2);
            // Example: t0 (0,0), t1 (0,1) and t2 (1,0) give inverDeno 1. The point (0.25, 0.25)
            // has u = v = 0.25 with sum 0.5 and lies inside, while (0.75, 0.75) sums to 1.5 and
            // lies outside.
            double inverDeno = 1 / (dot00 * dot11 - dot01 * dot01);
            double u = (dot11 * dot02 - dot01 * dot12) * inverDeno;
            if (u < 0 || u > 1) // if u out of range, return directly
            {
                return false;
            }
            double v = (dot00 * dot12 - dot01 * dot02) * inverDeno;
            if (v < 0 || v > 1) // if v out of range, return directly
            {
                return false;
            }
            return u + v <= 1;
        }
        #endregion

    }
}
