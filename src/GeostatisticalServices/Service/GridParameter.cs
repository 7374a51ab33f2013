/*
 * Holds a grid's bounding box and node spacing, and derives the grid's extent and node counts from
 * them.
 */
using System;

namespace GeostatisticalServices.Service
{
    public class GridParameter
    {
        private double _XMax;
        private double _XMin;
        private double _YMax;
        private double _YMin;
        private double _incX;
        private double _incY;

        public double XMax { get { return _XMax; } set { _XMax = value; } }
        public double XMin { get { return _XMin; } set { _XMin = value; } }
        public double YMax { get { return _YMax; } set { _YMax = value; } }
        public double YMin { get { return _YMin; } set { _YMin = value; } }
        public double Width { get { return _XMax - _XMin; } }
        public double Height { get { return _YMax - _YMin; } }
        public double IncX { get { return _incX; }set{_incX=value;} }
        public double IncY { get { return _incY; }set{_incY=value;} }
        /// <summary>
        /// Counts nodes, not steps: XMin 0, XMax 10 and IncX 3 give ceil(3.33) = 4 steps, so 5
        /// columns, and a zero width gives 1. A zero IncX makes the quotient infinite or NaN, and
        /// C# leaves the int cast of such a value unspecified.
        /// </summary>
        public int ColumnCount
        {
            get { return (int)Math.Ceiling((Width / IncX)) + 1; }
        }
        public int RowCount
        {
            get { return (int)Math.Ceiling(Height / IncY) + 1; }
        }
    }
}
