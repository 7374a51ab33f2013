/*
 * Represents one side of a grid cell as its two end vertices plus links to its neighbouring and
 * opposite sides, which GridCellHelper sets after construction.
 */
using System;
using GeostatisticalServices.Geometry;

namespace GeostatisticalServices.Service
{
    public class RectangleEdge
    {
        private RectangleVertex _LeftVertex;
        private RectangleVertex _RightVertex;
        private RectangleEdge _Left;
        private RectangleEdge _Right;
        private RectangleEdge _Diagonal;

        public RectangleVertex LeftVertex { get { return _LeftVertex; } }
        public RectangleVertex RightVertex { get { return _RightVertex; } }
        public RectangleEdge Left { get { return _Left; } set { _Left = value;} }
        public RectangleEdge Right { get { return _Right; } set { _Right = value; } }
        public RectangleEdge Diagonal { get { return _Diagonal; } set { _Diagonal = value; } }

        public RectangleEdge(RectangleVertex leftvertex,RectangleVertex rightvertex)
        {
            _LeftVertex = leftvertex;
            _RightVertex = rightvertex;
        }

        /// <summary>
        /// This is the magnitude of the mean of the two end heights, not the mean of their
        /// magnitudes: W values 3 and −7 give |−4 / 2| = 2.
        /// </summary>
        public double AbsoluteAVG
        {
            get 
            {
                return Math.Abs((_LeftVertex.Point.W + _RightVertex.Point.W) / 2);
            }
        }
    }
}
