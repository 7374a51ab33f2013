/*
 * Represents one contour line as a list of points, the contour value it traces, and whether it is
 * open or closed. Only the open or closed kind is fixed once the line is constructed.
 */
using System;
using System.Collections.Generic;
using GeostatisticalServices.Geometry;
namespace GeostatisticalServices.Contour
{
    public class Line
    {
        private List<Kpoint> _Points;
        private Double _ContourValue;
        private LineType _lineType;

        public Line(List<Kpoint> points, Double value, LineType lType)
        {
            // The caller's list is stored by reference, so later changes to that list show through
            // Points.
            _Points = points;
            _ContourValue = value;
            _lineType = lType;
        }

        public List<Kpoint> Points
        {
            get { return _Points; }
            set { _Points = value; }
        }

        public Double ContourValue
        {
            get { return _ContourValue; }
            set { _ContourValue = value; }
        }

        public LineType LineType
        {
            get { return _lineType; }
        }
    }

    public enum LineType
    {
        Open,
        Close
    }
}
