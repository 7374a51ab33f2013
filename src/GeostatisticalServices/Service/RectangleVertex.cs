/*
 * Represents one corner of a grid cell: its point, whose W serves as the height, links to the
 * neighbouring and opposite corners and to the two sides meeting there, and a diagonal flag fixed
 * at construction. GridCellHelper sets all the links.
 */
using GeostatisticalServices.Geometry;

namespace GeostatisticalServices.Service
{
    public class RectangleVertex
    {
        private Kpoint _Point;
        private RectangleVertex _Left;
        private RectangleVertex _Right;
        private RectangleVertex _Diagonal;
        private RectangleEdge _LeftEdge;
        private RectangleEdge _RightEdge;
        /// <summary>
        /// GridCellHelper passes true only for the left-top and right-bottom corners; nothing here
        /// can change the flag afterwards.
        /// </summary>
        private bool _ForwardDiagonal;

        public Kpoint Point { get { return _Point; } set { _Point = value; } }
        public RectangleVertex Left { get { return _Left; } set { _Left = value; } }
        public RectangleVertex Right { get { return _Right; } set { _Right = value; } }
        public RectangleVertex Diagonal { get { return _Diagonal; } set { _Diagonal = value; } }
        public RectangleEdge LeftEdge { get { return _LeftEdge; } set { _LeftEdge = value; } }
        public RectangleEdge RightEdge { get { return _RightEdge; } set { _RightEdge = value; } }
        public bool ForwardDiagonal { get { return _ForwardDiagonal; } }
        public RectangleVertex(Kpoint point, bool forwarddiagonal)
        {
            Point = point;
            _ForwardDiagonal = forwarddiagonal;
        }
    }
}
