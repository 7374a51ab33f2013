/*
 * Holds one grid cell's validity, middle and triangle flags and its diagonal type, all fixed by
 * the constructor, plus a list of edge types. Only that list can change after construction.
 */
using System.Collections.Generic;

namespace GeostatisticalServices.Service
{
    public class GridCell
    {
        private bool _IsVaild;
        private bool _IsMiddle;
        private bool _TriangleCell;
        private DiagonalType _DiagonalType;
        private List<EdgeType> _EdgeLines = new List<EdgeType>();

        public bool IsVaild { get { return _IsVaild; } }
        public bool IsMiddle { get { return _IsMiddle; } }
        public bool TriangleCell { get { return _TriangleCell; } }
        public DiagonalType DiagonalType { get { return _DiagonalType; } }
        /// <summary>
        /// The getter returns the stored list itself, so callers can edit it in place; the setter
        /// replaces the reference.
        /// </summary>
        public List<EdgeType> EdgeLines { get { return _EdgeLines; } set { _EdgeLines = value; } }

        public GridCell(bool isVaild, bool isMiddle, bool triangleCell, DiagonalType diagonalType)
        {
            _IsVaild = isVaild;
            _IsMiddle = isMiddle;
            _TriangleCell = triangleCell;
            _DiagonalType = diagonalType;
        }
    }
}
